using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRo.Views;

public partial class DeviceInfoPage : ContentPage
{
    
}
