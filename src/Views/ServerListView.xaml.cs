/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content, with no
 * other logic.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using RalreVia.Models;
using RalreVia.Services;
using RalreVia.ViewModels;

namespace RalreVia.Views
{
    public partial class ServerListView : UserControl
    {
        public ServerListView()
        {
            InitializeComponent();
        }
    }
}
