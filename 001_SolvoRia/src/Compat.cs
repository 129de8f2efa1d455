/*
 * Provides small list and lookup helpers, two storage-path subclasses of
 * SolvoRia.RaccourcisFavoris, a process-wide error reporter, a list that runs its writes on one
 * dispatcher thread, and a value filled by competing background threads. ErrorReporter hooks three
 * unhandled-exception events and turns the exception chain into text. It shows that text in a
 * modal window, falling back to a message box, and a shared flag lets only one report be up at a
 * time. ThreadSafeObservableList guards a single backing List<T> with a reader-writer lock and
 * raises change notifications from the thread that created it. RaceValue runs one thread per
 * provider and keeps the result of the lowest-index provider that has finished.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.IO;
using System.Collections.Specialized;
using System.Text;
using System;
using System.Windows.Data;
using Microsoft.Win32;
using System.Threading;

/// <summary>
/// Extension and factory helpers over IList, ICollection and IEnumerable. The lookup helpers scan
/// linearly, and the padding helpers grow a list with defaults or fresh instances so that a given
/// index becomes valid.
/// </summary>
public static class CollectionExtensions
{
  /// <summary>
  /// Uses the list's own Contains, so the list decides what counts as equal. A missing item costs a
  /// full scan before it is added.
  /// </summary>
  public static void AddIfMissing<T>(this IList<T> list, T item)
  {
    if (!list.Contains(item))
      list.Add(item);
  }
  /// <summary>
  /// Enumerates the whole sequence even when it is an ICollection, so a lazy or one-shot sequence
  /// is consumed.
  /// </summary>
  internal static int CountItems<T>(this IEnumerable<T> source)
  {
    var count = 0;
    foreach (var item in source)
      ++count;
    return count;
  }
  /// <summary>
  /// Every slot gets the same value, so for a reference type all slots share one object: Repeat(3,
  /// x) gives [x, x, x].
  /// </summary>
  public static List<T> Repeat<T>(int count, T value)
  {
    var result = new List<T>(count);
    for (var i = 0; i < count; ++i)
      result.Add(value);
    return result;
  }
  /// <summary>
  /// Clear brings Count to zero first, so setting Capacity to count cannot fall below Count. A
  /// negative count still throws from Capacity.
  /// </summary>
  public static void FillWith<T>(this List<T> list, int count, T value)
  {
    list.Clear();
    list.Capacity = count;
    for (var i = 0; i < count; ++i)
      list.Add(value);
  }
  internal static bool IsNullOrEmptyCollection<T>(this ICollection<T> collection)
  {
    return collection == null || collection.Count == 0;
  }
  internal static bool IsNullOrEmptyText(this string text)
  {
    return text == null || text.Length == 0;
  }
  internal static bool HasItems<T>(this ICollection<T> collection)
  {
    return collection != null && collection.Count > 0;
  }
  internal static bool HasText(this string text)
  {
    return text != null && text.Length > 0;
  }
  /// <summary>
  /// Calls Equals on each element rather than on value, so the element's override decides. Elements
  /// met before a match must not be null.
  /// </summary>
  internal static int IndexOfValue<T>(this IList<T> list, T value)
  {
    for (var i = 0; i < list.Count; ++i)
      if (list[i].Equals(value))
        return i;
    return -1;
  }
  internal static int FindIndex<T>(this IList<T> list, Func<T, bool> predicate)
  {
    for (var i = 0; i < list.Count; ++i)
      if (predicate(list[i]))
        return i;
    return -1;
  }
  /// <summary>
  /// Unlike FillWith, it reserves no capacity, so it works on any ICollection.
  /// </summary>
  public static void FillCollection<T>(this ICollection<T> collection, int count, T value)
  {
    collection.Clear();
    for (var i = 0; i < count; ++i)
      collection.Add(value);
  }
  /// <summary>
  /// Makes one default(T) slot per constant returned by GetEnumValues. An enum with three named
  /// constants gives a three-item list of defaults.
  /// </summary>
  public static List<T> CreateListPerEnumValue<T, TEnumIndexer>()
  {
    var enumType = typeof(TEnumIndexer);
    var count = enumType.GetEnumValues().Length;
    return Repeat<T>(count, default(T));
  }
  /// <summary>
  /// Writes value at index, growing the list when index is at or past Count. A negative index
  /// throws ArgumentException.
  /// </summary>
  public static void SetOrAppendValue<T>(this IList<T> list, int index, T value) where T: struct
  {
    if (index < 0)
      throw new ArgumentException();
    if (index < list.Count)
    {
      list[index] = value;
      return;
    }
    // Pads through index - 1 so that the following Add lands exactly at index. With Count 2 and
    // index 5, slots 2, 3 and 4 get default(T) and value becomes slot 5. With index equal to
    // Count, nothing is padded.
    PadWithValue<T>(list, index - 1, default(T));
    list.Add(value);
  }
  /// <summary>
  /// Same steps as SetOrAppendValue without the struct constraint, so gaps in a list of a reference
  /// type are filled with null.
  /// </summary>
  public static void SetOrAppend<T>(this IList<T> list, int index, T value)
  {
    if (index < 0)
      throw new ArgumentException();
    if (index < list.Count)
    {
      list[index] = value;
      return;
    }
    PadWithValue<T>(list, index - 1, default(T));
    list.Add(value);
  }
  public static void SetOrAppendNew<T>(this IList<T> list, int index, T value) where T: class, new()
  {
    if (index < 0)
      throw new ArgumentException();
    if (index < list.Count)
    {
      list[index] = value;
      return;
    }
    // Each gap gets its own new instance rather than null.
    PadWithNew<T>(list, index - 1);
    list.Add(value);
  }
  /// <summary>
  /// Every added slot gets a separate object from the public parameterless constructor. Nothing is
  /// added when lastIndex is below Count.
  /// </summary>
  public static void PadWithNew<T>(this IList<T> list, int lastIndex) where T: class, new()
  {
    var type = typeof(T);
    for (var i = list.Count; i <= lastIndex; ++i)
      list.Add(type.CreateInstanceOf<T>());
  }
  /// <summary>
  /// Returns default(T) when nothing matches, which looks the same as a matching default item.
  /// TryFindFirst reports those two cases separately.
  /// </summary>
  internal static T FindFirstMatch<T>(this ReadOnlyCollection<T> collection, Predicate<T> predicate)
  {
    foreach (var item in collection)
      if (predicate(item))
        return item;
    return default(T);
  }
  internal static T FindFirstOrNull<T>(this IEnumerable<T> source, Func<T, bool> predicate) where T: class
  {
    foreach (T item in source)
      if (predicate(item))
        return item;
    return null;
  }
  /// <summary>
  /// The Nullable result lets "no match" (null) differ from a matching default struct.
  /// </summary>
  internal static T? FindFirstValue<T>(this IEnumerable<T> source, Func<T, bool> predicate) where T: struct
  {
    foreach (var item in source)
      if (predicate(item))
        return item;
    return null;
  }
  internal static bool TryFindFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T result)
  {
    foreach (var item in source)
      if (predicate(item))
      {
        result = item;
        return true;
      }
    result = default(T);
    return false;
  }
  public static void PadWithValue<T>(this IList<T> list, int lastIndex, T value)
  {
    for (var i = list.Count; i <= lastIndex; ++i)
      list.Add(value);
  }
  /// <summary>
  /// GetConstructor with Type.EmptyTypes finds only a public parameterless constructor. When type
  /// has none, or the built object is not a T, the result is null. The type argument may differ
  /// from T.
  /// </summary>
  public static T CreateInstanceOf<T>(this Type type) where T: class, new()
  {
    var constructor = type.GetConstructor(Type.EmptyTypes);
    if (constructor == null)
      return null;
    T instance = constructor.Invoke(null) as T;
    return instance;
  }
  public static T CreateInstance<T>() where T: class, new()
  {
    var type = typeof(T);
    return type.CreateInstanceOf<T>();
  }
  /// <summary>
  /// Untyped counterpart for types known only at run time. It returns null when there is no public
  /// parameterless constructor.
  /// </summary>
  public static object CreateInstanceObject(this Type type)
  {
    var constructor = type.GetConstructor(Type.EmptyTypes);
    if (constructor == null)
      return null;
    return constructor.Invoke(null);
  }
  /// <summary>
  /// Not an extension method, so it is called as CollectionExtensions.RemoveFirstEqual(list,
  /// value). Only the first equal element is removed, and Equals is called on the elements, as in
  /// IndexOfValue.
  /// </summary>
  internal static bool RemoveFirstEqual<T>(IList<T> list, T value)
  {
    for (var i = 0; i < list.Count; ++i)
      if (list[i].Equals(value))
      {
        list.RemoveAt(i);
        return true;
      }
    return false;
  }
  /// <summary>
  /// Pads through index itself, so a missing slot comes back as default(T) and stays in the list.
  /// With Count 1 and index 3, slots 1 to 3 are added and default(T) is returned.
  /// </summary>
  public static T GetOrPadValue<T>(this IList<T> list, int index) where T: struct
  {
    if (index < 0)
      throw new ArgumentException();
    if (index < list.Count)
      return list[index];
    PadWithValue<T>(list, index, default(T));
    return list[index];
  }
  /// <summary>
  /// A missing slot gets a new instance that stays in the list, so changes made to the returned
  /// object are kept.
  /// </summary>
  public static T GetOrPadNew<T>(this IList<T> list, int index) where T: class, new()
  {
    if (index < 0)
      throw new ArgumentException();
    if (index < list.Count)
      return list[index];
    PadWithNew<T>(list, index);
    return list[index];
  }
}

/// <summary>
/// Pairs two indices. The one-argument constructor sets Second to -1 to mark it absent.
/// </summary>
internal struct IndexPair
{
  public IndexPair(int first)
  {
    First = first;
    Second = -1;
  }
  public IndexPair(int first, int second)
  {
    First = first;
    Second = second;
  }

  public int First;
  public int Second;
}

/// <summary>
/// Gives the base class a file path under the local application data folder. The file name comes
/// from StringResources.
/// </summary>
internal sealed class FavoriteShortcuts : SolvoRia.RaccourcisFavoris
{
  /// <summary>
  /// Lazy computes the path once, on first use, and every later call gets that same result.
  /// </summary>
  private static Lazy<string> storagePath = new Lazy<string>(BuildStoragePath);

  protected override Lazy<string> GetStoragePath()
  {
    return storagePath;
  }

  private static string BuildStoragePath()
  {
    // When the folder field itself is unset, the path is null.
    if (FileSystemHelper.localAppDataFolder == null)
      return null;
    return Path.Combine(FileSystemHelper.localAppDataFolder.Value, StringResources.ResolveString(916789853));
  }
}

/// <summary>
/// Differs from FavoriteShortcuts only in the file name it combines with the same folder.
/// </summary>
internal sealed class FavoritesStore : SolvoRia.RaccourcisFavoris
{
  /// <summary>
  /// The favourites list's own file, beside the shortcuts' one.
  /// </summary>
  private static Lazy<string> storagePath = new Lazy<string>(BuildStoragePath);

  protected override Lazy<string> GetStoragePath()
  {
    return storagePath;
  }

  private static string BuildStoragePath()
  {
    if (FileSystemHelper.localAppDataFolder == null)
      return null;
    return Path.Combine(FileSystemHelper.localAppDataFolder.Value, "Favoris.xml");
  }
}

/// <summary>
/// Shows exception reports. syncRoot and isShowing together allow at most one report window at a
/// time, and a fatal report leaves isShowing set so that later reports are dropped.
/// </summary>
public static class ErrorReporter
{
  static ErrorReporter()
  {
    syncRoot = new object();
    isShowing = false;
    windowTitle = new Lazy<string>(BuildTitle);
  }

  /// <summary>
  /// The application hook is added only when a WPF Application exists. Dispatcher.CurrentDispatcher
  /// belongs to the calling thread, so that hook covers only the thread that calls Register. Each
  /// call subscribes the handlers again.
  /// </summary>
  public static void Register()
  {
    if (Application.Current != null)
      Application.Current.DispatcherUnhandledException += OnApplicationDispatcherUnhandledException;
    AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
    Dispatcher.CurrentDispatcher.UnhandledException += OnDispatcherUnhandledException;
  }
  private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
  {
    ShowErrorReport(sender, args.Exception, args.Handled);
  }
  /// <summary>
  /// The domain event carries a plain object and has no Handled flag. Passing null leaves the
  /// handled line out of the report.
  /// </summary>
  private static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
  {
    ShowErrorReport(sender, args.ExceptionObject as Exception, null);
  }
  private static void OnApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
  {
    ShowErrorReport(sender, args.Exception, args.Handled);
  }
  /// <summary>
  /// Builds the text in this order: a title line, optional handled and sender lines, the top
  /// exception, then each inner exception numbered from 0. A failure while building is swallowed,
  /// so whatever text exists by then is still shown, always as a fatal report.
  /// </summary>
  internal static void ShowErrorReport(object sender, Exception exception, bool? handled)
  {
    var report = StringResources.ResolveString(916786078) + Environment.NewLine + Environment.NewLine;
    try
    {
      if (handled != null)
        report = report + StringResources.ResolveString(916786145) + handled.Value + Environment.NewLine;
      if (sender != null)
        report = report + StringResources.ResolveString(916786132) + sender + StringResources.ResolveString(916786126)
          + sender.GetType().Name + StringResources.ResolveString(916785207) + Environment.NewLine;
      if (exception != null)
      {
        report = report + Environment.NewLine + DescribeException(exception, false, null);
        report = report + StringResources.ResolveString(916785212) + Environment.NewLine + Environment.NewLine;
        Exception inner = exception.InnerException;
        var index = 0;
        // Follows InnerException down the chain. Two nested inner exceptions appear as entries 0
        // and 1.
        while (inner != null)
        {
          report += DescribeException(inner, true, index++);
          inner = inner.InnerException;
        }
      }
    }
    catch {
    }
    ShowFatalMessage(report);
  }
  /// <summary>
  /// The heading names either the outer exception or the numbered inner one. Type name, message,
  /// source and stack trace follow, separated by blank lines.
  /// </summary>
  private static string DescribeException(Exception exception, bool isInner, int? index)
  {
    var heading = isInner
      ? StringResources.ResolveString(916785243) + index.ToString() + StringResources.ResolveString(916785337)
      : StringResources.ResolveString(916785166);
    var text = heading + Environment.NewLine;
    text = text + exception.GetType().Name + Environment.NewLine + Environment.NewLine;
    text = text + exception.Message + Environment.NewLine;
    text = text + StringResources.ResolveString(916785324) + exception.Source + Environment.NewLine + Environment.NewLine
      + StringResources.ResolveString(916785311) + Environment.NewLine + Environment.NewLine;
    text = text + exception.StackTrace + Environment.NewLine + Environment.NewLine;
    return text;
  }
  /// <summary>
  /// Non-fatal: isShowing is cleared once the window closes, so a later report can be shown.
  /// </summary>
  internal static void ReportError(string report)
  {
    Report(report, false, false);
  }
  /// <summary>
  /// Fatal: isShowing stays set after the window closes, so every later report is dropped.
  /// </summary>
  internal static void ShowFatalMessage(string report)
  {
    Report(report, true, true);
  }
  /// <summary>
  /// The check and the set happen under syncRoot, and the window is shown while the lock is still
  /// held. Another thread calling Report therefore waits until the dialog closes and then checks
  /// isShowing.
  /// </summary>
  private static void Report(string report, bool isFatal, bool keepBlocked)
  {
    lock (syncRoot)
    {
      if (isShowing)
        return;
      isShowing = true;
      ShowReportWindow(report, isFatal, keepBlocked);
    }
  }
  /// <summary>
  /// Fallback used when the WPF window cannot be built or shown.
  /// </summary>
  private static void ShowMessageBox(string report, bool isFatal, bool keepBlocked)
  {
    MessageBox.Show(report, windowTitle.Value);
    if (!keepBlocked)
      isShowing = false;
  }
  /// <summary>
  /// Builds a three-row grid: a header for fatal reports only, the read-only report text, and Close
  /// and Save buttons. Invoke on the calling thread's dispatcher runs the builder synchronously,
  /// and ShowDialog blocks until the window closes. Any exception, including one from Invoke, falls
  /// back to a message box.
  /// </summary>
  private static void ShowReportWindow(string report, bool isFatal, bool keepBlocked)
  {
    try
    {
      Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
      {
        var window = new Window();
        window.Title = windowTitle.Value + (isFatal ? StringResources.ResolveString(916786036) : "");
        var grid = new Grid();
        var headerRow = new RowDefinition();
        var buttonRow = new RowDefinition();
        grid.RowDefinitions.Add(headerRow);
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(buttonRow);
        if (isFatal)
        {
          var header = new TextBlock();
          header.SetValue(Grid.RowProperty, 0);
          header.Text = ExceptionMessages.LocalizeText(StringResources.ResolveString(916786023)) + Environment.NewLine
            + ExceptionMessages.LocalizeText(StringResources.ResolveString(916786013))
            + StringResources.ResolveString(916788971);
          header.FontSize = 20d;
          // The header row and the button row follow the height of the header and the Close button,
          // known only after layout. The middle row, holding the report, gets the remaining space.
          var headerHeight = new Binding(StringResources.ResolveString(916786105));
          headerHeight.Source = header;
          headerHeight.Mode = BindingMode.OneWay;
          headerRow.SetBinding(RowDefinition.HeightProperty, headerHeight);
          grid.Children.Add(header);
        }
        else
          headerRow.Height = new GridLength(0);
        var reportBox = new TextBox();
        reportBox.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        reportBox.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        reportBox.IsReadOnly = true;
        reportBox.Text = report;
        reportBox.SetValue(Grid.RowProperty, 1);
        grid.Children.Add(reportBox);
        var buttonPanel = new StackPanel();
        buttonPanel.SetValue(Grid.RowProperty, 2);
        buttonPanel.Orientation = Orientation.Horizontal;
        grid.Children.Add(buttonPanel);
        var closeButton = new Button();
        closeButton.Content = ExceptionMessages.LocalizeText(StringResources.ResolveString(916786090));
        closeButton.Click += OnCloseClick;
        var buttonHeight = new Binding(StringResources.ResolveString(916786105));
        buttonHeight.Source = closeButton;
        buttonHeight.Mode = BindingMode.OneWay;
        buttonRow.SetBinding(RowDefinition.HeightProperty, buttonHeight);
        buttonPanel.Children.Add(closeButton);
        var saveButton = new Button();
        saveButton.Content = ExceptionMessages.LocalizeText(StringResources.ResolveString(916786067));
        saveButton.Click += OnSaveClick;
        buttonPanel.Children.Add(saveButton);
        window.Content = grid;
        window.ShowDialog();
        // For non-fatal reports the flag is cleared here, only after the dialog returns.
        if (!keepBlocked)
          isShowing = false;
      }));
    }
    catch {
      ShowMessageBox(report, isFatal, keepBlocked);
    }
  }
  /// <summary>
  /// Finds the report by climbing from the button to its Grid and taking that Grid's TextBox child.
  /// Text starting with '&lt;' gets the other default file name and extension. Any failure is
  /// swallowed and nothing is saved; this includes an empty report, where text[0] throws.
  /// </summary>
  private static void OnSaveClick(object sender, RoutedEventArgs args)
  {
    try
    {
      var element = sender as FrameworkElement;
      if (element != null)
      {
        var grid = ExtensionHelpers.FindLogicalAncestor<Grid>(element);
        if (grid != null)
        {
          var reportBox = ExtensionHelpers.FindChild<TextBox>(grid);
          if (reportBox != null)
          {
            var text = reportBox.Text;
            var isMarkup = text[0] == '<';
            var dialog = new SaveFileDialog();
            dialog.FileName = isMarkup ? StringResources.ResolveString(916785361) : StringResources.ResolveString(916785379);
            dialog.DefaultExt = isMarkup ? StringResources.ResolveString(916785456) : StringResources.ResolveString(916785349);
            var result = dialog.ShowDialog();
            if (result == true)
            {
              var fileName = dialog.FileName;
              Matcher.TryWriteFile(text, fileName, Encoding.UTF8);
            }
          }
        }
      }
    }
    catch {
    }
  }
  /// <summary>
  /// Climbs Parent links from the button, through the StackPanel and the Grid, until it reaches the
  /// Window, then closes it. If there is no Window above, nothing happens.
  /// </summary>
  private static void OnCloseClick(object sender, RoutedEventArgs args)
  {
    var element = sender as FrameworkElement;
    while (element != null)
    {
      var parent = element.Parent as FrameworkElement;
      if (parent is Window)
      {
        var window = parent as Window;
        window.Close();
        break;
      }
      element = parent;
    }
  }
  /// <summary>
  /// Uses the entry assembly's name and version, or this assembly's when there is no entry
  /// assembly.
  /// </summary>
  private static string BuildTitle()
  {
    var name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
    return name.Name + StringResources.ResolveString(916785471) + name.Version.ToString();
  }
  private static object syncRoot;
  private static bool isShowing;
  private static Lazy<string> windowTitle;
}

/// <summary>
/// Every write runs on the thread that built the list, and a call from another thread is sent to
/// that thread's dispatcher. Add, ResetTo, SetCapacity, Remove and the indexer setter wait for the
/// result. Clear, Insert and RemoveAt are queued with BeginInvoke and return before the change
/// happens.
/// </summary>
public class ThreadSafeObservableList<T>: IList<T>, System.Collections.Specialized.INotifyCollectionChanged
{
  /// <summary>
  /// Timeout.Infinite makes every lock call wait without limit.
  /// </summary>
  private const int maximumLock = Timeout.Infinite;
  private readonly IList<T> items;
  /// <summary>
  /// items and storage are the same List&lt;T&gt;. storage is kept so the code can reach Capacity,
  /// which IList&lt;T&gt; does not expose.
  /// </summary>
  private readonly List<T> storage = new List<T>();
  private Dispatcher dispatcher;
  private System.Collections.Specialized.NotifyCollectionChangedEventHandler collectionChanged;
  private ReaderWriterLock rwLock = new ReaderWriterLock();
  public ThreadSafeObservableList()
  {
    items = storage;
    // The creating thread's dispatcher becomes the owner of every write.
    dispatcher = Dispatcher.CurrentDispatcher;
  }
  /// <summary>
  /// Pre-sizes the list when source is an ICollection. Items are added directly, so no events are
  /// raised.
  /// </summary>
  public ThreadSafeObservableList(IEnumerable<T> source)
    : this()
  {
    var collection = source as ICollection<T>;
    if (collection != null)
      storage.Capacity = collection.Count;
    foreach (var item in source)
      items.Add(item);
  }
  public ThreadSafeObservableList(int capacity)
    : this()
  {
    storage.Capacity = capacity;
  }
  /// <summary>
  /// Handlers are combined and removed with a compare-and-swap retry loop, so subscribing from any
  /// thread needs no lock. If another thread changed the field between the read and the swap,
  /// CompareExchange returns the newer value and the loop retries with it.
  /// </summary>
  public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged
  {
    add
    {
      var current = collectionChanged;
      System.Collections.Specialized.NotifyCollectionChangedEventHandler previous;
      do
      {
        previous = current;
        var combined = (System.Collections.Specialized.NotifyCollectionChangedEventHandler)System.Delegate.Combine(
          previous, value);
        current = Interlocked.CompareExchange(ref collectionChanged, combined, previous);
      }
      while (current != previous);
    }
    remove
    {
      var current = collectionChanged;
      System.Collections.Specialized.NotifyCollectionChangedEventHandler previous;
      do
      {
        previous = current;
        var reduced = (System.Collections.Specialized.NotifyCollectionChangedEventHandler)System.Delegate.Remove(
          previous, value);
        current = Interlocked.CompareExchange(ref collectionChanged, reduced, previous);
      }
      while (current != previous);
    }
  }
  public void ResetTo(int count, T value)
  {
    if (Thread.CurrentThread != dispatcher.Thread)
    {
      dispatcher.Invoke(new Action(delegate
      {
        ResetToCore(count, value);
      }));
      return;
    }
    ResetToCore(count, value);
  }
  /// <summary>
  /// Raises a single Reset rather than one Add per item. Handlers run while the writer lock is
  /// held, and ReaderWriterLock lets the thread holding the writer lock take a reader lock, so
  /// handlers may read the list.
  /// </summary>
  private void ResetToCore(int count, T value)
  {
    rwLock.AcquireWriterLock(maximumLock);
    items.Clear();
    storage.Capacity = count;
    for (var i = 0; i < count; ++i)
      items.Add(value);
    if (collectionChanged != null)
      collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    rwLock.ReleaseWriterLock();
  }
  /// <summary>
  /// Reads take only a reader lock and run on the calling thread, so any thread may read whenever
  /// no write is in progress.
  /// </summary>
  public int GetCapacity()
  {
    rwLock.AcquireReaderLock(maximumLock);
    var capacity = storage.Capacity;
    rwLock.ReleaseReaderLock();
    return capacity;
  }
  public void SetCapacity(int capacity)
  {
    if (Thread.CurrentThread != dispatcher.Thread)
    {
      dispatcher.Invoke(new Action(delegate
      {
        SetCapacityCore(capacity);
      }));
      return;
    }
    SetCapacityCore(capacity);
  }
  private void SetCapacityCore(int capacity)
  {
    rwLock.AcquireWriterLock(maximumLock);
    // A capacity below the current Count makes List<T> throw; the writer lock is released all the
    // same.
    try
    {
      storage.Capacity = capacity;
      if (collectionChanged != null)
        collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
          System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    }
    finally
    {
      rwLock.ReleaseWriterLock();
    }
  }
  public void Add(T item)
  {
    if (Thread.CurrentThread != dispatcher.Thread)
    {
      dispatcher.Invoke(new Action(delegate
      {
        AddCore(item);
      }));
      return;
    }
    AddCore(item);
  }
  /// <summary>
  /// The Add event carries no index (NewStartingIndex is -1), only the item.
  /// </summary>
  private void AddCore(T item)
  {
    rwLock.AcquireWriterLock(maximumLock);
    items.Add(item);
    if (collectionChanged != null)
      collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
        System.Collections.Specialized.NotifyCollectionChangedAction.Add, item));
    rwLock.ReleaseWriterLock();
  }
  /// <summary>
  /// Off the owner thread the clear is only queued, so Count read right afterwards may still show
  /// the old items.
  /// </summary>
  public void Clear()
  {
    if (Thread.CurrentThread != dispatcher.Thread)
    {
      dispatcher.BeginInvoke(new Action(ClearFromDispatcher));
      return;
    }
    ClearCore();
  }
  private void ClearCore()
  {
    rwLock.AcquireWriterLock(maximumLock);
    items.Clear();
    if (collectionChanged != null)
      collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    rwLock.ReleaseWriterLock();
  }
  public bool Contains(T item)
  {
    rwLock.AcquireReaderLock(maximumLock);
    var found = items.Contains(item);
    rwLock.ReleaseReaderLock();
    return found;
  }
  public void CopyTo(T[] array, int arrayIndex)
  {
    rwLock.AcquireWriterLock(maximumLock);
    items.CopyTo(array, arrayIndex);
    rwLock.ReleaseWriterLock();
  }
  public int Count
  {
    get
    {
      rwLock.AcquireReaderLock(maximumLock);
      var count = items.Count;
      rwLock.ReleaseReaderLock();
      return count;
    }
  }
  public bool IsReadOnly {
    get
    {
      return items.IsReadOnly;
    }
  }
  /// <summary>
  /// Off the owner thread the removal is queued with BeginInvoke and then waited on, so the caller
  /// still gets the real result. A null operation or a null result counts as not removed.
  /// </summary>
  public bool Remove(T item)
  {
    if (Thread.CurrentThread != dispatcher.Thread)
    {
      var op = dispatcher.BeginInvoke(
        new Func<T, bool>(RemoveCore), item);
      if (op == null)
        return false;
      op.Wait();
      if (op.Result == null)
        return false;
      return (bool)op.Result;
    }
    return RemoveCore(item);
  }
  /// <summary>
  /// Checks IndexOf first so that a missing item returns false without raising an event. A
  /// successful removal raises Reset, not Remove.
  /// </summary>
  private bool RemoveCore(T item)
  {
    rwLock.AcquireWriterLock(maximumLock);
    var index = items.IndexOf(item);
    if (index == -1)
    {
      rwLock.ReleaseWriterLock();
      return false;
    }
    var removed = items.Remove(item);
    if (removed && collectionChanged != null)
      collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    rwLock.ReleaseWriterLock();
    return removed;
  }
  public IEnumerator<T> GetEnumerator()
  {
    return items.GetEnumerator();
  }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return items.GetEnumerator();
  }
  public int IndexOf(T item)
  {
    rwLock.AcquireReaderLock(maximumLock);
    var index = items.IndexOf(item);
    rwLock.ReleaseReaderLock();
    return index;
  }
  /// <summary>
  /// Off the owner thread the insert is only queued, so the caller returns before it happens. Any
  /// out-of-range error is then raised on the dispatcher thread.
  /// </summary>
  public void Insert(int index, T item)
  {
    if (Thread.CurrentThread != dispatcher.Thread)
    {
      dispatcher.BeginInvoke(new Action(delegate
      {
        InsertCore(index, item);
      }));
      return;
    }
    InsertCore(index, item);
  }
  /// <summary>
  /// try/finally releases the writer lock when Insert throws for an index outside 0..Count.
  /// </summary>
  private void InsertCore(int index, T item)
  {
    rwLock.AcquireWriterLock(maximumLock);
    try
    {
      items.Insert(index, item);
      if (collectionChanged != null)
        collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
          System.Collections.Specialized.NotifyCollectionChangedAction.Add, item, index));
    }
    finally
    {
      rwLock.ReleaseWriterLock();
    }
  }
  public void RemoveAt(int index)
  {
    if (Thread.CurrentThread != dispatcher.Thread)
    {
      dispatcher.BeginInvoke(new Action(delegate
      {
        RemoveAtCore(index);
      }));
      return;
    }
    RemoveAtCore(index);
  }
  private void RemoveAtCore(int index)
  {
    rwLock.AcquireWriterLock(maximumLock);
    // An index past the end is silently ignored rather than throwing. The indexer setter does the
    // same.
    if (items.Count == 0 || items.Count <= index)
    {
      rwLock.ReleaseWriterLock();
      return;
    }
    // The removal raises Reset rather than a Remove event with an index.
    items.RemoveAt(index);
    if (collectionChanged != null)
      collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    rwLock.ReleaseWriterLock();
  }
  public T this[int index] {
    // An out-of-range index throws from the backing list, and finally still releases the reader
    // lock.
    get
    {
      rwLock.AcquireReaderLock(maximumLock);
      try
      {
        var item = items[index];
        return item;
      }
      finally
      {
        rwLock.ReleaseReaderLock();
      }
    }
    // Off the owner thread the setter runs itself again on the dispatcher and waits for it. A
    // replacement raises Replace, carrying the new value, the old value and the index.
    set
    {
      if (Thread.CurrentThread != dispatcher.Thread)
      {
        dispatcher.Invoke(new Action(delegate
        {
          this[index] = value;
        }));
        return;
      }
      rwLock.AcquireWriterLock(maximumLock);
      if (items.Count == 0 || items.Count <= index)
      {
        rwLock.ReleaseWriterLock();
        return;
      }
      var replaced = items[index];
      items[index] = value;
      if (collectionChanged != null)
        collectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
          System.Collections.Specialized.NotifyCollectionChangedAction.Replace, value, replaced, index));
      rwLock.ReleaseWriterLock();
    }
  }
  /// <summary>
  /// Gives Clear a named method to pass as an Action to BeginInvoke.
  /// </summary>
  private void ClearFromDispatcher()
  {
    ClearCore();
  }
}

/// <summary>
/// Asks several providers for the same value at once and keeps the answer from the lowest-index
/// provider that has finished. Every change of Value calls handler with name.
/// </summary>
public sealed class RaceValue<T>: IDisposable
{
  /// <summary>
  /// With deferStart, the threads start on the first Value read instead of here.
  /// </summary>
  public RaceValue(string name, MessageHandler handler, List<ValueProvider<T>> providers, bool deferStart = false,
    T initialValue = default(T), ThreadPriority workerPriority = ThreadPriority.BelowNormal)
  {
    value = initialValue;
    this.name = name;
    this.handler = handler;
    sources = providers;
    priority = workerPriority;
    if (!deferStart)
      StartWorkers();
  }
  public RaceValue(string name, MessageHandler handler, List<ValueProvider<T>> providers, bool deferStart)
    : this(name, handler, providers, deferStart, default(T), ThreadPriority.BelowNormal)
  {
  }
  public RaceValue(string name, MessageHandler handler, List<ValueProvider<T>> providers)
    : this(name, handler, providers, false, default(T), ThreadPriority.BelowNormal)
  {
  }

  public T Value {
    // Starts the workers on the first read when construction deferred them. That read returns
    // initialValue until some provider finishes.
    get
    {
      if (workers == null)
        EnsureStarted();
      return value;
    }
    // Calls the handler only on a real change. For a reference type whose current value is null,
    // any non-null value counts as a change and null does not; otherwise Equals on the current
    // value decides.
    set
    {
      if (typeof(T).IsClass && this.value == null)
      {
        if (value != null)
          UpdateValue(value);
        return;
      }
      if (!this.value.Equals(value))
        UpdateValue(value);
    }
  }
  /// <summary>
  /// The handler runs on whichever thread set Value. For a worker's offer, that is the worker
  /// thread, with the sources lock held.
  /// </summary>
  private void UpdateValue(T newValue)
  {
    value = newValue;
    handler(name);
  }
  /// <summary>
  /// Checks again under the sources lock, so concurrent first reads start the threads only once.
  /// </summary>
  private void EnsureStarted()
  {
    lock (sources)
    {
      if (workers == null)
        StartWorkers();
    }
  }
  /// <summary>
  /// Each provider gets its own background thread, and its index travels in WorkerArgs. Exceptions
  /// from a provider are swallowed, so a failed provider simply never offers a value.
  /// </summary>
  private void StartWorkers()
  {
    workers = new List<Thread>();
    foreach (var source in sources)
      workers.Add(new Thread(delegate(object state)
      {
        try
        {
          var args = state as WorkerArgs;
          if (args != null && args.Source != null)
            Offer(args.Source(), args.Index);
        }
        catch (ThreadAbortException)
        {
        }
        catch {
        }
      }));
    // Index i matches both the thread and the provider, since workers was built in the order of
    // sources.
    for (var i = 0; i < workers.Count; ++i)
    {
      var args = new WorkerArgs {
        Index = i,
        Source = sources[i]
      };
      workers[i].Priority = priority;
      // Background threads do not keep the process alive after the application exits.
      workers[i].IsBackground = true;
      workers[i].Start(args);
    }
  }
  /// <summary>
  /// Accepts a candidate only from a provider earlier in the list than the current best. Example
  /// with providers 0 and 1: if 1 finishes first, Value becomes its result and bestIndex becomes 1;
  /// when 0 finishes, 0 &lt; 1 replaces it. Had 0 finished first, the answer from 1 would be
  /// ignored.
  /// </summary>
  private void Offer(T candidate, int index)
  {
    lock (sources)
    {
      if (index < bestIndex)
      {
        bestIndex = index;
        Value = candidate;
      }
    }
  }
  /// <summary>
  /// Setting bestIndex to -1 rejects every later offer, since indices start at 0. Threads already
  /// running are not stopped.
  /// </summary>
  public void Dispose()
  {
    lock (sources)
    {
      bestIndex = -1;
    }
  }

  private T value;
  private List<Thread> workers;
  /// <summary>
  /// Also serves as the lock object for bestIndex, for worker startup and for Value updates from
  /// workers.
  /// </summary>
  internal readonly List<ValueProvider<T>> sources;
  /// <summary>
  /// int.MaxValue means no provider has answered yet, so the first answer from any index wins.
  /// </summary>
  private int bestIndex = int.MaxValue;
  private ThreadPriority priority = ThreadPriority.BelowNormal;
  private readonly string name;
  private readonly MessageHandler handler;

  /// <summary>
  /// Passed to Thread.Start as the state object, pairing a provider with its index.
  /// </summary>
  private sealed class WorkerArgs
  {
    public ValueProvider<T> Source;
    public int Index;
  }
}
