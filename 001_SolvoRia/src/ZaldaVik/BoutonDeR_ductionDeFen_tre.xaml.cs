/*
 * Window control buttons for the main window: minimize, and a maximize button that toggles with
 * restore. The constructor binds to Application.Current.MainWindow, sets the maximize button's
 * style and tooltip from the window's state, and keeps them in step through StateChanged. For a
 * borderless, transparent window it also hooks the window procedure once the native handle exists,
 * so that WM_GETMINMAXINFO is answered by WmGetMinMaxInfo. That method sizes the maximized window
 * to the work area of the nearest monitor, widened by the resize border thickness. The nested
 * structs and the user32 imports mirror the native types and functions this calculation needs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZaldaVik;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace ZaldaVik
{
    /// <summary>
    /// Interaction logic for BoutonDeRéductionDeFenêtre.xaml
    /// </summary>
    public partial class BoutonDeRéductionDeFenêtre : UserControl
    {
        /// <summary>
        /// Captured once in the constructor. It stays null when there is no main window yet, and in
        /// that case no handler is attached.
        /// </summary>
        private Window? Fenêtre_parente;
        private WindowHandleProvider? PoignéeFenêtre;

        public BoutonDeRéductionDeFenêtre()
        {
            InitializeComponent();
            Fenêtre_parente = System.Windows.Application.Current.MainWindow;
            if ((Fenêtre_parente != null))
            {
                // Called directly with null arguments to set the initial style and tooltip before
                // any state change happens.
                Modification_visibilité(null, null);
                Fenêtre_parente.StateChanged += Modification_visibilité;

                // Only windows with no system chrome and with transparency get the message hook;
                // other windows do not go through WmGetMinMaxInfo.
                if (Fenêtre_parente.WindowStyle == WindowStyle.None && Fenêtre_parente.AllowsTransparency == true)
                {
                    PoignéeFenêtre = new(Fenêtre_parente);
                    // The native handle only exists after SourceInitialized, so the hook is
                    // attached in that event rather than here.
                    Fenêtre_parente.SourceInitialized += (sender, e) => HwndSource.FromHwnd(PoignéeFenêtre.GetHandle()).AddHook(new HwndSourceHook(WindowProc));
                }
            }
        }

        /// <summary>
        /// Permet de calibrer le bord sensible.
        /// </summary>
        /// <remarks></remarks>
        public static readonly DependencyProperty LargeurDeLaBordureDeRetaillageProperty = DependencyProperty.Register(StringResources.ResolveString(916790323), typeof(Thickness), typeof(BoutonDeRéductionDeFenêtre));

        /// <summary>
        /// Only Right is read, and that single value is used for every side of the maximized
        /// bounds.
        /// </summary>
        public Thickness LargeurDeLaBordureDeRetaillage
        {
            get
            {
                return (Thickness)GetValue(LargeurDeLaBordureDeRetaillageProperty);
            }
            set
            {
                SetValue(LargeurDeLaBordureDeRetaillageProperty, value);
            }
        }



        private void Modification_visibilité(object? sender, EventArgs? x)
        {
#pragma warning disable CS8602, CS8629
            // Picks one of two resource styles according to the window state; "as Style" yields
            // null if a resource is missing or is not a Style.
            maximizeButton.Style = Fenêtre_parente.WindowState == WindowState.Maximized ? this.Resources[StringResources.ResolveString(916790394)] as Style : this.Resources[StringResources.ResolveString(916790292)] as Style;
#pragma warning restore CS8602, CS8629
            maximizeButton.ToolTip = Fenêtre_parente.WindowState == WindowState.Maximized ? StringResources.ResolveString(916790458) : StringResources.ResolveString(916790367);
        }

        // Sur clic on change la Fenetre parente
        private void Bouton_de_minimisation_Click(object sender, RoutedEventArgs e)
        {
            // En cas de barre de tâche
            if (Fenêtre_parente.ShowInTaskbar)
            {
#pragma warning disable CS8602
                // With a taskbar entry the window is minimized; without one it is hidden instead.
                Fenêtre_parente.WindowState = WindowState.Minimized;
#pragma warning restore CS8602
            }
            else
            {
#pragma warning disable CS8602
                Fenêtre_parente.Visibility = Visibility.Hidden;
#pragma warning restore CS8602
            }
        }

        private void Bouton_de_Maximisation_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Maximized and Normal; a Minimized window goes to Maximized.
            if (Fenêtre_parente.WindowState == WindowState.Maximized)
            {
#pragma warning disable CS8602
                Fenêtre_parente.WindowState = WindowState.Normal;
#pragma warning restore CS8602
            }
            else
            {
#pragma warning disable CS8602
                Fenêtre_parente.WindowState = WindowState.Maximized;
#pragma warning restore CS8602
            }
        }

        /// <summary>
        /// Hook procedure for the parent window's messages. Only WM_GETMINMAXINFO is handled, and 0
        /// is returned for every message.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // http://msdn.microsoft.com/en-us/library/windows/desktop/ms632605%28v=vs.85%29.aspx
                case 0x0024:
                    {
                        /* WM_GETMINMAXINFO */
                        var CE_reseau = HwndSource.FromHwnd(hwnd);
                        var CE_parent = (Window)CE_reseau.RootVisual;
                        // Rewrites the MINMAXINFO that lParam points to before the window uses it.
                        WmGetMinMaxInfo(hwnd, lParam);
                        // Marks the message as handled so that WPF does not pass it on to further
                        // hooks or to the default window procedure.
                        handled = true;
                        break;
                    }
            }

            return (IntPtr)0;
        }

        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // Copies the unmanaged structure into a managed value; changes are made to this copy
            // and written back at the end.
            var mmi = (MINMAXINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;

            // The nearest monitor is the one the window overlaps most, so maximizing follows the
            // window onto secondary monitors. A zero handle leaves the structure unchanged.
            var monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor != (IntPtr)0)
            {
                var ILargeur_de_la_bordure = (int)LargeurDeLaBordureDeRetaillage.Right;
                var monitorInfo = new MONITORINFO();
                // Fills rcMonitor, the full monitor rectangle, and rcWork, the part not covered by
                // taskbars; cbSize is already set by the field initializer.
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // Example with a 1920x1080 monitor, a 40-pixel taskbar at the bottom and a border
                // of 5: the work area is 0,0 to 1920,1040, so the position becomes (-5,-5) and the
                // size 1930x1050. The border strip then falls just outside the work area on every
                // side.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left) - ILargeur_de_la_bordure;
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top) - ILargeur_de_la_bordure;
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left) + 2 * ILargeur_de_la_bordure;
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top) + 2 * ILargeur_de_la_bordure;
            }

            // Writes the adjusted values back into the buffer that the window reads once the hook
            // returns.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// POINT aka POINTAPI 
        /// </summary>
        /// <remarks></remarks>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>
        /// x coordinate of point.
        /// </summary>
            public int x;
            /// <summary>
        /// y coordinate of point.
        /// </summary>
            public int y;
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// RECT structure required by WINDOWPLACEMENT structure
        /// </summary>
        /// <remarks></remarks>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
            /// <summary>
            /// Default value with all fields zero; ToString compares against it to choose a
            /// separate text.
            /// </summary>
            public static readonly RECT Empty;

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }

            /// <summary>
            /// Abs keeps the width positive when left exceeds right, as on right-to-left systems;
            /// Height has no such guard.
            /// </summary>
            public int Width
            {
                get
                {
                    return Math.Abs(right - left);
                } // Abs needed for BIDI OS
            }

            public int Height
            {
                get
                {
                    return bottom - top;
                }
            }

            /// <summary>
            /// True when the extent on either axis is zero or negative.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    // BUGBUG : On Bidi OS (hebrew arabic) left > right
                    return left >= right || top >= bottom;
                }
            }

            public override string ToString()
            {
                if (this == Empty)
                {
                    return StringResources.ResolveString(916791209);
                }

                return string.Concat(StringResources.ResolveString(916791196), left, StringResources.ResolveString(916791281), top, StringResources.ResolveString(916791265), right, StringResources.ResolveString(916791255), bottom, StringResources.ResolveString(916791242));
            }

            public override bool Equals(object? obj)
            {
                if (!(obj is RECT))
                {
                    return false;
                }

                // Unboxes the value and reuses the field-by-field == operator.
                return (this == (RECT)obj);
            }

            public override int GetHashCode()
            {
                // Sums the fields' hashes, so equal rectangles always get equal hashes, as Equals
                // requires.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom;
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        /// <summary>
        /// MONITORINFO is a class, so it is marshalled as a pointer to its fields, which is the
        /// form the native function fills in.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);
        /// <summary>
        /// MONITORINFO structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// The native call reads cbSize to know the structure's size, so it must be set before
            /// the call.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        [DllImport("user32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        /// <summary>
        /// Field order must match the native MINMAXINFO layout, because Marshal copies it in and
        /// out by position; only ptMaxSize and ptMaxPosition are changed here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
    }
}
