/*
 * Lets a window be moved and resized by dragging its content. A press inside the interior moves
 * the window, a press near an edge or corner starts a system resize, and hovering shows the
 * matching resize cursor. Initialize hooks MouseDown and MouseMove on the content. Both handlers
 * call FindResizingMode to turn the pointer position into a ResizeEdge, and ScaleWindow turns that
 * edge into messages sent through the Messenger. When no main window exists yet, setup waits for
 * the application's Activated event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

public sealed partial class Debouncer
{
    private const uint WM_SYSCOMMAND = 0x0112;
    private const uint WM_LBUTTONUP = 0x0202;
    private const int SC_SIZE = 0xF000;

    /// <summary>
    /// With no main window yet, Initialize runs later from CurrentApplicationActivated; otherwise
    /// the main window is wired at once.
    /// </summary>
    public Debouncer(double borderWidth)
    {
        this.borderWidth = borderWidth;

        if (Application.Current.MainWindow == null)
            Application.Current.Activated += this.CurrentApplicationActivated;
        else
            this.Initialize(Application.Current.MainWindow);
    }

    public Debouncer(Window window, double borderWidth)
    {
        this.borderWidth = borderWidth;
        this.Initialize(window);
    }

    //Default cursors
    Cursor[] cursors = new [] {
		Cursors.Arrow,
		Cursors.SizeWE,
		Cursors.SizeWE,
		Cursors.SizeNS,
		Cursors.SizeNWSE,
		Cursors.SizeNESW,
		Cursors.SizeNS,
		Cursors.SizeNESW,
		Cursors.SizeNWSE
	};

    private void CurrentApplicationActivated(object sender, EventArgs e)
    {
        Application app = sender as Application;

        if (app == null)
            return;

        Window window = app.MainWindow;

        if (window == null)
            return;

        // The lock and the isLockTaken flag keep Initialize to a single run, even if Activated
        // fires again before the handler is removed.
        lock (window)
        {
            if (this.isLockTaken)
                return;
            this.isLockTaken = true;
            app.Activated -= this.CurrentApplicationActivated;
            this.Initialize(window);
        }
    }

    private void Initialize(Window window)
    {
        //Configure and initialize window settings and content event handling
        this.window = window;
        this.Messenger = new WindowHandleProvider(window);
        // Only content that is a UIElement gets the MouseDown handler, and only a FrameworkElement
        // gets MouseMove. Any other content, or no content, gets no handlers.
        UIElement content = window.Content as UIElement;

        //If content is usable a UIElement
        if (content != null)
            content.MouseDown += (object sender, MouseButtonEventArgs e) =>
            {
                //Only when window is in normal state
                if (this.window.WindowState != WindowState.Normal)
                    return;

                FrameworkElement target = sender as FrameworkElement;

                if (target == null)
                    return;

                //Mark event handled
                e.Handled = true;

                ResizeEdge mode = this.FindResizingMode(target);

                //If mode is  NONE, which is if pointer is "inside" window
                if (mode == ResizeEdge.NONE)
                {
                    //Move window if left button is pressed
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        // Any exception DragMove throws is swallowed, so the press then does
                        // nothing.
                        try
                        {
                            this.window.DragMove();
                        }
                        catch { }
                    }
                }
                else  //Scale window if pointer is close to border or corner
                    this.ScaleWindow(mode);
            };

        FrameworkElement fwcontent = window.Content as FrameworkElement;

        //If content is usable as a FrameworkElement
        if (fwcontent != null)
            fwcontent.MouseMove += (object sender, MouseEventArgs e) =>
            {
                FrameworkElement target = sender as FrameworkElement;

                //If target is usable as a FrameworkElement
                if (target == null)
                    return;

                //Mark event handled
                e.Handled = true;

                //Default cursor is Arrow
                Cursor cursor = Cursors.Arrow;

                // Outside the Normal state the cursor stays Arrow, which matches MouseDown
                // ignoring presses in that state.
                if (this.window.WindowState == WindowState.Normal)
                {
                    //Find resizing mode
                    ResizeEdge mode = this.FindResizingMode(target);
                    //Set cursor from predefined list
                    cursor = this.cursors[(int)mode];
                }

                //Set cursor only if target's cursor is differenct from calculated cursor
                if (target.Cursor != cursor)
                    target.Cursor = cursor;
            };
    }

    public WindowHandleProvider Messenger;
    private bool isLockTaken = false;
    private Window window;
    /// <summary>
    /// Rows are top, middle and bottom, and columns are left, middle and right. FindResizingMode
    /// reads it as [row, column].
    /// </summary>
    private readonly ResizeEdge[,] map = new[,]{
		{ResizeEdge.TOPLEFT, ResizeEdge.TOP,    ResizeEdge.TOPRIGHT},
		{ResizeEdge.LEFT,    ResizeEdge.NONE,   ResizeEdge.RIGHT},
		{ResizeEdge.BOTTOMLEFT,ResizeEdge.BOTTOM,ResizeEdge.BOTTOMRIGHT}
	};

    /// <summary>
    /// Width of the band along each side that counts as border in FindResizingMode's first test.
    /// </summary>
    private double borderWidth = 0;

    /// <summary>
    /// Each of these handlers starts a resize from one fixed edge and goes through the same
    /// left-button check in ScaleWindow.
    /// </summary>
    private void BottomRight_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.BOTTOMRIGHT);
    }

    private void BottomLeft_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.BOTTOMLEFT);
    }

    private void TopRight_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.TOPRIGHT);
    }

    private void TopLeft_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.TOPLEFT);
    }

    private void Bottom_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.BOTTOM);
    }

    private void Top_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.TOP);
    }

    private void Right_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.RIGHT);
    }

    private void Left_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.ScaleWindow(ResizeEdge.LEFT);
    }

    /// <summary>
    /// Nothing happens unless the left button is down. The edge's numeric value is added to
    /// SC_SIZE, so ResizeEdge's numbering picks the side for the system resize, and the cursor
    /// table depends on that same numbering. Send uses SendMessage, so the button-up message is
    /// sent only after the size command has been handled.
    /// </summary>
    private void ScaleWindow(ResizeEdge mode)
    {
        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
            this.Messenger.Send(WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)mode), IntPtr.Zero);
            this.Messenger.Send(WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }
    }

    /// <summary>
    /// The pointer counts as inside when it is at least borderWidth from every side; otherwise
    /// fixed 16-unit bands pick the grid cell. For example, take borderWidth 5 on a 400 by 300
    /// element. At (3, 150) the inside test fails, X below 16 gives column 0 and Y between 16 and
    /// 284 gives row 1, so the result is LEFT. At (390, 295) the result is column 2, row 2, so
    /// BOTTOMRIGHT.
    /// </summary>
    private ResizeEdge FindResizingMode(FrameworkElement target)
    {
        int columnIndex = 0;
        int rowIndex = 0;
        Point position = Mouse.GetPosition(target);

        if (position.X >= this.borderWidth && position.X < target.ActualWidth - this.borderWidth &&
            position.Y >= this.borderWidth && position.Y < target.ActualHeight - this.borderWidth)
                return ResizeEdge.NONE;

        if (position.X >= 16)
        {
            if (position.X >= target.ActualWidth - 16)
                columnIndex = 2;
            else
                columnIndex = 1;
        }

        if (position.Y >= 16)
        {
            if (position.Y >= target.ActualHeight - 16)
                rowIndex = 2;
            else
                rowIndex = 1;
        }

        return this.map[rowIndex, columnIndex];
    }
}
