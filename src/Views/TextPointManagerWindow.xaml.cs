/*
 * Window whose code-behind does nothing beyond initializing its XAML-defined components.
 */
using RalreVia.ViewModels;
using System.Windows;

namespace RalreVia.Views
{
    public partial class TextPointManagerWindow : Window
    {
        public TextPointManagerWindow()
        {
            InitializeComponent();
        }
    }
}
