/*
 * Loads the parameter list for the selected board and records changes to the OF1 parameter in the
 * saved report entries. Changing SelectedBoard reruns LoadItemsCommand, which replaces Items with
 * the data store's result for the board address and subscribes to each item's PropertyChanged.
 * When an OF1 item changes on a device that has a programming timestamp, the matching report entry
 * is updated or a new one is created. The whole report list is then saved again.
 */
using SolvoRo.Models;
using SolvoRo.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using SolvoRo.Communication;
using System.Linq;
using System.Collections.Generic;
using static Acr.UserDialogs.UserDialogs;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels
{
    public class ParametersViewModel : BaseViewModel
    {
        private ObservableCollection<ParameterItem> items;
        private bool isBusy;

        public ObservableCollection<ParameterItem> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }
        public Command LoadItemsCommand { get; set; }
        public ParametersDataStore DataStore { get; } = new ParametersDataStore();
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        /// <summary>
        /// Defaults to the first entry of AvailableBoard.AvailableBoards.
        /// </summary>
        private AvailableBoard _selectedBoard = AvailableBoard.AvailableBoards[0];
        public AvailableBoard SelectedBoard
        {
            get => _selectedBoard;
            set
            {
                // Reloads only on an actual change, so selecting the same board again does
                // nothing.
                if (_selectedBoard != value)
                {
                    _selectedBoard = value;
                    OnPropertyChanged(nameof(SelectedBoard));

                    LoadItemsCommand.Execute(null);
                }
            }
        }
        /// <summary>
        /// Falls back to address 1 when no board is selected and the device is not a Pharma type.
        /// </summary>
        private int BoardAddressToUse => (Device.Instance.DeviceType != DeviceType.Pharma && SelectedBoard == null) ? 1 : SelectedBoard.Address;

        public ParametersViewModel()
        {
            Items = new ObservableCollection<ParameterItem>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            if (DesignMode.IsDesignModeEnabled)
            {
                LoadItemsCommand.Execute(null);
            }
        }

        private async Task ExecuteLoadItemsCommand()
        {
            // Guards against overlapping loads, for example a board change while a load is still
            // running; the second request is dropped, not queued.
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                // Clearing the current collection before it is replaced means views bound to it
                // show an empty list while the load runs.
                Items.Clear();

                // Load the items
                Items = await DataStore.GetItemsAsync(BoardAddressToUse);

                // Prepare to intercept changes
                foreach (var i in Items) i.PropertyChanged += Item_PropertyChanged;

            }
            catch (Exception)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Unable to read parameters", "Error");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs for any property change on an item, not only a value change, and each OF1 change
        /// reloads and rewrites the full report list.
        /// </summary>
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only programmed devices
            if (string.IsNullOrEmpty(Device.Instance.DeviceInfos.ProgrammingDateTime)) return;

            // Change of OF1 saved for reports
            if (sender is ParameterItem item && item.Name.Equals("OF1", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Look the data for this device
                    var modelToSave = Device.Instance.DeviceInfos.Model;
                    var serialNumberToSave = Device.Instance.DeviceInfos.SerialNumber;
                    var dateTimeToSave = Device.Instance.DeviceInfos.ProgrammingDateTime;
                    var dealerId = Device.Instance.DeviceInfos.DealerId;
                    List<ReportEntry> reportEntries = ReportEntry.LoadReportEntries();
                    // An entry matches on model, serial number and dealer, and on its date
                    // formatted as yyyyMMdd_HHmmss being equal to the device's programming
                    // timestamp string.
                    var entry = reportEntries.FirstOrDefault(x => x.Model.Equals(modelToSave, StringComparison.InvariantCultureIgnoreCase) && x.SerialNumber.Equals(serialNumberToSave, StringComparison.InvariantCultureIgnoreCase) && x.DealerId == dealerId && x.Date.ToString("yyyyMMdd_HHmmss") == dateTimeToSave);
                    // A new entry's date is parsed from fixed positions in that timestamp:
                    // characters 0-3 are the year, 4-5 the month, 6-7 the day, 9-10 the hour,
                    // 11-12 the minute and 13-14 the second, with the separator at index 8
                    // skipped. A shorter or non-numeric string throws and ends in the error alert.
                    if (entry == null)
                    {
                        // Convert the datetime
                        int yearToSave = int.Parse(dateTimeToSave.Substring(0, 4));
                        int monthToSave = int.Parse(dateTimeToSave.Substring(4, 2));
                        int dayToSave = int.Parse(dateTimeToSave.Substring(6, 2));
                        int hToSave = int.Parse(dateTimeToSave.Substring(9, 2));
                        int mToSave = int.Parse(dateTimeToSave.Substring(11, 2));
                        int sToSave = int.Parse(dateTimeToSave.Substring(13, 2));

                        // Add the entry
                        reportEntries.Add(new ReportEntry() { Date = new DateTime(yearToSave, monthToSave, dayToSave, hToSave, mToSave, sToSave), Model = modelToSave, SerialNumber = serialNumberToSave, DealerId = dealerId, ParameterOF1 = item.Value });
                    }
                    else entry.ParameterOF1 = item.Value;
                    // Writes the whole list back, including entries that did not change.
                    ReportEntry.SaveReportEntries(reportEntries);

                }
                catch (Exception) { Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Unable to update report", "Error"); }
            }
        }
    }
}
