/*
 * Page that builds its own view model as the binding source and starts that view model's sync
 * command every time the page appears.
 */
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AfterLoginPage : ContentPage
    {
        AfterLoginViewModel viewModel;
        public AfterLoginPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new AfterLoginViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on each appearance, including returns to the page, and relies on the
            // constructor having already set viewModel.
            viewModel.StartSyncCommand.Execute(null);
        }
    }
}
