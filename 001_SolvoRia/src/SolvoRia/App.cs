namespace SolvoRia {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// App
    /// </summary>
    public sealed class App : System.Windows.Application {
        bool _contentLoaded;
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            StartupUri = new System.Uri(StringResources.ResolveString(916789814), System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri(StringResources.ResolveString(916789800), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            SolvoRia.App app = new SolvoRia.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
