using System;
using System.Windows;

namespace App.Printing {

    /// <summary>
    /// The start of the program: creates the application, hands a file named on the command line
    /// to the window (which opens it from Properties), and shows the collage window.
    /// </summary>
    static class App {

        [STAThread]
        static void Main(string[] args) {
            // The application must exist before the window: its constructor reads
            // Application.Current.Properties.
            Application application = new Application();
            if (args.Length > 0) {
                application.Properties[PackedStrings.ReadPackedString(5375)] = args[0];
            }
            // The window is created inside Startup, where the dispatcher's synchronization context
            // is in place, so the workers it starts complete on the UI thread.
            application.Startup += delegate (object sender, StartupEventArgs e) {
                CollageWindow window = new CollageWindow();
                application.MainWindow = window;
                window.Show();
            };
            application.Run();
        }
    }
}
