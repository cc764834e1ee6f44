/*
 * Window that shows update progress; callers pass a fraction from 0 to 1, and the display is
 * updated on the UI thread.
 */
using System.Windows;

namespace RalreVia.Views
{
    public partial class UpdateProgressWindow : Window
    {
        public UpdateProgressWindow()
        {
            InitializeComponent();
        }

        public void UpdateProgress(double fraction)
        {
            Dispatcher.Invoke(() =>
            {
                // Scales the fraction to 0–100, so 0.42 sets the bar to 42 and the label to a
                // whole-number percent.
                ProgressBar.Value = fraction * 100;
                StatusText.Text = $"{fraction:P0}";
            });
        }
    }
}
