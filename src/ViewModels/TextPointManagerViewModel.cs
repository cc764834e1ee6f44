/*
 * Manages one account's text points on the chosen server. Load fetches the points balance and the
 * server list at construction. Choosing a server clears the editor and loads that server's points.
 * Choosing a point makes that same object the editor's target. Save creates or updates the edited
 * point, and Delete needs an existing Id. After either, ShowResultAndReload shows the reply,
 * resets the editor on success, and reloads the list and the balance.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Models;
using RalreVia.Services;

namespace RalreVia.ViewModels
{
    /// <summary>
    /// Lists the account's text points per server and edits one at a time: a new point has no Id
    /// and is created on save, a selected one is updated.
    /// </summary>
    public partial class TextPointManagerViewModel : ObservableObject
    {
        private readonly ApiService _apiService;
        private readonly string _steamId;

        [ObservableProperty] private int _wzdPoints;
        [ObservableProperty] private ObservableCollection<TextPointServer> _servers = new();
        [ObservableProperty] private TextPointServer? _selectedServer;
        [ObservableProperty] private ObservableCollection<TextPoint> _points = new();
        [ObservableProperty] private TextPoint? _selectedPoint;
        [ObservableProperty] private TextPoint _editingPoint = new();
        [ObservableProperty] private string? _statusMessage;
        [ObservableProperty] private bool _isBusy;

        public TextPointManagerViewModel(ApiService apiService, string steamId)
        {
            _apiService = apiService;
            _steamId = steamId;
            // A constructor cannot await, so loading runs as a command and the lists fill in when
            // the replies arrive.
            LoadCommand.Execute(null);
        }

        [RelayCommand]
        private async Task Load()
        {
            IsBusy = true;
            WzdPoints = await _apiService.GetWzdPointsAsync(_steamId);
            Servers = new ObservableCollection<TextPointServer>(await _apiService.GetTextPointServersAsync(_steamId));
            IsBusy = false;
        }

        partial void OnSelectedServerChanged(TextPointServer? value)
        {
            // Switching servers drops any half-edited point, because it belongs to the old server.
            EditingPoint = new TextPoint();
            LoadPointsCommand.Execute(null);
        }

        partial void OnSelectedPointChanged(TextPoint? value)
        {
            // EditingPoint is the same instance as the list item, so edits show in the list before
            // saving. A null selection leaves the editor as it is, which lets NewPoint's fresh
            // point stay.
            if (value != null) EditingPoint = value;
        }

        [RelayCommand]
        private async Task LoadPoints()
        {
            // The balance is fetched again with every reload of the list.
            WzdPoints = await _apiService.GetWzdPointsAsync(_steamId);
            Points = SelectedServer == null
                ? new ObservableCollection<TextPoint>()
                : new ObservableCollection<TextPoint>(await _apiService.GetTextPointsAsync(_steamId, SelectedServer.Id));
        }

        [RelayCommand]
        private void NewPoint()
        {
            SelectedPoint = null;
            EditingPoint = new TextPoint();
        }

        [RelayCommand]
        private async Task Save()
        {
            if (SelectedServer == null)
            {
                StatusMessage = "请先选择服务器";
                return;
            }

            var point = EditingPoint;
            // A point without an Id is created, and its colour is passed as hex: R 255, G 128, B 0
            // gives "#FF8000". An update passes no colour string.
            var result = string.IsNullOrEmpty(point.Id)
                ? await _apiService.CreateTextPointAsync(_steamId, SelectedServer.Id, point, $"#{point.ColorR:X2}{point.ColorG:X2}{point.ColorB:X2}")
                : await _apiService.UpdateTextPointAsync(_steamId, SelectedServer.Id, point);
            await ShowResultAndReload(result);
        }

        [RelayCommand]
        private async Task Delete()
        {
            // A new point that was never saved has no Id, so there is nothing to delete and the
            // call returns quietly.
            if (SelectedServer == null || string.IsNullOrEmpty(EditingPoint.Id)) return;
            await ShowResultAndReload(await _apiService.DeleteTextPointAsync(_steamId, SelectedServer.Id, EditingPoint.Id));
        }

        /// <summary>
        /// After a successful change the editor starts a new point again.
        /// </summary>
        private async Task ShowResultAndReload((bool Success, string Message) result)
        {
            StatusMessage = result.Message;
            // Success clears the selection and starts a fresh point, and the list is reloaded in
            // either case, so a failed save keeps the user's edits in the editor.
            if (result.Success) NewPoint();
            await LoadPoints();
        }
    }
}
