/*
 * Sets Settings.isCNXRealTime and the view model's AutoUpdate while the page is visible, and
 * clears both when it is hidden. On appearing it loads items only when the list is empty, then
 * calls processValues on the factory's realtime view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolvoRo.ViewModels;
using SolvoRo.Data;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RealtimePage : ContentPage
    {
        public RealtimePage()
        {
            InitializeComponent();

            // On Android the back button is hidden and every toolbar item is removed.
            if(Device.RuntimePlatform == "Android")
            {
                NavigationPage.SetHasBackButton(this, false);
                this.ToolbarItems.Clear();
            }

        }

        protected override void OnAppearing()
        {
            Settings.isCNXRealTime = true;
            base.OnAppearing();

            var viewModel = BindingContext as RealtimeViewModel;
            if (viewModel != null)
            {
                // An empty list triggers a load, so returning to the page keeps existing items.
                if (viewModel.Items.Count == 0)
                {
                    viewModel.LoadItemsCommand.Execute(null);
                }
                viewModel.AutoUpdate = true;
            }
            // Runs even when BindingContext is not a RealtimeViewModel.
            ViewModelFactory.getVMRealtime().processValues();
        }

        protected override void OnDisappearing()
        {
            Settings.isCNXRealTime = false;
            base.OnDisappearing();

            var viewModel = BindingContext as RealtimeViewModel;
            if (viewModel != null)
            {
                viewModel.AutoUpdate = false;
            }
        }

        void ListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var lv = sender as ListView;
            if (lv != null)
            {
                // Clearing the selection right away keeps tapped rows from staying highlighted.
                lv.SelectedItem = null;
            }
        }
    }
}
