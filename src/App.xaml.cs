using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using RalreVia.Services;
using RalreVia.ViewModels;
using RalreVia.Views;

namespace RalreVia
{
    public partial class App : Application
    {
        /// <summary>
        /// "--update &lt;sourceDir&gt; &lt;targetDir&gt; &lt;restartExe&gt; &lt;waitPid&gt;" runs only the
        /// updater; any other start opens the launcher at its login screen.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Length >= 5 && e.Args[0] == "--update")
            {
                int.TryParse(e.Args[4], out var waitPid);
                MainWindow = new UpdaterWindow(e.Args[1], e.Args[2], e.Args[3], waitPid);
                MainWindow.Show();
                return;
            }

            var mainViewModel = new MainViewModel();
            MainWindow = new MainWindow { DataContext = mainViewModel };
            MainWindow.Show();

            // The first start asks once whether to run the companion tool KAC with the launcher.
            if (SettingsService.GetRunKACOnStartup() == null)
            {
                new WelcomeWindow { Owner = MainWindow }.ShowDialog();
            }
            var kacPath = Path.Combine(AppContext.BaseDirectory, "KAC.exe");
            if (SettingsService.GetRunKACOnStartup() == true && File.Exists(kacPath))
            {
                Process.Start(new ProcessStartInfo(kacPath) { UseShellExecute = true, WorkingDirectory = AppContext.BaseDirectory });
            }

            mainViewModel.NavigateToLogin();
        }
    }
}
