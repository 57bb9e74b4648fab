/*
 * Binds the page to a new MatrixFirmwaresViewModel and clears the list's selection after each tap.
 */
using Xamarin.Forms;
using SolvoRo.ViewModels;

namespace SolvoRo.Views
{
    public partial class MatrixFirmwarePage : ContentPage
    {
        MatrixFirmwaresViewModel viewModel;

        public MatrixFirmwarePage()
        {
            InitializeComponent();

            BindingContext = viewModel = new MatrixFirmwaresViewModel();
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return;

            // The cast assumes this handler is wired only to a ListView; any other sender throws
            // InvalidCastException.
            ListView lv = (ListView)sender;
            lv.SelectedItem = null;
        }
    }
}
