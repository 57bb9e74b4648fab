/*
 * Page whose whole layout is built by InitializeComponent when it is constructed.
 */
using Xamarin.Forms;

namespace SolvoRo.Views
{
    public partial class MatrixMatrixPage : ContentPage
    {
        public MatrixMatrixPage()
        {
            InitializeComponent();
        }
    }
}
