using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRo.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeviceInfoPage : ContentPage
{
    
}
