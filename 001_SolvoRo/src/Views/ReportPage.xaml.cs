using SolvoRo.Models;
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : ContentPage
    {
		ReportViewModel viewModel;

        public ReportPage()
        {
            InitializeComponent();

            // Kept in a field so OnAppearing can use it without casting BindingContext.
            BindingContext = viewModel = new ReportViewModel();

            // Other platforms keep the back button and toolbar items.
            if (Device.RuntimePlatform == "Android")
            {
                //remove the back button
                NavigationPage.SetHasBackButton(this, false);
                //do not display the tool bar
                ToolbarItems.Clear();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
			// Runs on every appearance, so the list reloads whenever the page is shown again.
			viewModel.LoadItemsCommand.Execute(null);
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return; // has been set to null, do not 'process' tapped event

            ((ListView)sender).SelectedItem = null; // de-select the row
        }
    }
}
