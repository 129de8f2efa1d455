/*
 * Keeps an observable list of LaunchEntry items mirroring the files with one extension in the
 * user's Recent folder. The constructor loads the existing files, then the watcher keeps the list
 * in step. Created files are added and deleted ones removed; changed or renamed ones are removed
 * by their old path and added again by their new path. An entry whose loaded info reports a
 * missing target removes itself. List changes caused by events are routed through UiDispatcher so
 * they happen on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// File system watcher on the recent items folder
/// </summary>
internal sealed class LibraryStore:ObservableCollection<LaunchEntry>,IDisposable
{
  FileSystemWatcher watcher;
  internal LibraryStore()
  {
    // With no Recent folder path the list stays empty and no watcher is set up.
    if (null==recentFolder)
    {
      return;
    }

    DirectoryInfo folder=new DirectoryInfo(recentFolder);
    if (null==folder)
    {
      return;
    }

    FileInfo[] files=folder.GetFiles();
    foreach(FileInfo file in files)
    {
      LaunchEntry entry=CreateEntry(file.FullName,false);
      if (null!=entry)
      {
        Add(entry);
      }
    }

    watcher=new FileSystemWatcher();
    watcher.Path=recentFolder;
    watcher.IncludeSubdirectories=false;
    watcher.Changed+=(sender,args) =>
    {
      RemovePath(args.FullPath);
      AddIfMissing(args.FullPath);
    };
    watcher.Created+=(sender,args) =>
    {
      AddIfMissing(args.FullPath);
    };
    watcher.Deleted+=(sender,args) =>
    {
      RemovePath(args.FullPath);
    };
    watcher.Renamed+=(sender,args) =>
    {
      RemovePath(args.OldFullPath);
      AddIfMissing(args.FullPath);
    };
    watcher.EnableRaisingEvents=true;
  }

  LaunchEntry CreateEntry(string path,bool flag)
  {
    // Only files with the one accepted extension, compared in lower case, become entries. Other
    // files yield null, and callers skip them.
    string extension=Path.GetExtension(path).ToLower();
    if (extension!=StringResources.ResolveString(916789977))
    {
      return null;
    }

    LaunchEntry entry=new LaunchEntry(path,null,null,true,flag);
    entry.Path=path;
    entry.PropertyChanged+=OnEntryPropertyChanged;
    return entry;
  }

  void OnEntryPropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs args)
  {
    LaunchEntry entry=sender as LaunchEntry;
    if (entry.IsInfoLoaded())
    {
      bool? targetExists=entry.GetInfo().TargetExists();
      // Removes the entry only when the target check gives a definite false; a null result keeps
      // it.
      if ((!targetExists.GetValueOrDefault())&&targetExists.HasValue)
      {
        RemoveEntry(entry);
      }

    }
  }

  void AddIfMissing(string path)
  {
    UiDispatcher.RunOnUi(
      () =>
      {
        // The duplicate check runs inside the UI-thread action, after any removal that RemovePath
        // queued earlier for the same event.
        if (IndexOfPath(path)<0)
        {
          LaunchEntry entry=CreateEntry(path,false);
          if (null!=entry)
          {
            Add(entry);
          }
        }
      }

      );
  }

  internal int IndexOfPath(string path)
  {
    for(int index=0;index<Count;index++)
    {
      if (this[index].Path==path)
      {
        return index;
      }
    }

    return -1;
  }

  void RemovePath(string path)
  {
    string extension=Path.GetExtension(path).ToLower();
    if (extension!=StringResources.ResolveString(916789977))
    {
      return;
    }

    // Only the first entry with this path is handled: it is unsubscribed at once, and its removal
    // is queued to the UI thread.
    lock(this)
    {
      Action removal=null;
      for(int index=0;index<Count;index++)
      {
        if (this[index].Path==path)
        {
          this[index].PropertyChanged-=OnEntryPropertyChanged;
          if (null==removal)
          {
            LaunchEntry entry=this[index];
            removal=()=>
            {
              Remove(entry);
            }

            ;
          }

          UiDispatcher.RunOnUi(removal);
          break;
        }
      }
    }
  }

  void RemoveEntry(LaunchEntry entry)
  {
    UiDispatcher.RunOnUi(
      () =>
      {
        Remove(entry);
      }

      );

    // Unsubscribing means later property changes on the removed entry no longer reach this list.
    entry.PropertyChanged-=OnEntryPropertyChanged;
  }

  internal void SaveToFolder(string sourcePath,string linkTarget)
  {
    string targetPath=Path.Combine(recentFolder,Path.GetFileName(sourcePath));
    if (null!=recentFolder)
    {
      // A target that already exists is left alone. JPEG files are copied, with any copy error
      // ignored, and any other file gets a shortcut to linkTarget created in the folder.
      bool isJpeg=FileSystemHelper.IsJpegExtension(sourcePath);
      if (File.Exists(targetPath))
      {
        return;
      }
      else if (isJpeg)
      {
        try
        {
          File.Copy(sourcePath,targetPath);
        }
        catch
        {
        }
      }
      else
      {
        ShortcutFile.CreateShortcutFile(linkTarget,recentFolder,null);
      }
    }
  }

  public void Dispose()
  {
    watcher.Dispose();
  }

  static string recentFolder=Environment.GetFolderPath(Environment.SpecialFolder.Recent);
}
