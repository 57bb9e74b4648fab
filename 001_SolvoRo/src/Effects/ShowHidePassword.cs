/*
 * The attached On property adds a ShowHidePasswordEffect to a view when true and removes it when
 * false. The platform part is found by name through the routing effect.
 */
using System.Linq;
using Xamarin.Forms;

namespace SolvoRo.Effects
{
    /// <summary>
    /// Attached "On" property that adds the show/hide password effect to an Entry.
    /// </summary>
    public static class ShowHidePassword
    {
        public static readonly BindableProperty OnProperty = BindableProperty.CreateAttached("On", typeof(bool), typeof(ShowHidePassword), false, propertyChanged: OnChanged);

        public static bool GetOn(BindableObject view) => (bool)view.GetValue(OnProperty);
        public static void SetOn(BindableObject view, bool value) => view.SetValue(OnProperty, value);

        /// <summary>
        /// Any View qualifies, not only an Entry; other bindables are ignored. The lookup keeps at
        /// most one such effect on the view.
        /// </summary>
        static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
                return;
            var effect = view.Effects.FirstOrDefault(e => e is ShowHidePasswordEffect);
            if ((bool)newValue && effect == null)
                view.Effects.Add(new ShowHidePasswordEffect());
            else if (!(bool)newValue && effect != null)
                view.Effects.Remove(effect);
        }
    }

    /// <summary>
    /// Routes to the platform effect exported as "SolvoRo.ShowHidePasswordEffect".
    /// </summary>
    public class ShowHidePasswordEffect : RoutingEffect
    {
        /// <summary>
        /// The name must match the platform export.
        /// </summary>
        public ShowHidePasswordEffect() : base("SolvoRo.ShowHidePasswordEffect")
        {
        }
    }
}
