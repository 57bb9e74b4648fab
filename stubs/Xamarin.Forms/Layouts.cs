// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): layouts (Grid, StackLayout, ContentView, Frame, ScrollView), DataTemplate and BindableLayout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
	// A child list that parents what it holds (children are logical children of the owner, in order).
	public class ElementCollection<T> : Collection<T> where T : Element
	{
		readonly Element owner;
		internal ElementCollection(Element owner) { this.owner = owner; }

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			owner.AddChild(item, true, index);
		}

		protected override void RemoveItem(int index)
		{
			var item = this[index];
			base.RemoveItem(index);
			owner.RemoveChild(item);
		}

		protected override void SetItem(int index, T item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			var items = this.ToList();
			base.ClearItems();
			foreach (var item in items)
				owner.RemoveChild(item);
		}
	}

	public abstract class Layout : View
	{
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
	}

	[ContentProperty(nameof(Children))]
	public abstract class Layout<T> : Layout where T : View
	{
		protected Layout() { Children = CreateChildren(); }
		internal virtual IList<T> CreateChildren() => new ElementCollection<T>(this);
		public IList<T> Children { get; }
	}

	public interface IGridList<T> : IList<T> where T : View
	{
		void Add(View view, int left, int top);
		void Add(View view, int left, int right, int top, int bottom);
		void AddHorizontal(View view);
		void AddVertical(View view);
	}

	public sealed class ColumnDefinition : BindableObject
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
		public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
	}

	public sealed class RowDefinition : BindableObject
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
		public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
	}

	public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }
	public sealed class RowDefinitionCollection : Collection<RowDefinition> { }

	public class Grid : Layout<View>
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

		sealed class GridChildren : ElementCollection<View>, IGridList<View>
		{
			public GridChildren(Grid owner) : base(owner) { }

			public void Add(View view, int left, int top) => Add(view, left, left + 1, top, top + 1);

			public void Add(View view, int left, int right, int top, int bottom)
			{
				// Negative positions are kept, and a right or bottom not past left or top becomes
				// a span of 1; Forms throws ArgumentOutOfRangeException for these.
				SetColumn(view, left);
				SetColumnSpan(view, Math.Max(1, right - left));
				SetRow(view, top);
				SetRowSpan(view, Math.Max(1, bottom - top));
				Add(view);
			}

			/// <summary>
			/// These use the child count as the column or row; Forms places the view after the last
			/// column or row that any child covers.
			/// </summary>
			public void AddHorizontal(View view) => Add(view, Count, 0);
			public void AddVertical(View view) => Add(view, 0, Count);
		}

		internal override IList<View> CreateChildren() => new GridChildren(this);

		public new IGridList<View> Children => (IGridList<View>)base.Children;
		public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
		public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
		public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
		public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
		public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
		public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
		public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
		public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
	}

	public class StackLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

		public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
	}

	[ContentProperty(nameof(Content))]
	public class ContentView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
			propertyChanged: (b, o, n) => {
				((Element)b).RemoveChild((Element)o);
				((Element)b).AddChild((Element)n);
			});

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
	}

	public class Frame : ContentView
	{
		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);

		public Frame() { Padding = new Thickness(20); }

		public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
		public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
	}

	[ContentProperty(nameof(Content))]
	public class ScrollView : Layout
	{
		View content;

		public View Content
		{
			get => content;
			set {
				if (content == value)
					return;
				OnPropertyChanging();
				RemoveChild(content);
				content = value;
				AddChild(content);
				OnPropertyChanged();
			}
		}
	}

	public class DataTemplate
	{
		public DataTemplate() { }
		public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }
		public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }

		public Func<object> LoadTemplate { get; set; }

		public object CreateContent() => LoadTemplate?.Invoke();
	}

	// Fills a layout's Children from ItemsSource with ItemTemplate, kept in step with the collection.
	public static class BindableLayout
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), null,
			propertyChanged: (b, o, n) => {
				if (o is INotifyCollectionChanged oldCollection)
					oldCollection.CollectionChanged -= Controller(b);
				if (n is INotifyCollectionChanged newCollection)
					newCollection.CollectionChanged += Controller(b);
				Refresh(b);
			});
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
			propertyChanged: (b, o, n) => Refresh(b));
		static readonly BindableProperty ControllerProperty = BindableProperty.CreateAttached("Controller", typeof(NotifyCollectionChangedEventHandler), typeof(Layout<View>), null,
			defaultValueCreator: b => new NotifyCollectionChangedEventHandler((s, e) => Refresh(b)));

		static NotifyCollectionChangedEventHandler Controller(BindableObject b) => (NotifyCollectionChangedEventHandler)b.GetValue(ControllerProperty);

		public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
		public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
		public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
		public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

		static void Refresh(BindableObject b)
		{
			if (!(b is Layout<View> layout))
				return;
			// Every source change clears and rebuilds all children; Forms applies adds, removes
			// and moves item by item.
			layout.Children.Clear();
			var source = GetItemsSource(b);
			if (source == null)
				return;
			var template = GetItemTemplate(b);
			foreach (var item in source.Cast<object>().ToList()) {
				var content = template?.CreateContent();
				var view = content is ViewCell cell ? cell.View : content as View ?? new Label { Text = item?.ToString() };
				view.BindingContext = item;
				layout.Children.Add(view);
			}
		}
	}
}
