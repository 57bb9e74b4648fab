/*
 * Builds the realtime page in code as a three-row grid: a header with the connection state, MAC
 * address and device clock, a title, and a scrolling card that lists the realtime values of one or
 * two controller boards. The header and the board captions bind with an explicit source to the
 * shared controller device, so they follow its state whatever the page's binding context is. The
 * two value lists bind through the page's BindingContext to the view model that
 * InitializeComponent creates first. Every color comes from the application resources by key
 * through GetStaticColor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SolvoRo.ViewModels;
using SolvoRo.Controls;
using SolvoRo.Converters;
using SolvoRo.Data;
using Xamarin.Essentials;
using ControllerDevice = SolvoRo.Communication.Device;


namespace SolvoRo.Views
{
	public partial class RealtimePage : ContentPage
	{
		private void InitializeComponent ()
		{
			// Each call creates a new view model and records it in ViewModelFactory, so
			// getVMRealtime hands out the model of the most recently built realtime page.
			BindingContext = ViewModelFactory.newVMRealtime ();
			// Registered in the page resources under this key so it can be looked up by name from
			// this page's bindings.
			Resources.Add ("RealtimeValueConverter", new RealtimeValueConverter ());

			var rootGrid = new Grid {
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			// One column that takes the full width.
			rootGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			// The header and title rows size to their content and the values row takes all the
			// remaining height, so only the board card scrolls while the header and title stay
			// fixed.
			rootGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });

			// Header with connection state, MAC address and device clock
			var headerFrame = new Frame {
				HasShadow = false,
				Padding = new Thickness (0),
				CornerRadius = 0f,
				BackgroundColor = GetStaticColor ("PageTitleBkColor")
			};
			// Row 0: the header is the topmost band of the page.
			Grid.SetRow (headerFrame, 0);
			Grid.SetColumn (headerFrame, 0);

			var headerStack = new StackLayout { Spacing = 0 };

			var headerDivider = new BoxView {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				HeightRequest = 1,
				BackgroundColor = GetStaticColor ("PageTitleDividerColor")
			};
			headerStack.Children.Add (headerDivider);

			var unconnectedLabel = new Label {
				Margin = new Thickness (8),
				Text = "UNCONNECTED",
				FontSize = 14,
				TextColor = GetStaticColor ("PageTitleFgColor"),
				HorizontalOptions = LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.Center
			};
			// Bound to the device instance rather than to the view model, so the label shows or
			// hides as the device's IsNotConnected value changes.
			unconnectedLabel.SetBinding (IsVisibleProperty, new Binding ("IsNotConnected", source: ControllerDevice.Instance));
			headerStack.Children.Add (unconnectedLabel);

			var connectedGrid = new Grid {
				ColumnSpacing = 16,
				RowSpacing = 0,
				Padding = new Thickness (8)
			};
			// The connected header shows only while the device reports IsConnected; the MAC column
			// stretches and the clock column is only as wide as its text.
			connectedGrid.SetBinding (IsVisibleProperty, new Binding ("IsConnected", source: ControllerDevice.Instance));
			connectedGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			connectedGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			connectedGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			// The MAC line is a formatted string: a fixed "MAC: " span followed by a span bound to
			// DeviceInfos.MacAddress, so only the address part follows the device.
			var macSpan = new Span ();
			macSpan.SetBinding (Span.TextProperty, new Binding ("DeviceInfos.MacAddress", source: ControllerDevice.Instance));
			var macText = new FormattedString ();
			macText.Spans.Add (new Span { Text = "MAC: " });
			macText.Spans.Add (macSpan);

			var macLabel = new Label {
				FontSize = 14,
				TextColor = GetStaticColor ("PageTitleFgColor"),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				FormattedText = macText
			};
			Grid.SetRow (macLabel, 1);
			Grid.SetColumn (macLabel, 0);
			connectedGrid.Children.Add (macLabel);

			var dateTimeLabel = new Label {
				FontSize = 14,
				TextColor = GetStaticColor ("PageTitleFgColor"),
				VerticalOptions = LayoutOptions.Center
			};
			// The clock text is DeviceDateTimeString of the device, shown in the right-hand
			// column.
			dateTimeLabel.SetBinding (Label.TextProperty, new Binding ("DeviceDateTimeString", source: ControllerDevice.Instance));
			Grid.SetRow (dateTimeLabel, 1);
			Grid.SetColumn (dateTimeLabel, 1);
			connectedGrid.Children.Add (dateTimeLabel);

			headerStack.Children.Add (connectedGrid);
			headerFrame.Content = headerStack;
			rootGrid.Children.Add (headerFrame);

			// Page title
			var titleFrame = new Frame {
				Padding = new Thickness (15),
				HasShadow = false,
				CornerRadius = 0f
			};
			// Row 1: the title sits under the header.
			Grid.SetRow (titleFrame, 1);
			Grid.SetColumn (titleFrame, 0);

			var titleStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center
			};
			// Icon and "REAL TIME" caption are centered together as one horizontal group.
			titleStack.Children.Add (new Image {
				Source = "realtime_dett",
				HeightRequest = 30
			});
			titleStack.Children.Add (new Label {
				Text = "REAL TIME",
				Margin = new Thickness (10, 0, 0, 0),
				FontSize = 25,
				TextColor = GetStaticColor ("DetailTitleFgColor"),
				VerticalOptions = LayoutOptions.Center
			});
			titleFrame.Content = titleStack;
			rootGrid.Children.Add (titleFrame);

			// Realtime values of the controller boards
			var contentFrame = new Frame {
				CornerRadius = 0f,
				HasShadow = false,
				BackgroundColor = GetStaticColor ("PageContentBkColor"),
				Padding = new Thickness (15)
			};
			// Row 2 is the star row, so the card gets the height left after header and title.
			Grid.SetRow (contentFrame, 2);
			Grid.SetColumn (contentFrame, 0);

			// VerticalOptions Start lets the card be only as tall as its content inside the star
			// row, with the scroll view inside it.
			var cardFrame = new MaterialFrame {
				CornerRadius = 2f,
				Padding = new Thickness (0),
				VerticalOptions = LayoutOptions.Start
			};

			var scrollView = new Xamarin.Forms.ScrollView ();
			var boardsStack = new StackLayout { Spacing = 0 };

			var boardALabel = new Label {
				Text = "Board A",
				TextColor = Color.Black,
				Padding = new Thickness (15, 8),
				FontSize = 20
			};
			// The "Board A" caption and its divider show only when the device has a secondary
			// controller board; with one board the primary list appears without a caption.
			boardALabel.SetBinding (IsVisibleProperty, new Binding ("HasSecondaryControllerBoard", source: ControllerDevice.Instance));
			boardsStack.Children.Add (boardALabel);

			var boardADivider = new BoxView {
				HeightRequest = 1,
				Margin = new Thickness (0),
				BackgroundColor = GetStaticColor ("PageContentBkColor"),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill
			};
			boardADivider.SetBinding (IsVisibleProperty, new Binding ("HasSecondaryControllerBoard", source: ControllerDevice.Instance));
			boardsStack.Children.Add (boardADivider);

			var itemsStack = new StackLayout { Spacing = 0 };
			// Items comes from the page's BindingContext, the realtime view model; BindableLayout
			// creates one view per item with LoadItemTemplate, all at once and without recycling.
			itemsStack.SetBinding (BindableLayout.ItemsSourceProperty, new Binding ("Items"));
			BindableLayout.SetItemTemplate (itemsStack, new DataTemplate (LoadItemTemplate));
			boardsStack.Children.Add (itemsStack);

			var boardBLabel = new Label {
				Text = "Board B",
				TextColor = Color.Black,
				Padding = new Thickness (15, 8),
				FontSize = 20,
				Margin = new Thickness (0, 16, 0, 0)
			};
			// The "Board B" caption has a top margin of 16 to separate it from the first board's
			// list, and is visible under the same condition as the Board A caption.
			boardBLabel.SetBinding (IsVisibleProperty, new Binding ("HasSecondaryControllerBoard", source: ControllerDevice.Instance));
			boardsStack.Children.Add (boardBLabel);

			var boardBDivider = new BoxView {
				HeightRequest = 1,
				Margin = new Thickness (0),
				BackgroundColor = GetStaticColor ("PageContentBkColor"),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill
			};
			boardBDivider.SetBinding (IsVisibleProperty, new Binding ("HasSecondaryControllerBoard", source: ControllerDevice.Instance));
			boardsStack.Children.Add (boardBDivider);

			var secondaryItemsStack = new StackLayout { Spacing = 0 };
			// The secondary list is hidden with a single board and takes its rows from
			// SecondaryItems, built with its own template LoadSecondaryItemTemplate.
			secondaryItemsStack.SetBinding (IsVisibleProperty, new Binding ("HasSecondaryControllerBoard", source: ControllerDevice.Instance));
			secondaryItemsStack.SetBinding (BindableLayout.ItemsSourceProperty, new Binding ("SecondaryItems"));
			BindableLayout.SetItemTemplate (secondaryItemsStack, new DataTemplate (LoadSecondaryItemTemplate));
			boardsStack.Children.Add (secondaryItemsStack);

			scrollView.Content = boardsStack;
			cardFrame.Content = scrollView;
			contentFrame.Content = cardFrame;
			rootGrid.Children.Add (contentFrame);

			// The page content is set once, after the whole tree has been assembled.
			Content = rootGrid;
		}

		/// <summary>
		/// Casts the application resource with this key to Color; the indexer throws for a missing
		/// key and the cast throws for a non-Color value, so every key used above must exist as a
		/// Color in the application resources.
		/// </summary>
		private static Color GetStaticColor (string key)
		{
			return (Color)Xamarin.Forms.Application.Current.Resources[key];
		}
	}
}
