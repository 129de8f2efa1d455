/*
 * Window that shows the licence. Clicking OK sets IsAccepted and closes it; closing it any other
 * way leaves IsAccepted false.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolvoRia {
    /// <summary>
    /// Logique d'interaction pour PrésenteLaLicence.xaml
    /// </summary>
    public sealed partial class PrésenteLaLicence : Window {

        /// <summary>
        /// Read by the caller after the window closes.
        /// </summary>
        public bool IsAccepted = false;

        public PrésenteLaLicence() {
            InitializeComponent();
        }

        private void OK_click(object sender, RoutedEventArgs e) {
            IsAccepted = true;
            this.Close();
        }

    }
}
