/*
 * Builds one row layout inside a caller-supplied Grid: a description label on the left, a
 * composite value label on the right, and thin lines separating them. All bindings use property
 * paths resolved against the binding context the grid's children inherit. The two value spans bind
 * the same "Instance" object through the shared RealtimeValueConverter and differ only in the
 * converter parameter.
 */
using Xamarin.Forms;

namespace SolvoRo.Views
{
    public partial class RealtimePage : ContentPage
    {
        /// <summary>
        /// Column and row definitions are appended, so the cell indices below assume the grid
        /// arrives with none.
        /// </summary>
        private void SetControlTemplates(Grid container)
        {
            // With all spacing and padding at zero, the 1-unit BoxViews below sit directly against
            // the content cells.
            container.Margin = 0;
            container.Padding = 0;
            container.ColumnSpacing = 0;
            container.RowSpacing = 0;
            // Column 0 gets 1.5 of the 2.5 star shares, so the description takes 60% of the
            // remaining width and column 2 takes 40%; column 1 sizes to its content.
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Row 0 holds the content; row 1 is auto-sized to hold only the horizontal line.
            container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Description
            container.Children.Add(new Label
            {
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0, 0, 0)
            }
                    .Apply(r => r.SetBinding(Label.TextProperty, new Binding("Description"))), 0, 0);

            // Values
            var mainValueSpan = new Span
            {
                FontSize = 18,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DetailTextColor"],
                FontFamily = (string)Application.Current.Resources["DigitsFont"]
            }
                    .Apply(r => r.SetBinding(Span.TextProperty, new Binding("Instance", converter: (IValueConverter)Xamarin.Forms.Application.Current.Resources["RealtimeValueConverter"], mode: BindingMode.OneWay, converterParameter: "false")));

            // This separator span uses MainFont, while the numeric spans around it use DigitsFont.
            var valuesDivider = new Span
            {
                FontSize = 18,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DetailTextColor"],
                FontFamily = (string)Application.Current.Resources["MainFont"]
            }
                    .Apply(r => r.SetBinding(Span.TextProperty, "ValuesDivider", mode: BindingMode.OneWay));

            // Same binding as the main value span; only the "true" converter parameter differs.
            var secondaryValueSpan = new Span
            {
                FontSize = 18,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DetailTextColor"],
                FontFamily = (string)Application.Current.Resources["DigitsFont"]
            }
                    .Apply(r => r.SetBinding(Span.TextProperty, new Binding("Instance", converter: (IValueConverter)Xamarin.Forms.Application.Current.Resources["RealtimeValueConverter"], mode: BindingMode.OneWay, converterParameter: "true")));

            //Unit Description
            var unitSpan = new Span
            {
                FontSize = 18,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DetailTextColor"],
                FontFamily = (string)Application.Current.Resources["DigitsFont"]
            }
                    .Apply(r => r.SetBinding(Span.TextProperty, new Binding("UnitMeasureDescriptionComplete", mode: BindingMode.OneWay)));

            // The four spans render as one right-aligned text run, so their texts concatenate in
            // this order.
            var valueLabel = new Label
            {
                FormattedText = new FormattedString
                {
                    Spans =
                                {
                                    mainValueSpan,
                                    valuesDivider,
                                    secondaryValueSpan,
                                    unitSpan
                                }
                },
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 0)
            };

            // value label (main one)
            container.Children.Add(valueLabel, 2, 0);

            // divider lines
            container.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = (Color)Application.Current.Resources["PageContentBkColor"], Margin = 0, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Fill }, 0, 3, 1, 2);
            // With left 1, right 2, top 0 and bottom 2, this line occupies column 1 across both
            // rows; because nothing else sits only in column 1, its 1-unit width sets that auto
            // column's width.
            container.Children.Add(new BoxView { WidthRequest = 1, BackgroundColor = (Color)Application.Current.Resources["PageContentBkColor"], Margin = 0, VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Center }, 1, 2, 0, 2);
        }
    }
}
