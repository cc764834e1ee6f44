using System.Windows;
using System.Windows.Media;

namespace RalreVia.Views
{
    public partial class RankIntroWindow : Window
    {
        /// <summary>
        /// Lists the ladder ranks over a dimmed snapshot of the main window.
        /// </summary>
        public RankIntroWindow()
        {
            InitializeComponent();
        }

        public void SetBackground(ImageSource image) => BackgroundImage.Source = image;

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
