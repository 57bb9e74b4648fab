/*
 * Keeps a live list of realtime values for the main controller board, and a second list when the
 * device reports a secondary board. Two commands share one method. The load command replaces the
 * collections with ones fetched from the data stores. The update command calls UpdateItemsAsync on
 * the same stores and keeps the collections. Turning AutoUpdate on starts a five-second timer that
 * fires the update command until the flag is cleared. IsBusy and the private isUpdating flag
 * together stop a reload and an update from running at the same time.
 */
using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels
{
    public class RealtimeViewModel : BaseViewModel
    {
        /// <summary>
        /// Secondary data store
        /// </summary>
        public RealtimeDataStore SecondaryDataStore { get; private set; } = null;

        // #################################################### PROPERTIES

        /// <summary>
        /// Realtime items
        /// </summary>
        private ObservableCollection<RealtimeItem> items;
        public ObservableCollection<RealtimeItem> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        /// <summary>
        /// Secondary realtime items
        /// </summary>
        private ObservableCollection<RealtimeItem> secondaryItems;
        public ObservableCollection<RealtimeItem> SecondaryItems
        {
            get => secondaryItems;
            set => SetProperty(ref secondaryItems, value);
        }

        /// <summary>
        /// Data update command
        /// </summary>
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Realtime data retrieve command
        /// </summary>
        public Command UpdateItemsCommand { get; set; }

        /// <summary>
        /// Autoupdate flag
        /// </summary>
        private bool autoUpdate = false;
        public bool AutoUpdate
        {
            get => autoUpdate;
            set
            {
                // A timer is started only when the flag moves from false to true, so setting true
                // while already true does not add a second timer.
                if (autoUpdate == false)
                {
                    if (value == true)
                    {
                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                        {
                            // The flag is read again on every tick because it may have been
                            // cleared since the timer was started.
                            if (AutoUpdate == true)
                            {
                                UpdateItemsCommand.Execute(null);
                            }

                            // StartTimer keeps repeating while the callback returns true, so
                            // clearing AutoUpdate stops the timer at its next tick.
                            return AutoUpdate;
                        });
                    }
                }

                // The backing field is set after StartTimer is called, but the first tick comes
                // five seconds later, so by then the callback sees the new value.
                SetProperty(ref autoUpdate, value);
            }
        }

        /// <summary>
        /// Busy flag
        /// </summary>
        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        /// <summary>
        /// Values update flag
        /// </summary>
        private bool isUpdating;

        /// <summary>
        /// Data store
        /// </summary>
        public RealtimeDataStore DataStore { get; } = new RealtimeDataStore(1);


        // #################################################### CONSTRUCTOR

        public RealtimeViewModel()
        {
            Items = new ObservableCollection<RealtimeItem>();

            // Both commands route to the same method: true asks for a full reload, false for a
            // value refresh of the existing items.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(true));

            UpdateItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(false));

            // Create secondary store if needed
            if (Device.Instance.HasSecondaryControllerBoard == true)
            {
                SecondaryItems = new ObservableCollection<RealtimeItem>();

                // Built with 3, not the 1 used by DataStore, and only when a secondary board is
                // reported; otherwise SecondaryItems also stays null.
                SecondaryDataStore = new RealtimeDataStore(3);
            }

            if (DesignMode.IsDesignModeEnabled == true)
            {
                // Fills the lists at once in the designer so previews have data without any user
                // action.
                LoadItemsCommand.Execute(null);
            }
        }


        // #################################################### METHODS

        /// <summary>
        /// Update realtime rendering
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteLoadItemsCommand(bool reload)
        {
            // Reentrancy protection
            if ((IsBusy == true) || (isUpdating == true))
            {
                // A timer tick that arrives during a reload or an earlier update is dropped, not
                // queued.
                return;
            }

            // Set busy flags
            if (reload == true)
            {
                IsBusy = true;
            }
            else
            {
                isUpdating = true;
            }

            try
            {
                // Full reload
                if (reload == true)
                {
                    // Get main items
                    Items.Clear();
                    // The old collection is emptied first, then the property gets a new collection
                    // from the store; SetProperty raises the change so bindings pick up the new
                    // instance.
                    Items = await DataStore.GetItemsAsync();

                    // Get secondary items
                    if (SecondaryDataStore != null)
                    {
                        SecondaryItems.Clear();
                        // Runs only after the main items have loaded, so a failure on the main
                        // store skips the secondary reload.
                        SecondaryItems = await SecondaryDataStore.GetItemsAsync();
                    }
                }

                // Values update
                else
                {
                    // Update main items
                    await DataStore.UpdateItemsAsync();

                    // Update secondary items
                    if (SecondaryDataStore != null)
                    {
                        await SecondaryDataStore.UpdateItemsAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reentrancy protection
                IsBusy = false;
                // Both flags are cleared whichever one was set; the entry check lets only one pass
                // run at a time.
                isUpdating = false;
            }
        }

    }
}
