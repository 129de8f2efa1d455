/*
 * Runs delegates on the WPF application's UI thread. If the caller already has dispatcher access,
 * the delegate runs inline; otherwise it is queued with BeginInvoke or run with Invoke, which
 * waits. When there is no current Application, every method except RunOnUiSync skips the delegate
 * and returns null or default; RunOnUiSync reads Application.Current.Dispatcher without checking.
 */
using System;
using System.Windows;
using System.Windows.Threading;
// ReSharper disable InconsistentNaming
internal static class UiDispatcher
{
  public static void RunOnUi(Action action)
  {
    System.Windows.Application application = System.Windows.Application.Current;
    if (null != application)
    {
      Dispatcher dispatcher = application.Dispatcher;
      if (dispatcher.CheckAccess())
      {
        // Runs inline when already on the UI thread. From another thread, BeginInvoke returns at
        // once and the action runs later, so callers must not rely on its effects being visible
        // yet.
        action();
      }
      else
      {
        dispatcher.BeginInvoke(action);
      }
    }
  }

  public static void RunOnUiWithPriority(Action action,System.Windows.Threading.DispatcherPriority priority)
  {
    System.Windows.Application application = System.Windows.Application.Current;
    if (null != application)
    {
      Dispatcher dispatcher = application.Dispatcher;
      if (dispatcher.CheckAccess())
      {
        action();
      }
      else
      {
        dispatcher.BeginInvoke(priority,action);
      }
    }
  }

  public static void RunOnUiSync(Action action)
  {
    System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
    if (dispatcher.CheckAccess())
    {
      action();
    }
    else
    {
      // Invoke blocks the calling thread until the action finishes on the UI thread.
      dispatcher.Invoke(action);
    }
  }

  public static void RunWithArgs(Action<object[]> action,object[] args)
  {
    System.Windows.Application application = System.Windows.Application.Current;
    if (null != application)
    {
      Dispatcher dispatcher = application.Dispatcher;
      if (dispatcher.CheckAccess())
      {
        action.DynamicInvoke(args);
      }
      else
      {
        dispatcher.Invoke(action,args);
      }
    }
  }

  public static object InvokeWithArgs(Func<object[],object> function,object[] args)
  {
    System.Windows.Application application = System.Windows.Application.Current;
    if (null != application)
    {
      Dispatcher dispatcher = application.Dispatcher;
      if (dispatcher.CheckAccess())
      {
        return function.DynamicInvoke(args);
      }
      else
      {
        // The calling thread waits for the result computed on the UI thread.
        return dispatcher.Invoke(function,args);
      }
    }
    return null;
  }

  public static object InvokeFunc(Func<object> function)
  {
    System.Windows.Application application = System.Windows.Application.Current;
    if (null != application)
    {
      Dispatcher dispatcher = application.Dispatcher;
      if (dispatcher.CheckAccess())
      {
        return function();
      }
      else
      {
        // Invoke with null args calls the function with no arguments and returns its result as
        // object.
        return dispatcher.Invoke(function,null);
      }
    }
    return null;
  }

  public static TYPE_RETOUR InvokeWithArgsAs<TYPE_RETOUR>(Func<object[],TYPE_RETOUR> function,object[] args)
  where TYPE_RETOUR : class // pour le 'as'
  {
    System.Windows.Application application = System.Windows.Application.Current;
    if (null != application)
    {
      Dispatcher dispatcher = application.Dispatcher;
      if (dispatcher.CheckAccess())
      {
        // A result that is not a TYPE_RETOUR becomes null through as. With no Application the
        // method also returns null, since TYPE_RETOUR is a class.
        return function.DynamicInvoke(args) as TYPE_RETOUR;
      }
      else
      {
        return dispatcher.Invoke(function,args) as TYPE_RETOUR;
      }
    }
    return default(TYPE_RETOUR);
  }

  public static TYPE_RETOUR InvokeFuncAs<TYPE_RETOUR>(Func<TYPE_RETOUR> function)
  where TYPE_RETOUR : class // pour le 'as'
  {
    System.Windows.Application application = System.Windows.Application.Current;
    if (null != application)
    {
      Dispatcher dispatcher = application.Dispatcher;
      if (dispatcher.CheckAccess())
      {
        return function() as TYPE_RETOUR;
      }
      else
      {
        return dispatcher.Invoke(function,null) as TYPE_RETOUR;
      }
    }
    return default(TYPE_RETOUR);
  }
}
