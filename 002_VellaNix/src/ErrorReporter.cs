/*
 * Catches unhandled exceptions from the WPF application, the app domain and the calling thread's
 * dispatcher. It formats each one with its sender and every inner exception, then shows the text
 * in a modal window with Close and Save As buttons. All messages pass through Log, which uses a
 * shared lock and a flag so that only one message shows at a time. A fatal message leaves the flag
 * set, so later messages are dropped without being shown. If the window can't be built, a plain
 * message box shows the same text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using Microsoft.Win32;


public static class ErrorReporter
{
  /// <summary>
  /// Guards exInHandling. The lock stays held while the window is open, so a Log call from another
  /// thread waits until the window closes.
  /// </summary>
  static object syncObj = new object();
  /// <summary>
  /// True while a message is showing. Only non-fatal paths clear it, so after ShowFatalMessage it
  /// stays true for good.
  /// </summary>
  static bool exInHandling = false;
  static Lazy<string> caption = new Lazy<string>(GetCaption);
  
  /// <summary>
  /// Application.Current is null when no WPF Application exists yet, and then only the domain and
  /// dispatcher hooks are added. The dispatcher hook covers only the thread that calls this method.
  /// </summary>
  public static void RegisterGlobalHandlers()
  {
    if (Application.Current != null)
      Application.Current.DispatcherUnhandledException += CurrentApp_DispatcherUnhandledException;
    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    Dispatcher.CurrentDispatcher.UnhandledException += CurrentDispatcher_UnhandledException;
  }

  /// <summary>
  /// The handlers pass e.Handled on but never set it, so the dispatcher's own handling of the
  /// exception is unchanged.
  /// </summary>
  static void CurrentDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    => ReportException(sender, e.Exception, e.Handled);

  /// <summary>
  /// ExceptionObject need not be an Exception. In that case ex is null and the report holds only
  /// the header and sender lines.
  /// </summary>
  static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    => ReportException(sender, e.ExceptionObject as Exception, null);

  static void CurrentApp_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    => ReportException(sender, e.Exception, e.Handled);

  internal static void ReportException(object sender, Exception ex, bool? handled)
  {
    var text = ManagementExtensions_VisualBasic.Properties.Resources.Sorry_an_error_occured + Environment.NewLine + Environment.NewLine;

    // A failure while composing the text is swallowed, and whatever was appended up to that point
    // is still shown.
    try
    {
      if (handled != null) 
        text += ManagementExtensions_VisualBasic.Properties.Resources.Handled + handled.Value + Environment.NewLine;

      if (sender != null)
      {
        text += ManagementExtensions_VisualBasic.Properties.Resources.SenderName + sender.ToString() + 
                ManagementExtensions_VisualBasic.Properties.Resources.of_type + sender.GetType().Name +
                ManagementExtensions_VisualBasic.Properties.Resources.SenderEnding + Environment.NewLine;
      }

      if (ex != null)
      {
        text += Environment.NewLine + GetExceptionInfo(ex);
        text += ManagementExtensions_VisualBasic.Properties.Resources.AddExInfo + Environment.NewLine + Environment.NewLine;
        var iEx = ex.InnerException;
        // Inner exceptions are numbered from 0. For an exception wrapping A, which in turn wraps
        // B, A is shown at depth 0 and B at depth 1.
        var i = 0;
        while (iEx != null)
        {
          text += GetExceptionInfo(iEx, true, i++);
          iEx = iEx.InnerException;
        }
      }
    }
    catch { }

    // Every report goes out as fatal, so the handling flag remains set afterwards.
    ShowFatalMessage(text);
  }

  static string GetExceptionInfo(Exception ex, bool isInner = false, int? iExDepths = null)
  {
    // iExDepths is null for the outermost exception, which gets the plain Exception heading
    // instead of a numbered one.
    var specLine = isInner
                 ? ManagementExtensions_VisualBasic.Properties.Resources.InnerBeginning + iExDepths.ToString() +
                   ManagementExtensions_VisualBasic.Properties.Resources.InnerEnding
                 : ManagementExtensions_VisualBasic.Properties.Resources.Exception;
    var text = specLine + Environment.NewLine;
    text += ex.GetType().Name + Environment.NewLine + Environment.NewLine;
    text += ex.Message + Environment.NewLine;
    text += ManagementExtensions_VisualBasic.Properties.Resources.Source + ex.Source + Environment.NewLine;
    text += Environment.NewLine + "-------------------------------" + Environment.NewLine;
    text += Environment.NewLine;
    text += ex.StackTrace + Environment.NewLine + Environment.NewLine;
    return text;
  }

  internal static void LogMessage(string text)
    => Log(text, false, false);

  internal static void ShowFatalMessage(string text)
    => Log(text, true, true);

  /// <summary>
  /// Returns without showing anything while another message is in handling. The two flags are only
  /// passed on to the display code.
  /// </summary>
  static void Log(string text, bool throwIt, bool throwExAfterwards)
  {
    lock (syncObj)
    {
      if (exInHandling)
        return;
      exInHandling = true;
      LogInternal(text, throwIt, throwExAfterwards);
    }
  }

  /// <summary>
  /// Fallback used when the WPF window can't be built. Like the window, it clears the flag only for
  /// non-fatal messages.
  /// </summary>
  static void LogInUI(string text, bool throwIt, bool throwExAfterwards)
  {
    MessageBox.Show(text, caption.Value);
    if (!throwExAfterwards)
      exInHandling = false;
  }

  static void LogInternal(string text, bool throwIt, bool throwExAfterwards)
  {
    try
    {
      // CurrentDispatcher belongs to the calling thread, so Invoke runs the delegate right there.
      // ShowDialog then blocks the caller until the window closes.
      var dispatcher = Dispatcher.CurrentDispatcher;
      dispatcher.Invoke((Action)(() =>
      {
        var exWin = new Window();
        var winCaption = caption.Value;
        // throwIt only changes the caption and adds the apology row; nothing is thrown.
        if (throwIt)
          winCaption += ManagementExtensions_VisualBasic.Properties.Resources.AppStopping;
        exWin.Title = winCaption;

        // The grid has three rows. The middle row keeps the default star height and takes all the
        // space left by the top apology row and the bottom button row.
        var grid = new Grid();
        var upperRow = new RowDefinition();
        var lowerRow = new RowDefinition();
        grid.RowDefinitions.Add(upperRow);
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(lowerRow);

        if (throwIt)
        {
          var sorryText = new TextBlock();
          sorryText.SetValue(Grid.RowProperty, 0);
          sorryText.Text = PassthroughExtensions.Self(ManagementExtensions_VisualBasic.Properties.Resources.Sorry_an_error_occured) + Environment.NewLine + 
                           PassthroughExtensions.Self(ManagementExtensions_VisualBasic.Properties.Resources.CorrectDemand) + ManagementExtensions_VisualBasic.Properties.Resources.Sorry;
          sorryText.FontSize = 20;
          // The top row follows the rendered height of the text, which is known only after layout.
          var sorryRowBinding = new Binding("ActualHeight");
          sorryRowBinding.Source = sorryText;
          sorryRowBinding.Mode = BindingMode.OneWay;
          upperRow.SetBinding(RowDefinition.HeightProperty, sorryRowBinding);
          grid.Children.Add(sorryText);
        }
        else
          upperRow.Height = new GridLength(0.0);        

        var textBox = new TextBox();
        textBox.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        textBox.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        textBox.IsReadOnly = true;
        textBox.Text = text;
        textBox.SetValue(Grid.RowProperty, 1);
        grid.Children.Add(textBox);

        var buttonPanel = new StackPanel();
        buttonPanel.SetValue(Grid.RowProperty, 2);
        buttonPanel.Orientation = Orientation.Horizontal;
        grid.Children.Add(buttonPanel);

        var exitButton = new Button();
        exitButton.Content = PassthroughExtensions.Self(ManagementExtensions_VisualBasic.Properties.Resources.Close);
        exitButton.Click += ExitButton_Click;
        // The bottom row tracks the Close button's rendered height, and the Save As button shares
        // that row.
        var exitButtonRowBinding = new Binding("ActualHeight");
        exitButtonRowBinding.Source = exitButton;
        exitButtonRowBinding.Mode = BindingMode.OneWay;
        lowerRow.SetBinding(RowDefinition.HeightProperty, exitButtonRowBinding);
        buttonPanel.Children.Add(exitButton);
        var saveAsButton = new Button();
        saveAsButton.Content = PassthroughExtensions.Self(ManagementExtensions_VisualBasic.Properties.Resources.SaveAs);
        saveAsButton.Click += SaveAsButton_Click;
        buttonPanel.Children.Add(saveAsButton);

        exWin.Content = grid;

        exWin.ShowDialog();
        if (!throwExAfterwards)
          exInHandling = false;
      }));
    }
    catch
    {
      // Any failure while building or showing the window, including one raised inside Invoke,
      // falls back to a plain message box.
      LogInUI(text, throwIt, throwExAfterwards);
    }
  }

  static void SaveAsButton_Click(object sender, RoutedEventArgs e)
  {
    try
    {
      var currElement = sender as FrameworkElement;
      if (currElement != null)
      {
        // Both buttons sit in a StackPanel inside the window's Grid. The nearest Grid ancestor is
        // therefore the root, and its first TextBox holds the report.
        var rootElement = ExtensionHelpers.FindLogicalParent<Grid>(currElement);
        if (rootElement != null)
        {
          var textBox = ExtensionHelpers.FindFirstChild<TextBox>(rootElement);
          if (textBox != null)
          {
            var text = textBox.Text;
            // A leading '<' selects the first file name and extension pair. An empty text throws
            // here, and the catch below ends the click without saving.
            var isFormatText = text[0] == '<';

            var dlg = new SaveFileDialog();
            dlg.FileName = isFormatText
                         ? ManagementExtensions_VisualBasic.Properties.Resources.Errors__
                         : ManagementExtensions_VisualBasic.Properties.Resources.Plainerrorlog;
            dlg.DefaultExt = isFormatText
                           ? ManagementExtensions_VisualBasic.Properties.Resources.Extension
                           : ManagementExtensions_VisualBasic.Properties.Resources.Extension1;
            var checkResult = dlg.ShowDialog();
            if (checkResult == true) 
            {
              var filePath = dlg.FileName;
              StringExtensions.TrySaveText(text, filePath, System.Text.Encoding.UTF8);
            }
          }
        }
      }
    }
    catch { }
  }

  static void ExitButton_Click(object sender, RoutedEventArgs e)
  {
    // Walks Parent links up from the button, through the StackPanel and then the Grid, until it
    // reaches the Window. Closing that window ends the ShowDialog call.
    var currWin = sender as FrameworkElement;
    while (currWin != null)
    {
      var nextParent = currWin.Parent as FrameworkElement;
      if (nextParent is Window)
      {
        var mainWin = nextParent as Window;
        mainWin.Close();
        return;
      }
      else
        currWin = nextParent;
    }
  }

  static string GetCaption()
  {
    // GetEntryAssembly is null when the process has no managed entry point; this assembly names
    // the caption then. The caption is built lazily on first use.
    var assName = (System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).GetName();
    // The caption is the assembly name, the Of resource and the assembly version, joined in that
    // order.
    return assName.Name + ManagementExtensions_VisualBasic.Properties.Resources.Of + assName.Version.ToString();
  }
}
