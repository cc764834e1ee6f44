/*
 * Window with two buttons that store whether RunKACOnStartup is true or false and then close the
 * window.
 */
using System.Windows;
using RalreVia.Services;

namespace RalreVia.Views
{
    public partial class WelcomeWindow : Window
    {
        public WelcomeWindow()
        {
            InitializeComponent();
            EnableButton.Click += EnableButton_Click;
            SkipButton.Click += SkipButton_Click;
        }

        private void EnableButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window from its title bar calls neither handler, so the setting is not
            // written.
            SettingsService.SetRunKACOnStartup(true);
            Close();
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsService.SetRunKACOnStartup(false);
            Close();
        }
    }
}
