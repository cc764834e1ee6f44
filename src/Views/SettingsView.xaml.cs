/*
 * Code-behind for a settings user control; its constructor only builds the XAML-defined elements
 * and adds no other logic.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using RalreVia.Services;
using RalreVia.ViewModels;
using Microsoft.Win32;

namespace RalreVia.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
