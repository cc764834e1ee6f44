/*
 * A window whose content is built from its XAML by InitializeComponent.
 */
using System.Windows;

namespace RalreVia
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
