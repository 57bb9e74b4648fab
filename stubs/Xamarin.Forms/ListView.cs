// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ListView with its templated cells, ViewCell and TextCell.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class SelectedItemChangedEventArgs : EventArgs
	{
		public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
		{
			SelectedItem = selectedItem;
			SelectedItemIndex = selectedItemIndex;
		}
		public object SelectedItem { get; }
		public int SelectedItemIndex { get; }
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public ItemTappedEventArgs(object group, object item, int itemIndex)
		{
			Group = group;
			Item = item;
			ItemIndex = itemIndex;
		}
		public object Group { get; }
		public object Item { get; }
		public int ItemIndex { get; }
	}

	public abstract class Cell : Element
	{
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		public double Height { get; set; } = -1;

		public event EventHandler Tapped;

		protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
		internal void SendTapped() => OnTapped();
	}

	[ContentProperty(nameof(View))]
	public class ViewCell : Cell
	{
		View view;

		public View View
		{
			get => view;
			set {
				if (view == value)
					return;
				OnPropertyChanging();
				RemoveChild(view);
				view = value;
				AddChild(view);
				OnPropertyChanged();
			}
		}
	}

	public class TextCell : Cell
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
		public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

		protected override void OnTapped()
		{
			base.OnTapped();
			if (Command?.CanExecute(CommandParameter) == true)
				Command.Execute(CommandParameter);
		}
	}

	public class ListView : View
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).ResetCells());
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
			propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).IndexOf(n))));
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
		public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
		public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
		public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);

		readonly ObservableCollection<Cell> cells = new ObservableCollection<Cell>();
		readonly List<object> items = new List<object>();

		public ListView() : this(ListViewCachingStrategy.RetainElement) { }

		public ListView(ListViewCachingStrategy strategy)
		{
			CachingStrategy = strategy;
			TemplatedItems = new ReadOnlyObservableCollection<Cell>(cells);
		}

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
		public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
		public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
		public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
		public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
		public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
		/// <summary>
		/// The strategy is only stored: this stub makes one cell per item whatever its value,
		/// whereas Xamarin.Forms reuses cells under RecycleElement.
		/// </summary>
		public ListViewCachingStrategy CachingStrategy { get; set; }

		// The realized cells, one per item of ItemsSource (BindingContext = the item), in step with the collection.
		public ReadOnlyObservableCollection<Cell> TemplatedItems { get; }

		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
		public event EventHandler<ItemTappedEventArgs> ItemTapped;

		bool RefreshAllowed => IsPullToRefreshEnabled && (RefreshCommand?.CanExecute(null) ?? true);

		// The platform calls this on pull-to-refresh.
		public void BeginRefresh()
		{
			// Only IsRefreshing is set and RefreshCommand run here; the Refreshing event that
			// Xamarin.Forms raises at this point does not exist in this stub.
			if (!RefreshAllowed)
				return;
			SetValueCore(IsRefreshingProperty, true, SetFlags.None);
			RefreshCommand?.Execute(null);
		}

		public void EndRefresh() => SetValueCore(IsRefreshingProperty, false, SetFlags.None);

		// The platform calls this when the user taps a row: SelectedItem (→ ItemSelected), then ItemTapped.
		public void NotifyRowTapped(int index, Cell cell = null)
		{
			cell ??= index >= 0 && index < cells.Count ? cells[index] : null;
			var item = cell != null ? cell.BindingContext : index >= 0 && index < items.Count ? items[index] : null;
			SetValueCore(SelectedItemProperty, item, SetFlags.None);
			cell?.SendTapped();
			// Group is always null because this stub has no grouping; Xamarin.Forms passes the
			// tapped item's group when the list is grouped.
			ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
		}

		int IndexOf(object item)
		{
			lock (items)
				return item == null ? -1 : items.IndexOf(item);
		}

		void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= CollectionChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += CollectionChanged;
			ResetCells();
		}

		Cell CreateCell(object item)
		{
			var content = ItemTemplate?.CreateContent();
			// A template that gives a View is wrapped in a ViewCell here, where Xamarin.Forms
			// casts the template content to Cell and fails on a View.
			var cell = content as Cell ?? (content is View view ? new ViewCell { View = view } : new TextCell { Text = item?.ToString() });
			cell.BindingContext = item;
			AddChild(cell, false);
			return cell;
		}

		void RemoveCell(int index)
		{
			var cell = cells[index];
			cells.RemoveAt(index);
			items.RemoveAt(index);
			RemoveChild(cell, false);
		}

		void InsertCell(int index, object item)
		{
			items.Insert(index, item);
			cells.Insert(index, CreateCell(item));
		}

		void ResetCells()
		{
			lock (items) {
				while (cells.Count > 0)
					RemoveCell(cells.Count - 1);
				if (ItemsSource == null)
					return;
				foreach (var item in ItemsSource.Cast<object>().ToList())
					InsertCell(items.Count, item);
			}
		}

		void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			lock (items) {
				switch (e.Action) {
					case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
						for (int i = 0; i < e.NewItems.Count; i++)
							InsertCell(e.NewStartingIndex + i, e.NewItems[i]);
						return;
					case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
						for (int i = 0; i < e.OldItems.Count; i++)
							RemoveCell(e.OldStartingIndex);
						return;
				}
			}
			ResetCells();
		}
	}
}
