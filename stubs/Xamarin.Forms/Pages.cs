// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): pages, navigation (NavigationPage, TabbedPage, INavigation) and Application.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public interface IPageContainer<out T> where T : Page
	{
		T CurrentPage { get; }
	}

	public interface INavigation
	{
		IReadOnlyList<Page> NavigationStack { get; }
		Task PushAsync(Page page);
		Task PushAsync(Page page, bool animated);
		Task<Page> PopAsync();
		Task<Page> PopAsync(bool animated);
		Task PopToRootAsync();
		Task PopToRootAsync(bool animated);
		void RemovePage(Page page);
	}

	// A page's Navigation acts on the NavigationPage that holds the page (itself or an ancestor).
	sealed class NavigationProxy : INavigation
	{
		readonly Page page;
		public NavigationProxy(Page page) { this.page = page; }

		NavigationPage Host(bool required)
		{
			for (Element e = page; e != null; e = e.Parent)
				if (e is NavigationPage navigationPage)
					return navigationPage;
			if (required)
				throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
			return null;
		}

		public IReadOnlyList<Page> NavigationStack => Host(false)?.Stack ?? (IReadOnlyList<Page>)new Page[0];
		public Task PushAsync(Page page) => Host(true).PushAsync(page);
		public Task PushAsync(Page page, bool animated) => Host(true).PushAsync(page, animated);
		public Task<Page> PopAsync() => Host(true).PopAsync();
		public Task<Page> PopAsync(bool animated) => Host(true).PopAsync(animated);
		public Task PopToRootAsync() => Host(true).PopToRootAsync();
		public Task PopToRootAsync(bool animated) => Host(true).PopToRootAsync(animated);
		public void RemovePage(Page page) => Host(true).RemovePage(page);
	}

	public class Page : VisualElement
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
		public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

		bool hasAppeared;
		INavigation navigation;

		public Page()
		{
			var toolbarItems = new ObservableCollection<ToolbarItem>();
			toolbarItems.CollectionChanged += (s, e) => {
				foreach (var old in e.OldItems?.OfType<ToolbarItem>() ?? new ToolbarItem[0])
					RemoveChild(old, false);
				foreach (var added in e.NewItems?.OfType<ToolbarItem>() ?? new ToolbarItem[0])
					AddChild(added, false);
			};
			ToolbarItems = toolbarItems;
		}

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
		[Obsolete("Use IconImageSource")]
		public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
		public IList<ToolbarItem> ToolbarItems { get; }
		public INavigation Navigation => navigation ??= new NavigationProxy(this);

		// True between SendAppearing and SendDisappearing (the page is on screen).
		public bool HasAppeared => hasAppeared;

		public event EventHandler Appearing;
		public event EventHandler Disappearing;

		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }
		protected virtual bool OnBackButtonPressed() => false;

		public void SendAppearing()
		{
			if (hasAppeared)
				return;
			hasAppeared = true;
			OnAppearing();
			Appearing?.Invoke(this, EventArgs.Empty);
			(this as IPageContainer<Page>)?.CurrentPage?.SendAppearing();
		}

		public void SendDisappearing()
		{
			if (!hasAppeared)
				return;
			hasAppeared = false;
			(this as IPageContainer<Page>)?.CurrentPage?.SendDisappearing();
			OnDisappearing();
			Disappearing?.Invoke(this, EventArgs.Empty);
		}

		public bool SendBackButtonPressed() => OnBackButtonPressed();
	}

	[ContentProperty(nameof(Content))]
	public class ContentPage : Page
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
			propertyChanged: (b, o, n) => {
				((Element)b).RemoveChild((Element)o);
				((Element)b).AddChild((Element)n);
			});

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
	}

	public class NavigationPage : Page, IPageContainer<Page>
	{
		public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
		public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
		public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
		public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
		public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create(nameof(CurrentPage), typeof(Page), typeof(NavigationPage), null);

		readonly List<Page> stack = new List<Page>();

		public NavigationPage() { }
		public NavigationPage(Page root) { PushPage(root); }

		public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
		public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
		public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
		public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

		public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
		public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
		public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
		public Page RootPage { get { lock (stack) return stack.FirstOrDefault(); } }
		internal IReadOnlyList<Page> Stack { get { lock (stack) return stack.ToList(); } }

		void PushPage(Page page)
		{
			lock (stack)
				stack.Add(page);
			AddChild(page);
			SetValue(CurrentPageProperty, page);
		}

		public Task PushAsync(Page page) => PushAsync(page, true);

		/// <summary>
		/// The animated flag is ignored and the task is already complete on return; Xamarin.Forms
		/// animates the transition and raises Pushed, which this stub lacks.
		/// </summary>
		public Task PushAsync(Page page, bool animated)
		{
			var old = CurrentPage;
			PushPage(page);
			if (HasAppeared) {
				old?.SendDisappearing();
				page.SendAppearing();
			}
			return Task.CompletedTask;
		}

		public Task<Page> PopAsync() => PopAsync(true);

		/// <summary>
		/// As with PushAsync, animated is ignored and no Popped event is raised, unlike
		/// Xamarin.Forms.
		/// </summary>
		public Task<Page> PopAsync(bool animated)
		{
			Page page;
			lock (stack) {
				if (stack.Count <= 1)
					return Task.FromResult<Page>(null);
				page = stack[stack.Count - 1];
				stack.RemoveAt(stack.Count - 1);
			}
			SetValue(CurrentPageProperty, stack[stack.Count - 1]);
			if (HasAppeared) {
				page.SendDisappearing();
				CurrentPage.SendAppearing();
			}
			RemoveChild(page);
			return Task.FromResult(page);
		}

		public Task PopToRootAsync() => PopToRootAsync(true);

		public Task PopToRootAsync(bool animated)
		{
			List<Page> removed;
			lock (stack) {
				removed = stack.Skip(1).ToList();
				stack.RemoveRange(1, removed.Count);
			}
			if (removed.Count == 0)
				return Task.CompletedTask;
			SetValue(CurrentPageProperty, RootPage);
			if (HasAppeared) {
				removed.Last().SendDisappearing();
				RootPage.SendAppearing();
			}
			foreach (var page in removed)
				RemoveChild(page);
			return Task.CompletedTask;
		}

		public void RemovePage(Page page)
		{
			// When the current page is also the root, PopAsync does nothing, so the call is
			// silently dropped; Xamarin.Forms throws InvalidOperationException in that case.
			if (page == CurrentPage) {
				PopAsync();
				return;
			}
			// A page that is not in the stack is ignored here, whereas Xamarin.Forms throws
			// ArgumentException for it.
			lock (stack)
				if (!stack.Remove(page))
					return;
			RemoveChild(page);
		}

		protected override bool OnBackButtonPressed()
		{
			if (CurrentPage?.SendBackButtonPressed() == true)
				return true;
			if (Stack.Count > 1) {
				PopAsync();
				return true;
			}
			return base.OnBackButtonPressed();
		}
	}

	[ContentProperty(nameof(Children))]
	public class TabbedPage : Page, IPageContainer<Page>
	{
		public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
		public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
		public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create(nameof(CurrentPage), typeof(Page), typeof(TabbedPage), null,
			propertyChanged: (b, o, n) => ((TabbedPage)b).OnCurrentPageChanged((Page)o, (Page)n));

		public TabbedPage()
		{
			var children = new ObservableCollection<Page>();
			children.CollectionChanged += (s, e) => {
				foreach (var old in e.OldItems?.OfType<Page>() ?? new Page[0])
					RemoveChild(old);
				foreach (var added in e.NewItems?.OfType<Page>() ?? new Page[0])
					AddChild(added, true, children.IndexOf(added));
				if (CurrentPage == null || !children.Contains(CurrentPage))
					CurrentPage = children.FirstOrDefault();
			};
			Children = children;
		}

		public IList<Page> Children { get; }
		public Page CurrentPage { get => (Page)GetValue(CurrentPageProperty); set => SetValue(CurrentPageProperty, value); }
		public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
		public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

		public event EventHandler CurrentPageChanged;

		void OnCurrentPageChanged(Page oldPage, Page newPage)
		{
			if (HasAppeared) {
				oldPage?.SendDisappearing();
				newPage?.SendAppearing();
			}
			CurrentPageChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() == true || base.OnBackButtonPressed();
	}

	public class Application : Element
	{
		static Application current;
		Page mainPage;
		ResourceDictionary resources;

		public Application() { Current = this; }

		public static Application Current { get => current; set => current = value; }

		public Page MainPage
		{
			get => mainPage;
			set {
				// Setting null clears the main page here, while Xamarin.Forms throws
				// ArgumentNullException for a null MainPage.
				if (mainPage == value)
					return;
				OnPropertyChanging();
				var old = mainPage;
				if (old != null)
					RemoveChild(old);
				mainPage = value;
				if (value != null)
					AddChild(value);
				OnPropertyChanged();
			}
		}

		public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		public void SendStart() => OnStart();
		public void SendSleep() => OnSleep();
		public void SendResume() => OnResume();
	}
}
