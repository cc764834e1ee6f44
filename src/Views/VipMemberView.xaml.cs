/*
 * User control that, once loaded, runs its view model's load-data command when the DataContext is
 * a VipMemberViewModel.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using RalreVia.Services;
using RalreVia.ViewModels;

namespace RalreVia.Views
{
    public partial class VipMemberView : UserControl
    {
        public VipMemberView()
        {
            InitializeComponent();
            Loaded += VipMemberView_Loaded;
        }

        private void VipMemberView_Loaded(object sender, RoutedEventArgs e)
        {
            // If the command reports it can't run, the load is skipped. Loaded may fire again when
            // the control is re-added to the visual tree.
            if (DataContext is VipMemberViewModel vm && vm.LoadDataCommand.CanExecute(null))
            {
                vm.LoadDataCommand.Execute(null);
            }
        }
    }
}
