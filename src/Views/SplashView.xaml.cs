/*
 * User control whose code-behind only initializes its XAML-defined components.
 */
using System.Windows.Controls;

namespace RalreVia.Views
{
    public partial class SplashView : UserControl
    {
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
