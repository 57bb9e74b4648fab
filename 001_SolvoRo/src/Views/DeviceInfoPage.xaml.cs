/*
 * Shows board details for a list of devices. The constructor creates a DeviceInfoViewModel and
 * makes it the page's binding context. Each time the page appears, it gives the bindable layout
 * dataLayout a template built in code. LoadDataTemplate turns each item into three labelled rows
 * and a divider. When the page disappears, the generated views are removed. Errors in either
 * lifecycle step are logged instead of thrown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

using SolvoRo.ViewModels;
using SolvoRo.Helpers;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Created once per page instance and used as the BindingContext, so bindings in the page's
        /// markup resolve against it.
        /// </summary>
        DeviceInfoViewModel deviceInfoViewModel;

        public DeviceInfoPage()
        {
            InitializeComponent();
            // On Android the page shows no back arrow and drops every toolbar item. Other
            // platforms keep both.
            if (Device.RuntimePlatform == "Android")
            {
                NavigationPage.SetHasBackButton(this, false);
                ToolbarItems.Clear();
            }

            deviceInfoViewModel = new DeviceInfoViewModel();
            this.BindingContext = deviceInfoViewModel;
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Assigning the template on every appearance makes the layout build its item views
                // again, which restores what OnDisappearing cleared.
                BindableLayout.SetItemTemplate(dataLayout, new DataTemplate(LoadDataTemplate));
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the page still appears even if
                // building the template fails.
                AppLogsHelper.Log("DeviceInfoPage.OnAppearing: \r\n" + ex.ToString());
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Drops the item views generated for the last appearance. They are rebuilt on the
                // next OnAppearing.
                dataLayout.Children.Clear();
            }
            catch (Exception ex)
            {
                AppLogsHelper.Log("DeviceInfoPage.OnDisappearing: \r\n" + ex.ToString());
            }
        }

        #region Data template

        /// <summary>
        /// Called once per item in the layout. The item becomes the binding context of the returned
        /// stack, so the bindings below read that item's properties rather than the page's view
        /// model.
        /// </summary>
        StackLayout LoadDataTemplate()
        {
            // Each value span binds its Text to one item property: SerialNumber, BoardName or
            // CompleteFirmwareVersion.
            var serialNumberSpan = new Span()
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MainFont"]
            };
            serialNumberSpan.SetBinding(Span.TextProperty, "SerialNumber");

            var boardNameSpan = new Span()
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MainFont"]
            };
            boardNameSpan.SetBinding(Span.TextProperty, "BoardName");

            var firmwareVersionSpan = new Span()
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MainFont"]
            };
            firmwareVersionSpan.SetBinding(Span.TextProperty, "CompleteFirmwareVersion");

            // Rows are 8 units apart. The last child is a 1-unit-high grey line that separates one
            // device from the next. Each RGB channel is about 0.816, which is 208 of 255.
            return new StackLayout()
            {
                Spacing = 8,

                Children =
                {
                    new Label()
                    {
                        // Each label joins a fixed caption span and a bound value span. Both use
                        // the MainFont resource, resolved for the current platform.
                        FontSize = 14,
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Board S/N: ",
                                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MainFont"]
                                },
                                serialNumberSpan
                            }
                        }
                    },

                    new Label()
                    {
                        FontSize = 14,
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Board: ",
                                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MainFont"]
                                },
                                boardNameSpan
                            }
                        }
                    },

                    new Label()
                    {
                        FontSize = 14,
                        FormattedText = new FormattedString()
                        {
                            Spans =
                            {
                                new Span()
                                {
                                    Text = "Board Fw: ",
                                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MainFont"]
                                },
                                firmwareVersionSpan
                            }
                        }
                    },

                    new BoxView()
                    {
                        BackgroundColor = Color.FromRgb(0.815686285495758, 0.815686285495758, 0.815686285495758),
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Center
                    } 
                }
            };
        }

        #endregion
    }
}
