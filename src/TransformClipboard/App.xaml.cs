/*
 * Decides at startup whether the app does its work from the command line or opens the main window.
 * The constructor first hands the install and uninstall switches to DoAdminInstall. Otherwise,
 * when arguments follow the executable path, it lets MainWindowVM pick transformers from them,
 * writes the transformed text back to the clipboard and shows a completion notice. Each of these
 * paths sets NoShow, which Application_Startup reads later to shut down instead of opening
 * MainWindow.
 */
using System;
using System.Linq;
using System.Windows;

namespace TransformClipboard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Written only by the constructor and DoAdminInstall, which run before the Startup event,
        /// so Application_Startup sees the final value.
        /// </summary>
        private bool NoShow;

        public App()
        {
            string[] args = Environment.GetCommandLineArgs();
            var switches = new Toolkit.CommandLineDictionary(true);
            // An install or uninstall request ends the constructor here, so the transform path
            // below never runs in the same launch.
            if (DoAdminInstall(switches.ContainsKeyCaseInsensitive(InstallerVM.INSTALL_SWITCH), switches.ContainsKeyCaseInsensitive(InstallerVM.UNINSTALL_SWITCH)))
            {
                return;
            }

            // args[0] is the executable path, so a length above one means at least one user
            // argument; Skip(1) passes only those to AutoSelect.
            if (args != null && args.Length > 1)
            {
                var VM = new MainWindowVM(debugMode: false);
                if (VM.AutoSelect(args.Skip(1)))
                {
                    NoShow = true;
                    VM.ClipboardText = VM.Transform();
                    // The callback given here calls Quit; when DisplayTransformComplete returns
                    // false, Quit is called directly below instead.
                    var result = VM.DisplayTransformComplete(VM.LastTransformedNames, (o, e) =>
                    {
                        VM.Quit();
                    });

                    if (!result)
                    {
                        VM.Quit();
                    }
                }
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (NoShow)
            {
                // Work was already done in the constructor, so the window is skipped and shutdown
                // follows the balloon-tip pause.
                ExitApp();
                return;
            }

            MainWindow window = new MainWindow();
            window.Show();
        }

        /// <summary>
        /// Perform install or uninstall commands.
        /// </summary>
        private bool DoAdminInstall(bool install, bool uninstall)
        {
            // Returning false lets the constructor go on to the command-line transform check.
            if(!install && !uninstall)
            {
                return false;
            }

            var result = true;
            this.NoShow = true;
            // A hidden, zero-sized, topmost window is passed to InstallerVM as owner of its
            // message boxes; if showing it throws, the error is only logged and the install still
            // runs.
            var window = new Window();
            try
            {
                window.WindowState = WindowState.Minimized;
                window.WindowStyle = WindowStyle.ToolWindow;
                window.ResizeMode = ResizeMode.NoResize;
                window.Visibility = Visibility.Hidden;
                window.ShowInTaskbar = false;
                window.Topmost = true;
                window.Width = 0;
                window.Height = 0;
                window.Show();
            }
            catch(Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }

            var VM = new InstallerVM(window);
            // Install is checked first, so when both switches are given only the install runs.
            if (install)
            {
                result &= VM.PerformInstall();
            }
            else if(uninstall)
            {
                result &= VM.PerformUninstall(true);
            }
            else
            {
                Tools.WriteEventLogEntry("How did we get here!?  Unexpected install parameter.", isError: true);
            }
            try
            {
                window.Close();
            }
            catch(Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
            // Shutdown is requested here, yet the result is still returned so the constructor
            // stops after this call.
            ExitApp();
            return result;
        }

        private void ExitApp()
        {
            try
            {
                // Blocks the calling thread for MainWindowVM.BalloonTipShowMs before Shutdown, so
                // a notice shown just before stays up that long.
                System.Threading.Thread.Sleep(MainWindowVM.BalloonTipShowMs);
            }
            catch (Exception) { }
            App.Current.Shutdown();
        }
    }
}
