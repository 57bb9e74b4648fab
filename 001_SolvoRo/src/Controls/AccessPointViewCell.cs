using Xamarin.Forms;

namespace SolvoRo.Controls
{
    /// <summary>
    /// Access point row that carries the page's binding context, so its gestures can reach the page's commands.
    /// </summary>
    public class AccessPointViewCell : ViewCell
    {
        public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(nameof(ParentContext), typeof(object), typeof(AccessPointViewCell));

        public object ParentContext
        {
            get => GetValue(ParentContextProperty);
            set => SetValue(ParentContextProperty, value);
        }
    }
}
