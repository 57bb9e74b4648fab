/*
 * Builds the program page entirely in code: a title bar bound to the shared device instance for
 * connection state, MAC address and device time, a header, and a scrolling body. The body has
 * three cards: refrigeration unit details, dealer and roles (shown only when the view model
 * reports dealers), and programming, which shows either progress or the Clear and Program buttons.
 * The constructor builds the layout first, then wires entry events, applies platform tweaks, and
 * finally sets a ProgramViewModel as binding context and clears its data. Resources are resolved
 * through the page dictionary before the application one.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolvoRo.Communication;
using SolvoRo.Controls;
using SolvoRo.Converters;
using SolvoRo.Helpers;
using SolvoRo.Models;
using SolvoRo.ViewModels;
using SolvoRo.Views;

namespace SolvoRo.Views
{
	/// <summary>
    /// Represents the program page.
    /// </summary>
	public partial class ProgramPage : ContentPage
	{
		#region Fields

		/// <summary>
        /// Whether device authentication is to be enforced.
        /// </summary>
		public static bool EnforceDeviceAuthentication = false;

		/// <summary>
		/// Assigned to this page inside InitializeComponent, so it is only usable after that call.
		/// </summary>
		private ProgramPage mainView;
		/// <summary>
		/// Both entries are created in InitializeComponent and stay null until it has run.
		/// </summary>
		private Entry modelEntry;
		private Entry snEntry;
		
		#endregion Fields

		#region Constructors

		/// <summary>
		/// Constructs the program page
		/// </summary>
		public ProgramPage()
		{
			// Must come first, because it creates modelEntry and snEntry; subscribing to their
			// events before this would dereference null.
			InitializeComponent();

			this.modelEntry.Unfocused += ModelEntry_Unfocused;
			this.modelEntry.Completed += ModelEntry_Completed;
			this.modelEntry.TextChanged += ModelEntry_TextChanged;
			this.snEntry.TextChanged += SnEntry_TextChanged;
			this.snEntry.Completed += SnEntry_Completed;
			
			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
			{
				this.modelEntry.DisablePredictiveText();
			}
			else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
			{
				// Hide the back button on Android and clear the toolbar items, this will prevent users from navigating back
				NavigationPage.SetHasBackButton(this, false);
				// The Android branch also restyles the shared navigation bar, which assumes the
				// application's main page is a NavigationPage.
				ToolbarItems.Clear();
                this.mainView.Layout(new Rectangle(0.0, 0.0, 360.0, 0.0));
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.LightGray;
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
                ((NavigationPage)Application.Current.MainPage).Icon = "navbarimage72.png";
			}

			// Bindings given as plain paths resolve against this view model only once
			// BindingContext is set, while the title bar bindings keep their explicit device
			// source.
			BindingContext = viewModel = new ProgramViewModel(this);
			viewModel.ClearData(true);
		}

        /// <summary>
        /// Handles the model entry losing focus.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void ModelEntry_Unfocused(object sender, FocusEventArgs e)
        {
           
        }

        /// <summary>
        /// Handles Done being tapped on the keyboard of the model entry.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void ModelEntry_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles changes of the model entry text.
        /// </summary>
        /// <param name="sender">Model entry.</param>
        /// <param name="e">Text changed event arguments.</param>
        private void ModelEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Handles changes of the SN entry text.
        /// </summary>
        /// <param name="sender">SN entry.</param>
        /// <param name="e">Text changed event arguments.</param>
        private void SnEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
		
		/// <summary>
		/// Handles "Enter" or "Go" being pressed on the keyboard for SnEntry
		/// </summary>
		/// <param name="sender">Sn Entry</param>
		/// <param name="e">Event args</param>
		private void SnEntry_Completed(object sender, EventArgs e)
		{
		}

		#endregion Constructors

		#region Layout

		/// <summary>
		/// Builds the page layout.
		/// </summary>
		private void InitializeComponent()
		{
			var device = SolvoRo.Communication.Device.Instance;

			mainView = this;
			Visual = VisualMarker.Material;
			Resources.Add("ProgramButtonBackgroundColorConverter", new ProgramButtonBackgroundColorConverter());
			Resources.Add("ProgramButtonForegroundColorConverter", new ProgramButtonForegroundColorConverter());
			Resources.Add("ProgramButtonBorderColorConverter", new ProgramButtonBorderColorConverter());
			Resources.Add("NullableIntConverter", new NullableIntConverter());

			var rootGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Title bar with connection state
			var titleFrame = new Frame
			{
				HasShadow = false,
				Padding = new Thickness(0),
				CornerRadius = 0,
				BackgroundColor = GetStaticResource<Color>("PageTitleBkColor")
			};
			Grid.SetRow(titleFrame, 0);
			Grid.SetColumn(titleFrame, 0);

			var titleStack = new StackLayout { Spacing = 0 };
			titleStack.Children.Add(new BoxView
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 1,
				BackgroundColor = GetStaticResource<Color>("PageTitleDividerColor")
			});

			var unconnectedLabel = new Label
			{
				Margin = new Thickness(8),
				Text = "UNCONNECTED",
				FontSize = 14,
				TextColor = GetStaticResource<Color>("PageTitleFgColor"),
				HorizontalOptions = LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.Center
			};
			unconnectedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotConnected", source: device));
			titleStack.Children.Add(unconnectedLabel);

			var connectedGrid = new Grid { ColumnSpacing = 16, RowSpacing = 0, Padding = new Thickness(8) };
			connectedGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConnected", source: device));
			connectedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			connectedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			connectedGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var macSpan = new Span();
			macSpan.SetBinding(Span.TextProperty, new Binding("DeviceInfos.MacAddress", source: device));
			var macText = new FormattedString();
			macText.Spans.Add(new Span { Text = "MAC: " });
			macText.Spans.Add(macSpan);
			var macLabel = new Label
			{
				FontSize = 14,
				TextColor = GetStaticResource<Color>("PageTitleFgColor"),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				FormattedText = macText
			};
			Grid.SetRow(macLabel, 1);
			Grid.SetColumn(macLabel, 0);
			connectedGrid.Children.Add(macLabel);

			var dateTimeLabel = new Label
			{
				FontSize = 14,
				TextColor = GetStaticResource<Color>("PageTitleFgColor"),
				VerticalOptions = LayoutOptions.Center
			};
			dateTimeLabel.SetBinding(Label.TextProperty, new Binding("DeviceDateTimeString", source: device));
			Grid.SetRow(dateTimeLabel, 1);
			Grid.SetColumn(dateTimeLabel, 1);
			connectedGrid.Children.Add(dateTimeLabel);

			titleStack.Children.Add(connectedGrid);
			titleFrame.Content = titleStack;
			rootGrid.Children.Add(titleFrame);

			// Page header
			var headerFrame = new Frame
			{
				Padding = new Thickness(15),
				HasShadow = false,
				CornerRadius = 0
			};
			Grid.SetRow(headerFrame, 1);
			Grid.SetColumn(headerFrame, 0);

			var headerStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center
			};
			headerStack.Children.Add(new Image { Source = "program_dett", HeightRequest = 30 });
			headerStack.Children.Add(new Label
			{
				Text = "PROGRAM",
				Margin = new Thickness(10, 0, 0, 0),
				FontSize = 25,
				TextColor = GetStaticResource<Color>("DetailTitleFgColor"),
				VerticalOptions = LayoutOptions.Center
			});
			headerFrame.Content = headerStack;
			rootGrid.Children.Add(headerFrame);

			// Content
			var contentScroll = new ScrollView { BackgroundColor = GetStaticResource<Color>("PageContentBkColor") };
			Grid.SetRow(contentScroll, 2);
			Grid.SetColumn(contentScroll, 0);

			var contentStack = new StackLayout { Padding = new Thickness(16), Spacing = 16 };

			// Refrigeration unit card
			var unitFrame = new MaterialFrame { CornerRadius = 2, Padding = new Thickness(0, 0, 0, 16) };
			var unitGrid = new Grid { ColumnSpacing = 16, RowSpacing = 8 };
			for (int row = 0; row < 7; row++)
			{
				unitGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
			unitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			unitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var unitDivider = new Frame
			{
				HasShadow = false,
				BackgroundColor = GetStaticResource<Color>("PageDividerBkColor"),
				CornerRadius = 0,
				Padding = new Thickness(5),
				Margin = new Thickness(0, 0, 0, 8),
				Content = new Label
				{
					Text = "REFRIGERATION UNIT",
					TextColor = GetStaticResource<Color>("PageDividerFgColor"),
					FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalOptions = LayoutOptions.Center
				}
			};
			Grid.SetRow(unitDivider, 0);
			Grid.SetColumn(unitDivider, 0);
			Grid.SetColumnSpan(unitDivider, 2);
			unitGrid.Children.Add(unitDivider);

			var ssidEntry = new Entry
			{
				Placeholder = "SSID",
				IsEnabled = false,
				Margin = new Thickness(16, 0, 0, 0)
			};
			ssidEntry.SetBinding(Entry.TextProperty, "CurrentSSID");
			Grid.SetRow(ssidEntry, 1);
			Grid.SetColumn(ssidEntry, 0);
			unitGrid.Children.Add(ssidEntry);

			var changeSsidButton = new Button
			{
				VerticalOptions = LayoutOptions.Center,
				CornerRadius = 10,
				Text = "CHANGE SSID",
				Margin = new Thickness(0, 0, 16, 0),
				BackgroundColor = GetStaticResource<Color>("ButtonBgColor"),
				TextColor = GetStaticResource<Color>("ButtonFgColor"),
				BorderColor = GetStaticResource<Color>("ButtonBdColor"),
				BorderWidth = 1
			};
			changeSsidButton.SetBinding(Button.CommandProperty, "ChangeWifiCommand");
			Grid.SetRow(changeSsidButton, 1);
			Grid.SetColumn(changeSsidButton, 1);
			unitGrid.Children.Add(changeSsidButton);

			var modelPicker = new Picker { Margin = new Thickness(16, 0) };
			modelPicker.SetBinding(Picker.TextColorProperty, "ModelEntryColor");
			modelPicker.SetBinding(Picker.ItemsSourceProperty, "Models");
			modelPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedModelIndex");
			Grid.SetRow(modelPicker, 2);
			Grid.SetColumn(modelPicker, 0);
			Grid.SetColumnSpan(modelPicker, 2);
			unitGrid.Children.Add(modelPicker);

			var modelGrid = new Grid { ColumnSpacing = 8, Margin = new Thickness(16, 0) };
			Grid.SetRow(modelGrid, 3);
			Grid.SetColumn(modelGrid, 0);
			Grid.SetColumnSpan(modelGrid, 2);
			modelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			modelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			modelEntry = new Entry { Placeholder = "Model" };
			modelEntry.SetBinding(Entry.TextColorProperty, "ModelEntryColor");
			modelEntry.SetBinding(Entry.TextProperty, "Model", BindingMode.TwoWay);
			Grid.SetColumn(modelEntry, 0);
			modelGrid.Children.Add(modelEntry);

			var scanModelButton = CreateScanButton("ScanQRCodeModel");
			Grid.SetColumn(scanModelButton, 1);
			modelGrid.Children.Add(scanModelButton);
			unitGrid.Children.Add(modelGrid);

			var serialNumberGrid = new Grid { ColumnSpacing = 8, Margin = new Thickness(16, 0) };
			Grid.SetRow(serialNumberGrid, 4);
			Grid.SetColumn(serialNumberGrid, 0);
			Grid.SetColumnSpan(serialNumberGrid, 2);
			serialNumberGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			serialNumberGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			snEntry = new Entry { Placeholder = "S/N", MaxLength = 30 };
			snEntry.SetBinding(VisualElement.IsEnabledProperty, "SerialNumberCanBeEdited");
			snEntry.SetBinding(Entry.TextColorProperty, "SerialNumberEntryColor");
			snEntry.SetBinding(Entry.TextProperty, "SerialNumber", BindingMode.TwoWay);
			Grid.SetColumn(snEntry, 0);
			serialNumberGrid.Children.Add(snEntry);

			var scanSerialNumberButton = CreateScanButton("ScanQRCodeSerialNumber");
			Grid.SetColumn(scanSerialNumberButton, 1);
			serialNumberGrid.Children.Add(scanSerialNumberButton);
			unitGrid.Children.Add(serialNumberGrid);

			var descriptionEntry = new Entry
			{
				Placeholder = "Description",
				MaxLength = 32,
				IsEnabled = false,
				Margin = new Thickness(16, 0)
			};
			descriptionEntry.SetBinding(Entry.TextProperty, "Description", BindingMode.OneWay);
			Grid.SetRow(descriptionEntry, 5);
			Grid.SetColumn(descriptionEntry, 0);
			Grid.SetColumnSpan(descriptionEntry, 2);
			unitGrid.Children.Add(descriptionEntry);

			var displayEntry = new Entry
			{
				Placeholder = "Display",
				IsEnabled = false,
				Margin = new Thickness(16, 0, 0, 0)
			};
			displayEntry.SetBinding(Entry.TextProperty, "DisplayFilename", BindingMode.OneWay);
			Grid.SetRow(displayEntry, 6);
			Grid.SetColumn(displayEntry, 0);
			unitGrid.Children.Add(displayEntry);

			var controllerEntry = new Entry
			{
				Placeholder = "Controller",
				IsEnabled = false,
				Margin = new Thickness(0, 0, 16, 0)
			};
			controllerEntry.SetBinding(Entry.TextProperty, "ControllerFilename", BindingMode.OneWay);
			Grid.SetRow(controllerEntry, 6);
			Grid.SetColumn(controllerEntry, 1);
			unitGrid.Children.Add(controllerEntry);

			var multipleFilesLabel = new Label
			{
				Text = "2",
				TextColor = Color.Red,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 2, 22, 0)
			};
			multipleFilesLabel.SetBinding(VisualElement.IsVisibleProperty, "HasMultipleControllerConfigurationFiles");
			Grid.SetRow(multipleFilesLabel, 6);
			Grid.SetColumn(multipleFilesLabel, 1);
			unitGrid.Children.Add(multipleFilesLabel);

			unitFrame.Content = unitGrid;
			contentStack.Children.Add(unitFrame);

			// Dealer and roles card
			var dealerFrame = new MaterialFrame { CornerRadius = 2, Padding = new Thickness(0) };
			dealerFrame.SetBinding(VisualElement.IsVisibleProperty, "HasDealers");
			var dealerGrid = new Grid { ColumnSpacing = 16, RowSpacing = 8 };
			for (int row = 0; row < 4; row++)
			{
				dealerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
			dealerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			dealerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var dealerDivider = new Frame
			{
				HasShadow = false,
				BackgroundColor = GetStaticResource<Color>("PageDividerBkColor"),
				CornerRadius = 0,
				Padding = new Thickness(5),
				Margin = new Thickness(0, 0, 0, 8),
				Content = new Label
				{
					Text = "DEALER & ROLES",
					TextColor = GetStaticResource<Color>("PageDividerFgColor"),
					FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalOptions = LayoutOptions.Center
				}
			};
			Grid.SetRow(dealerDivider, 0);
			Grid.SetColumn(dealerDivider, 0);
			Grid.SetColumnSpan(dealerDivider, 2);
			dealerGrid.Children.Add(dealerDivider);

			var dealerPicker = new Picker { Margin = new Thickness(16, 0) };
			dealerPicker.SetBinding(Picker.TextColorProperty, "DealerNameEntryColor");
			dealerPicker.SetBinding(Picker.ItemsSourceProperty, "Dealers");
			dealerPicker.SetBinding(Picker.SelectedIndexProperty, "DealerIndex", BindingMode.TwoWay);
			Grid.SetRow(dealerPicker, 1);
			Grid.SetColumn(dealerPicker, 0);
			Grid.SetColumnSpan(dealerPicker, 2);
			dealerGrid.Children.Add(dealerPicker);

			var dealerIdEntry = new Entry { Placeholder = "Dealer ID", Margin = new Thickness(16, 0) };
			dealerIdEntry.SetBinding(Entry.TextColorProperty, "DealerNameEntryColor");
			dealerIdEntry.SetBinding(Entry.TextProperty, new Binding("DealerID", converter: GetStaticResource<IValueConverter>("NullableIntConverter")));
			Grid.SetRow(dealerIdEntry, 2);
			Grid.SetColumnSpan(dealerIdEntry, 2);
			dealerGrid.Children.Add(dealerIdEntry);

			var dealerRolesEditor = new Editor
			{
				HeightRequest = 100,
				Placeholder = "Dealer roles",
				IsEnabled = false,
				Margin = new Thickness(16, 0)
			};
			dealerRolesEditor.SetBinding(Editor.TextProperty, "DealerRoles");
			Grid.SetRow(dealerRolesEditor, 3);
			Grid.SetColumnSpan(dealerRolesEditor, 2);
			dealerGrid.Children.Add(dealerRolesEditor);

			dealerFrame.Content = dealerGrid;
			contentStack.Children.Add(dealerFrame);

			// Programming card
			var programmingFrame = new MaterialFrame { Padding = new Thickness(16) };
			var programmingStack = new StackLayout { Spacing = 0 };

			var progressStack = new StackLayout();
			progressStack.SetBinding(VisualElement.IsVisibleProperty, "IsProgramming");
			var programmingMessageLabel = new Label
			{
				FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label))
			};
			programmingMessageLabel.SetBinding(Label.TextProperty, "ProgrammingMessage");
			progressStack.Children.Add(programmingMessageLabel);
			var programmingProgressBar = new ProgressBar { BackgroundColor = Color.FromHex("#F0F0F0") };
			programmingProgressBar.SetBinding(ProgressBar.ProgressProperty, "ProgrammingProgress");
			programmingProgressBar.SetBinding(ProgressBar.ProgressColorProperty, "ProgrammingProgressColor");
			progressStack.Children.Add(programmingProgressBar);
			programmingStack.Children.Add(progressStack);

			var buttonsGrid = new Grid { ColumnSpacing = 12 };
			buttonsGrid.SetBinding(VisualElement.IsVisibleProperty, "IsNotProgramming");
			buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var clearButton = new Button
			{
				Visual = VisualMarker.Default,
				Text = "CLEAR",
				Style = GetStaticResource<Style>("RedButtonStyle")
			};
			clearButton.SetBinding(Button.CommandProperty, "ClearCommand");
			Grid.SetColumn(clearButton, 0);
			buttonsGrid.Children.Add(clearButton);

			var programButton = new Button
			{
				Visual = VisualMarker.Default,
				Text = "PROGRAM",
				Style = GetStaticResource<Style>("BlueButtonStyle")
			};
			programButton.SetBinding(VisualElement.IsEnabledProperty, "ProgramEnabled", BindingMode.OneWay);
			programButton.SetBinding(Button.CommandProperty, "ProgramCommand");
			Grid.SetColumn(programButton, 1);
			buttonsGrid.Children.Add(programButton);

			programmingStack.Children.Add(buttonsGrid);
			programmingFrame.Content = programmingStack;
			contentStack.Children.Add(programmingFrame);

			contentScroll.Content = contentStack;
			rootGrid.Children.Add(contentScroll);

			Content = rootGrid;
		}

		/// <summary>
		/// Creates a QR code scan button bound to the given command.
		/// </summary>
		/// <param name="commandPath">Path of the command to bind.</param>
		/// <returns>The scan button.</returns>
		private Button CreateScanButton(string commandPath)
		{
			// The text is a single glyph that only renders correctly with the FontAwesomeSolid
			// font resource set below.
			var button = new Button
			{
				WidthRequest = 52,
				HorizontalOptions = LayoutOptions.Start,
				CornerRadius = 10,
				Text = "\uF030",
				FontSize = 20,
				FontFamily = GetStaticResource<OnPlatform<string>>("FontAwesomeSolid"),
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = GetStaticResource<Color>("ButtonBgColor"),
				TextColor = GetStaticResource<Color>("ButtonFgColor"),
				BorderColor = GetStaticResource<Color>("ButtonBdColor"),
				BorderWidth = 1
			};
			// The path is resolved against the page binding context, so "ScanQRCodeModel" binds to
			// that command on the view model.
			button.SetBinding(Button.CommandProperty, commandPath);
			return button;
		}

		/// <summary>
		/// Looks up a resource in the page resources, then in the application resources.
		/// </summary>
		/// <typeparam name="T">Resource type.</typeparam>
		/// <param name="key">Resource key.</param>
		/// <returns>The resource.</returns>
		private T GetStaticResource<T>(string key)
		{
			object value;
			// Page resources win over application resources, and when Application.Current is null
			// only the page dictionary is searched.
			if (Resources.TryGetValue(key, out value)
				|| (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)))
			{
				// A resource of another type makes this cast throw, for example asking for a Color
				// under a Style key.
				return (T)value;
			}

			// A missing key fails loudly instead of returning a default value, so a misspelled key
			// shows up during layout construction.
			throw new KeyNotFoundException($"Static resource '{key}' was not found.");
		}

		#endregion Layout
	}
}
