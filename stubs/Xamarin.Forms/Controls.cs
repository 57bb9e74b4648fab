// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): controls (Label, Span, Entry, Editor, Picker, Button, Switch, DatePicker, ...),
// image sources, gesture recognizers and toolbar items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string oldTextValue, string newTextValue)
		{
			OldTextValue = oldTextValue;
			NewTextValue = newTextValue;
		}
		public string OldTextValue { get; }
		public string NewTextValue { get; }
	}

	public class ToggledEventArgs : EventArgs
	{
		public ToggledEventArgs(bool value) { Value = value; }
		public bool Value { get; }
	}

	public class DateChangedEventArgs : EventArgs
	{
		public DateChangedEventArgs(DateTime oldDate, DateTime newDate)
		{
			OldDate = oldDate;
			NewDate = newDate;
		}
		public DateTime OldDate { get; }
		public DateTime NewDate { get; }
	}

	public class TappedEventArgs : EventArgs
	{
		public TappedEventArgs(object parameter) { Parameter = parameter; }
		public object Parameter { get; }
	}

	static class Props
	{
		public static BindableProperty TextColor<T>() => BindableProperty.Create("TextColor", typeof(Color), typeof(T), Color.Default);
		/// <summary>
		/// The default font size is a fixed 14 in this stub, unlike Xamarin.Forms, which works out
		/// the default size for each platform.
		/// </summary>
		public static BindableProperty FontSize<T>() => BindableProperty.Create("FontSize", typeof(double), typeof(T), 14d);
		public static BindableProperty FontFamily<T>() => BindableProperty.Create("FontFamily", typeof(string), typeof(T), null);
	}

	[ContentProperty(nameof(Text))]
	public class Label : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null);
		public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label), null,
			propertyChanged: (b, o, n) => {
				((Element)b).RemoveChild((Element)o, false);
				((Element)b).AddChild((Element)n, false);
			});
		public static readonly BindableProperty TextColorProperty = Props.TextColor<Label>();
		public static readonly BindableProperty FontSizeProperty = Props.FontSize<Label>();
		public static readonly BindableProperty FontFamilyProperty = Props.FontFamily<Label>();
		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
		public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label), default(Thickness));

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
		public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
		public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
	}

	[ContentProperty(nameof(Text))]
	public class Span : Element
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span), "");
		public static readonly BindableProperty TextColorProperty = Props.TextColor<Span>();
		public static readonly BindableProperty FontSizeProperty = Props.FontSize<Span>();
		public static readonly BindableProperty FontFamilyProperty = Props.FontFamily<Span>();

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
	}

	[ContentProperty(nameof(Spans))]
	public class FormattedString : Element
	{
		public FormattedString() { Spans = new ElementCollection<Span>(this); }

		public IList<Span> Spans { get; }

		public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };
		public static explicit operator string(FormattedString formatted) => formatted?.ToString();
		public override string ToString() => string.Concat(Spans.Select(s => s.Text));
	}

	public abstract class InputView : View
	{
		public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);

		public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

		public event EventHandler<TextChangedEventArgs> TextChanged;

		internal static BindableProperty TextProp<T>() where T : InputView => BindableProperty.Create("Text", typeof(string), typeof(T), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
	}

	public class Entry : InputView
	{
		public static readonly BindableProperty TextProperty = TextProp<Entry>();
		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(Entry), null);
		public static readonly BindableProperty TextColorProperty = Props.TextColor<Entry>();
		public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), false);
		public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create(nameof(IsTextPredictionEnabled), typeof(bool), typeof(Entry), true);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
		public bool IsTextPredictionEnabled { get => (bool)GetValue(IsTextPredictionEnabledProperty); set => SetValue(IsTextPredictionEnabledProperty, value); }

		public event EventHandler Completed;

		// The platform calls this when the user confirms the entry.
		public void SendCompleted()
		{
			if (IsEnabled)
				Completed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class Editor : InputView
	{
		public static readonly BindableProperty TextProperty = TextProp<Editor>();
		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(Editor), null);
		public static readonly BindableProperty TextColorProperty = Props.TextColor<Editor>();

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
	}

	public class Picker : View
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker), null);
		public static readonly BindableProperty TextColorProperty = Props.TextColor<Picker>();
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
			propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
			coerceValue: (b, v) => {
				var count = ((Picker)b).ItemsSource?.Count ?? ((Picker)b).Items.Count;
				return Math.Min(Math.Max((int)v, -1), count - 1);
			},
			propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((Picker)b).UpdateSelectedIndex(n));

		readonly ObservableCollection<string> items = new ObservableCollection<string>();
		BindingBase itemDisplayBinding;

		public Picker()
		{
			items.CollectionChanged += (s, e) => {
				if (ItemsSource == null)
					SelectedIndex = SelectedIndex;
			};
		}

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

		// With ItemsSource, Items holds the display text of each item.
		public IList<string> Items => items;

		public BindingBase ItemDisplayBinding
		{
			get => itemDisplayBinding;
			set {
				itemDisplayBinding = value;
				ResetItems();
			}
		}

		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// Only the path of ItemDisplayBinding is followed here, by reflection, and its converter
		/// and StringFormat are ignored, unlike Xamarin.Forms, which applies the whole binding to
		/// each item to get its display text.
		/// </summary>
		string GetDisplayMember(object item)
		{
			if (item == null || !(itemDisplayBinding is Binding binding) || string.IsNullOrEmpty(binding.Path) || binding.Path == ".")
				return item?.ToString() ?? "";
			object value = item;
			foreach (var part in binding.Path.Split('.'))
				value = value?.GetType().GetProperty(part)?.GetValue(value);
			return value?.ToString() ?? "";
		}

		void OnItemsSourceChanged(IList oldValue, IList newValue)
		{
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= CollectionChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += CollectionChanged;
			ResetItems();
		}

		void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

		void ResetItems()
		{
			if (ItemsSource == null)
				return;
			items.Clear();
			foreach (var item in ItemsSource)
				items.Add(GetDisplayMember(item));
			SelectedIndex = SelectedIndex;
			UpdateSelectedItem(SelectedIndex);
		}

		void OnSelectedIndexChanged()
		{
			UpdateSelectedItem(SelectedIndex);
			SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
		}

		void UpdateSelectedIndex(object selectedItem)
			=> SelectedIndex = ItemsSource != null ? ItemsSource.IndexOf(selectedItem) : items.IndexOf(selectedItem as string);

		void UpdateSelectedItem(int index)
		{
			if (index == -1)
				SelectedItem = null;
			else
				SelectedItem = ItemsSource != null ? ItemsSource[index] : items[index];
		}
	}

	public class Button : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);
		public static readonly BindableProperty TextColorProperty = Props.TextColor<Button>();
		public static readonly BindableProperty FontSizeProperty = Props.FontSize<Button>();
		public static readonly BindableProperty FontFamilyProperty = Props.FontFamily<Button>();
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button), Color.Default);
		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Button), -1d);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button), default(Thickness));
		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(Button), null);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button), null,
			propertyChanged: (b, o, n) => ((Button)b).OnCommandChanged((ICommand)o, (ICommand)n));
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button), null,
			propertyChanged: (b, o, n) => ((Button)b).RefreshCanExecute());

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
		public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		[Obsolete("Use CornerRadius")]
		public int BorderRadius { get => CornerRadius; set => CornerRadius = value; }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
		public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

		public event EventHandler Clicked;

		// as in Xamarin.Forms, CanExecute is asked when the command or its parameter changes and on CanExecuteChanged only
		bool canExecute = true;
		protected override bool IsEnabledCore => canExecute;

		void RefreshCanExecute()
		{
			canExecute = Command?.CanExecute(CommandParameter) ?? true;
			RefreshIsEnabled();
		}

		void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
		{
			if (oldCommand != null)
				oldCommand.CanExecuteChanged -= CommandCanExecuteChanged;
			if (newCommand != null)
				newCommand.CanExecuteChanged += CommandCanExecuteChanged;
			RefreshCanExecute();
		}

		void CommandCanExecuteChanged(object sender, EventArgs e) => RefreshCanExecute();

		// The platform calls this when the user taps the button.
		public void SendClicked()
		{
			if (!IsEnabled)
				return;
			Command?.Execute(CommandParameter);
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}

	public class BoxView : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), Color.Default);
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	}

	public abstract class ImageSource : Element
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };
		/// <summary>
		/// Every non-null string becomes a FileImageSource in this stub, unlike Xamarin.Forms,
		/// which turns an absolute URI whose scheme is not file into a UriImageSource.
		/// </summary>
		public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
	}

	public sealed class FileImageSource : ImageSource
	{
		public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
		public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

		public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };
		public static implicit operator string(FileImageSource file) => file?.File;
		public override string ToString() => File;
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image), null);
		public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
	}

	public class ProgressBar : View
	{
		public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0d,
			coerceValue: (b, v) => Math.Min(Math.Max((double)v, 0), 1));
		public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBar), Color.Default);

		public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
		public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
	}

	public class Switch : View
	{
		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

		public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

		public event EventHandler<ToggledEventArgs> Toggled;
	}

	public class DatePicker : View
	{
		/// <summary>
		/// The coercion here only drops the time of day, unlike Xamarin.Forms, which also clamps
		/// Date between MinimumDate and MaximumDate.
		/// </summary>
		public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
			coerceValue: (b, v) => ((DateTime)v).Date,
			propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
			defaultValueCreator: b => DateTime.Today);
		public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1));
		public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31));

		public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
		public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
		public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }

		public event EventHandler<DateChangedEventArgs> DateSelected;
	}

	public interface IGestureRecognizer { }

	public class GestureRecognizer : Element, IGestureRecognizer { }

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
		public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

		public event EventHandler Tapped;

		// The platform calls this when the user taps the view carrying this recognizer.
		public void SendTapped(View sender)
		{
			var command = Command;
			if (command != null && command.CanExecute(CommandParameter))
				command.Execute(CommandParameter);
			Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
		}
	}

	public class ToolbarItem : Element
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ToolbarItem), null);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToolbarItem), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ToolbarItem), null);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

		public event EventHandler Clicked;

		// The platform calls this when the user taps the toolbar item.
		public void Activate()
		{
			// The command runs here without CanExecute being asked, unlike Xamarin.Forms, where a
			// toolbar item whose command cannot execute is disabled and activating it does not
			// execute the command.
			Command?.Execute(CommandParameter);
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}
}
