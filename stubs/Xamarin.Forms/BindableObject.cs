// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): bindable objects and bindable properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

	public sealed class BindableProperty
	{
		public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
		public delegate object CoerceValueDelegate(BindableObject bindable, object value);
		public delegate object CreateDefaultValueDelegate(BindableObject bindable);

		public string PropertyName { get; }
		public Type ReturnType { get; }
		public Type DeclaringType { get; }
		public object DefaultValue { get; }
		public BindingMode DefaultBindingMode { get; }
		/// <summary>
		/// Always false here, unlike Xamarin.Forms, where a property made by CreateReadOnly reports
		/// true and rejects SetValue.
		/// </summary>
		public bool IsReadOnly => false;
		internal BindingPropertyChangedDelegate PropertyChanged;
		internal BindingPropertyChangingDelegate PropertyChanging;
		internal ValidateValueDelegate ValidateValue;
		internal CoerceValueDelegate CoerceValue;
		internal CreateDefaultValueDelegate DefaultValueCreator;

		BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode)
		{
			PropertyName = name;
			ReturnType = returnType;
			DeclaringType = declaringType;
			if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
				defaultValue = Activator.CreateInstance(returnType);
			else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
				defaultValue = ValueConversion.Convert(defaultValue, returnType);
			DefaultValue = defaultValue;
			DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
		}

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
			BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
			BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode) {
				ValidateValue = validateValue, PropertyChanged = propertyChanged, PropertyChanging = propertyChanging,
				CoerceValue = coerceValue, DefaultValueCreator = defaultValueCreator
			};
		}

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
			BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
			BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
				propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
		}

		public override string ToString() => DeclaringType.Name + "." + PropertyName;
	}

	public abstract class BindableObject : INotifyPropertyChanged
	{
		[Flags]
		internal enum SetFlags { None = 0, ClearOneWay = 1, FromBinding = 2, FromStyle = 4, Inherited = 8 }

		sealed class Slot
		{
			public object Value;
			public bool HasValue, IsLocal;
			public BindingExpression Binding;
		}

		readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();

		public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
			typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextPropertyChanged());

		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangingEventHandler PropertyChanging;
		public event EventHandler BindingContextChanged;

		public object BindingContext
		{
			get => GetValue(BindingContextProperty);
			set => SetValue(BindingContextProperty, value);
		}

		Slot GetSlot(BindableProperty property, bool create)
		{
			lock (slots) {
				if (!slots.TryGetValue(property, out var slot) && create)
					slots[property] = slot = new Slot();
				return slot;
			}
		}

		public object GetValue(BindableProperty property)
		{
			var slot = GetSlot(property, false);
			if (slot != null && slot.HasValue)
				return slot.Value;
			if (property.DefaultValueCreator == null)
				return property.DefaultValue;
			slot = GetSlot(property, true);
			lock (slot) {
				if (!slot.HasValue) {
					slot.Value = property.DefaultValueCreator(this);
					slot.HasValue = true;
				}
				return slot.Value;
			}
		}

		public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, SetFlags.ClearOneWay);

		public bool IsSet(BindableProperty property) => GetSlot(property, false)?.HasValue == true;

		internal bool IsLocallySet(BindableProperty property)
		{
			var slot = GetSlot(property, false);
			return slot != null && (slot.IsLocal || slot.Binding != null);
		}

		public void ClearValue(BindableProperty property)
		{
			var slot = GetSlot(property, false);
			if (slot == null || !slot.HasValue)
				return;
			object old = slot.Value, value = property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue;
			slot.IsLocal = false;
			if (Equals(old, value)) {
				slot.HasValue = false;
				return;
			}
			property.PropertyChanging?.Invoke(this, old, value);
			OnPropertyChanging(property.PropertyName);
			slot.Value = value;
			slot.HasValue = false;
			property.PropertyChanged?.Invoke(this, old, value);
			OnPropertyChanged(property.PropertyName);
		}

		internal void SetValueCore(BindableProperty property, object value, SetFlags flags)
		{
			if (value != null && !property.ReturnType.IsInstanceOfType(value)) {
				if (!ValueConversion.TryConvert(value, property.ReturnType, out var converted))
					throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
				value = converted;
			}
			else if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
				value = property.DefaultValue;
			if (property.ValidateValue != null && !property.ValidateValue(this, value))
				throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
			if (property.CoerceValue != null)
				value = property.CoerceValue(this, value);

			var slot = GetSlot(property, true);
			var fromBinding = (flags & SetFlags.FromBinding) != 0;
			if ((flags & (SetFlags.FromStyle | SetFlags.Inherited)) == 0 && !fromBinding)
				slot.IsLocal = true;
			var binding = slot.Binding;
			if (binding != null && (flags & SetFlags.ClearOneWay) != 0 && (binding.Mode == BindingMode.OneWay || binding.Mode == BindingMode.OneTime)) {
				RemoveBinding(property);
				binding = null;
			}
			object old = slot.HasValue ? slot.Value : GetValue(property);
			bool same = property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value);
			if (same) {
				slot.Value = value;
				slot.HasValue = true;
				return;
			}
			property.PropertyChanging?.Invoke(this, old, value);
			OnPropertyChanging(property.PropertyName);
			slot.Value = value;
			slot.HasValue = true;
			property.PropertyChanged?.Invoke(this, old, value);
			if (binding != null && !fromBinding)
				binding.UpdateSource();
			OnPropertyChanged(property.PropertyName);
		}

		public void SetBinding(BindableProperty targetProperty, BindingBase binding)
		{
			if (targetProperty == null)
				throw new ArgumentNullException(nameof(targetProperty));
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));
			RemoveBinding(targetProperty);
			// The cast makes any BindingBase other than Binding fail with InvalidCastException,
			// whereas Xamarin.Forms also accepts other kinds such as MultiBinding.
			var expression = new BindingExpression((Binding)binding, this, targetProperty);
			GetSlot(targetProperty, true).Binding = expression;
			expression.Apply(BindingContext);
		}

		public void RemoveBinding(BindableProperty property)
		{
			var slot = GetSlot(property, false);
			if (slot?.Binding == null)
				return;
			slot.Binding.Unapply();
			slot.Binding = null;
		}

		internal BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding?.Binding;

		public static void SetInheritedBindingContext(BindableObject bindable, object value)
		{
			var slot = bindable.GetSlot(BindingContextProperty, false);
			// When BindingContext has its own binding this returns and the inherited value is
			// dropped; Xamarin.Forms instead makes that value the source of the binding.
			if (slot != null && (slot.IsLocal || slot.Binding != null))
				return;
			bindable.SetValueCore(BindingContextProperty, value, SetFlags.Inherited);
		}

		protected void ApplyBindings()
		{
			BindingExpression[] expressions;
			lock (slots) {
				var list = new List<BindingExpression>();
				// The BindingContext property's own binding is left out; the protected
				// ApplyBindings of Xamarin.Forms re-applies it as well.
				foreach (var pair in slots)
					if (pair.Value.Binding != null && pair.Key != BindingContextProperty)
						list.Add(pair.Value.Binding);
				expressions = list.ToArray();
			}
			var context = BindingContext;
			foreach (var expression in expressions)
				expression.Apply(context);
		}

		void BindingContextPropertyChanged()
		{
			ApplyBindings();
			OnBindingContextChanged();
		}

		protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
			=> PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
	}

	public static class BindableObjectExtensions
	{
		public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
			BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
			=> self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
	}
}
