/*
 * Builds in code the view tree shown for each item on the realtime page. The tree is a grid with
 * the item's Description on the left, a formatted value on the right, and one-pixel divider lines.
 * Colors, fonts and the value converter are looked up by key, first in the page's resources and
 * then in the application's. Each call to either loader creates a new helper and returns a new
 * grid.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolvoRo.ViewModels;
using SolvoRo.Data;

namespace SolvoRo.Views
{
	public partial class RealtimePage : ContentPage
	{
        /// <summary>
        /// Both loaders build an identical layout, so the primary and secondary templates look the
        /// same.
        /// </summary>
        object LoadItemTemplate() => new RealtimeItemTemplate(this).LoadDataTemplate();

        object LoadSecondaryItemTemplate() => new RealtimeItemTemplate(this).LoadDataTemplate();

        /// <summary>
        /// Keeps the owning page only so that resource keys can be resolved against the page before
        /// the application.
        /// </summary>
        private sealed class RealtimeItemTemplate
        {
            private readonly RealtimePage page;

            public RealtimeItemTemplate(RealtimePage page)
            {
                this.page = page;
            }

            internal object LoadDataTemplate()
            {
                // Spacing and padding are zero so that the divider lines touch the cell edges with
                // no gaps.
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The columns are 1.5* | Auto | 1*. For example, at 251 px wide, the Auto column
                // takes the 1 px divider and the remaining 250 px split 150 / 100 between
                // description and value.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The star row holds the content, and the Auto row shrinks to the height of the 1
                // px row divider.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var descriptionLabel = new Label
                {
                    FontSize = 18,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15, 0, 0, 0)
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                Grid.SetRow(descriptionLabel, 0);
                Grid.SetColumn(descriptionLabel, 0);
                grid.Children.Add(descriptionLabel);

                var valueLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(15, 0)
                };
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);

                // Resolved once per template and shared by both converted spans below.
                var valueConverter = (IValueConverter)FindResource("RealtimeValueConverter");
                var formattedValue = new FormattedString();
                // The spans render as converted item, divider text, converted item, unit text.
                // Both converted spans bind the item's Instance through the same converter and
                // differ only in the parameter string "false" or "true".
                formattedValue.Spans.Add(CreateSpan(new Binding("Instance", BindingMode.OneWay, valueConverter, "false"), "DigitsFont"));
                formattedValue.Spans.Add(CreateSpan(new Binding("ValuesDivider", BindingMode.OneWay), "MainFont"));
                formattedValue.Spans.Add(CreateSpan(new Binding("Instance", BindingMode.OneWay, valueConverter, "true"), "DigitsFont"));
                formattedValue.Spans.Add(CreateSpan(new Binding("UnitMeasureDescriptionComplete", BindingMode.OneWay), "DigitsFont"));
                valueLabel.FormattedText = formattedValue;
                grid.Children.Add(valueLabel);

                // Sits in the bottom Auto row and spans all three columns, so it draws a
                // full-width line under each item.
                var rowDivider = new BoxView
                {
                    HeightRequest = 1,
                    Margin = new Thickness(0),
                    BackgroundColor = (Color)FindResource("PageContentBkColor"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Fill
                };
                Grid.SetRow(rowDivider, 1);
                Grid.SetColumn(rowDivider, 0);
                Grid.SetColumnSpan(rowDivider, 3);
                grid.Children.Add(rowDivider);

                // Placed in the middle Auto column and spanning both rows, so the vertical line
                // meets the horizontal one without a gap.
                var columnDivider = new BoxView
                {
                    WidthRequest = 1,
                    Margin = new Thickness(0),
                    BackgroundColor = (Color)FindResource("PageContentBkColor"),
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(columnDivider, 0);
                Grid.SetColumn(columnDivider, 1);
                Grid.SetRowSpan(columnDivider, 2);
                grid.Children.Add(columnDivider);

                return grid;
            }

            private Span CreateSpan(Binding textBinding, string fontKey)
            {
                // Every span uses the same size and color, and only the font key varies. The color
                // key must resolve, because unboxing a null result to Color throws.
                var span = new Span
                {
                    FontSize = 18,
                    TextColor = (Color)FindResource("DetailTextColor"),
                    FontFamily = (OnPlatform<string>)FindResource(fontKey)
                };
                span.SetBinding(Span.TextProperty, textBinding);
                return span;
            }

            /// <summary>
            /// The page's resources take precedence over the application's. The method returns null
            /// when neither dictionary has the key or neither is available.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (page != null && page.Resources != null && page.Resources.TryGetValue(key, out value))
                    return value;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
