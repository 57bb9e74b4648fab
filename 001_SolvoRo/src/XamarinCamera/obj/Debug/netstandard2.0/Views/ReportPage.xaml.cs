#pragma warning disable 1591

namespace SolvoRo.Views
{
	public partial class ReportPage : Xamarin.Forms.ContentPage
	{
	}
}
#pragma warning restore 1591
