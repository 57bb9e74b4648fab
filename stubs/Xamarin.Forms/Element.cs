// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the element tree (Element, VisualElement, View), name scopes and effects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public abstract class Element : BindableObject
	{
		readonly List<Element> logicalChildren = new List<Element>();
		readonly List<Element> otherChildren = new List<Element>();
		Element parent;
		ObservableCollection<Effect> effects;

		public string StyleId { get; set; }

		public Element Parent
		{
			get => parent;
			set {
				if (parent == value)
					return;
				OnPropertyChanging();
				parent = value;
				if (value != null)
					SetInheritedBindingContext(this, value.BindingContext);
				OnParentSet();
				OnPropertyChanged();
			}
		}

		// Child elements in the visual tree, in order (a renderer walks these).
		public ReadOnlyCollection<Element> LogicalChildren
		{
			get { lock (logicalChildren) return logicalChildren.ToList().AsReadOnly(); }
		}

		public IList<Effect> Effects
		{
			get {
				if (effects == null) {
					effects = new ObservableCollection<Effect>();
					effects.CollectionChanged += (s, e) => {
						foreach (Effect effect in e.OldItems ?? new Effect[0]) {
							effect.SendDetached();
							effect.Element = null;
						}
						foreach (Effect effect in e.NewItems ?? new Effect[0]) {
							effect.Element = this;
							if (effect is RoutingEffect routing)
								routing.Inner.Element = this;
						}
					};
				}
				return effects;
			}
		}

		protected virtual void OnParentSet() { }

		protected virtual void OnChildAdded(Element child) => child.Parent = this;

		protected virtual void OnChildRemoved(Element child)
		{
			if (child.Parent == this)
				child.Parent = null;
		}

		// logical = part of LogicalChildren; otherwise only parented (gesture recognizers, spans, toolbar items, cells).
		internal void AddChild(Element child, bool logical = true, int index = -1)
		{
			if (child == null)
				return;
			var list = logical ? logicalChildren : otherChildren;
			lock (list) {
				if (index < 0 || index > list.Count)
					list.Add(child);
				else
					list.Insert(index, child);
			}
			if (logical)
				OnChildAdded(child);
			else
				child.Parent = this;
		}

		internal void RemoveChild(Element child, bool logical = true)
		{
			if (child == null)
				return;
			var list = logical ? logicalChildren : otherChildren;
			lock (list) {
				if (!list.Remove(child))
					return;
			}
			if (logical)
				OnChildRemoved(child);
			else if (child.Parent == this)
				child.Parent = null;
		}

		protected override void OnBindingContextChanged()
		{
			var context = BindingContext;
			Element[] children;
			lock (logicalChildren)
				lock (otherChildren)
					children = logicalChildren.Concat(otherChildren).ToArray();
			foreach (var child in children)
				SetInheritedBindingContext(child, context);
			base.OnBindingContextChanged();
		}

		public object FindByName(string name)
		{
			for (Element e = this; e != null; e = e.Parent) {
				var scope = NameScope.GetNameScope(e);
				if (scope != null)
					return scope.FindByName(name);
			}
			return null;
		}

		// Resource lookup: this element and its parents, then Application.Current.
		internal bool TryGetResource(string key, out object value)
		{
			for (Element e = this; e != null; e = e.Parent) {
				var resources = e is VisualElement ve ? ve.ResourcesIfAny : e is Application app ? app.Resources : null;
				if (resources != null && resources.TryGetValue(key, out value))
					return true;
			}
			value = null;
			return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
		}
	}

	public class FocusEventArgs : EventArgs
	{
		public FocusEventArgs(VisualElement visualElement, bool isFocused)
		{
			VisualElement = visualElement;
			IsFocused = isFocused;
		}
		public bool IsFocused { get; }
		public VisualElement VisualElement { get; }
	}

	public interface IVisual { }

	public static class VisualMarker
	{
		sealed class Marker : IVisual
		{
			readonly string name;
			public Marker(string name) { this.name = name; }
			public override string ToString() => name;
		}
		public static IVisual MatchParent { get; } = new Marker("MatchParent");
		public static IVisual Default { get; } = new Marker("Default");
		public static IVisual Material { get; } = new Marker("Material");
	}

	public partial class VisualElement : Element
	{
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
		public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
			propertyChanged: (b, o, n) => ((Style)n)?.ApplyTo(b));
		public static readonly BindableProperty VisualProperty = BindableProperty.Create(nameof(Visual), typeof(IVisual), typeof(VisualElement), VisualMarker.MatchParent);

		ResourceDictionary resources;

		public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && IsEnabledCore; set => SetValue(IsEnabledProperty, value); }
		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
		public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
		public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
		public bool IsFocused => (bool)GetValue(IsFocusedProperty);
		public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
		public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }

		public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }
		internal ResourceDictionary ResourcesIfAny => resources;

		public Rectangle Bounds { get; private set; }
		public double X => Bounds.X;
		public double Y => Bounds.Y;
		public double Width => Bounds.Width;
		public double Height => Bounds.Height;

		// Controls whose enabled state also depends on something else (a command) override this.
		protected virtual bool IsEnabledCore => true;
		internal void RefreshIsEnabled() => OnPropertyChanged(nameof(IsEnabled));

		public event EventHandler<FocusEventArgs> Focused;
		public event EventHandler<FocusEventArgs> Unfocused;

		public void Layout(Rectangle bounds)
		{
			// Only a Bounds change is raised here; Forms also raises changes for X, Y, Width and
			// Height and fires SizeChanged.
			Bounds = bounds;
			OnPropertyChanged(nameof(Bounds));
		}

		public bool Focus()
		{
			// Focus always succeeds and returns true here; Forms asks the platform through a focus
			// request and returns false when nothing handles it.
			if (!IsFocused) {
				SetValue(IsFocusedProperty, true);
				Focused?.Invoke(this, new FocusEventArgs(this, true));
			}
			return true;
		}

		public void Unfocus()
		{
			if (!IsFocused)
				return;
			SetValue(IsFocusedProperty, false);
			Unfocused?.Invoke(this, new FocusEventArgs(this, false));
		}
	}

	public partial class View : VisualElement
	{
		public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

		public View()
		{
			var recognizers = new ObservableCollection<IGestureRecognizer>();
			recognizers.CollectionChanged += (s, e) => {
				foreach (var old in e.OldItems?.OfType<Element>() ?? new Element[0])
					RemoveChild(old, false);
				foreach (var added in e.NewItems?.OfType<Element>() ?? new Element[0])
					AddChild(added, false);
			};
			GestureRecognizers = recognizers;
		}

		public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
		public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
		public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
		public IList<IGestureRecognizer> GestureRecognizers { get; }
	}

	public static class NameScopeExtensions
	{
		public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
	}

	// Effects: a RoutingEffect names a platform effect exported with [assembly: ResolutionGroupName] + [assembly: ExportEffect].
	public abstract class Effect
	{
		public Element Element { get; internal set; }
		public bool IsAttached { get; private set; }
		public string ResolveId { get; internal set; }

		protected abstract void OnAttached();
		protected abstract void OnDetached();

		// Called by the platform when the element's native view exists / goes away.
		public virtual void SendAttached()
		{
			if (IsAttached)
				return;
			OnAttached();
			IsAttached = true;
		}

		public virtual void SendDetached()
		{
			if (!IsAttached)
				return;
			OnDetached();
			IsAttached = false;
		}

		public static Effect Resolve(string name)
		{
			// Each call scans the attributes of every loaded assembly; Forms looks the name up
			// among effects registered at startup.
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				var group = assembly.GetCustomAttribute<ResolutionGroupNameAttribute>()?.ShortName;
				foreach (var export in assembly.GetCustomAttributes<ExportEffectAttribute>())
					if ((group == null ? export.Id : group + "." + export.Id) == name) {
						var effect = (Effect)Activator.CreateInstance(export.Type, true);
						effect.ResolveId = name;
						return effect;
					}
			}
			return new NullEffect();
		}

		sealed class NullEffect : Effect
		{
			protected override void OnAttached() { }
			protected override void OnDetached() { }
		}
	}

	public class RoutingEffect : Effect
	{
		protected RoutingEffect(string effectId)
		{
			Inner = Resolve(effectId);
		}

		public Effect Inner { get; }

		protected override void OnAttached() { }
		protected override void OnDetached() { }

		public override void SendAttached()
		{
			Inner.Element = Element;
			Inner.SendAttached();
			base.SendAttached();
		}

		public override void SendDetached()
		{
			Inner.SendDetached();
			base.SendDetached();
		}
	}

	public abstract class PlatformEffect<TContainer, TControl> : Effect where TContainer : class where TControl : class
	{
		/// <summary>
		/// Nothing in this stub assigns Container or Control or calls OnElementPropertyChanged; in
		/// Forms the platform sets both before OnAttached and forwards the element's property
		/// changes.
		/// </summary>
		public TContainer Container { get; protected set; }
		public TControl Control { get; protected set; }

		protected virtual void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args) { }
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResolutionGroupNameAttribute : Attribute
	{
		public ResolutionGroupNameAttribute(string name) { ShortName = name; }
		public string ShortName { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class ExportEffectAttribute : Attribute
	{
		public ExportEffectAttribute(Type effectType, string uniqueName)
		{
			Type = effectType;
			Id = uniqueName;
		}
		public Type Type { get; }
		public string Id { get; }
	}
}

namespace Xamarin.Forms.Internals
{
	public interface INameScope
	{
		object FindByName(string name);
		void RegisterName(string name, object scopedElement);
	}

	public class NameScope : INameScope
	{
		public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
		readonly Dictionary<string, object> names = new Dictionary<string, object>();

		public object FindByName(string name) => names.TryGetValue(name, out var value) ? value : null;

		public void RegisterName(string name, object scopedElement)
		{
			if (names.ContainsKey(name))
				throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
			names[name] = scopedElement;
		}

		public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
		public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
	}
}
