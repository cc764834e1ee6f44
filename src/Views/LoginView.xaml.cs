/*
 * Code-behind for the login screen; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalreVia.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
