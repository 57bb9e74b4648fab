using SolvoRo.Services;
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;

namespace SolvoRo.Views
{
    public partial class GraphsPage : ContentPage
    {
    }
}
