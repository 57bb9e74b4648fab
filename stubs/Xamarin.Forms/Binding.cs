// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): bindings, value converters and the binding expression that follows a path.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class BindingBase
	{
		public BindingMode Mode { get; set; }
		public string StringFormat { get; set; }
		public object FallbackValue { get; set; }
		public object TargetNullValue { get; set; }
	}

	public sealed class Binding : BindingBase
	{
		public const string SelfPath = ".";

		public Binding() { }

		/// <summary>
		/// A null or blank path is accepted in this stub and binds to the source itself, unlike
		/// Xamarin.Forms, whose constructor throws ArgumentNullException for null and
		/// ArgumentException for a blank path.
		/// </summary>
		public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
			object converterParameter = null, string stringFormat = null, object source = null)
		{
			Path = path;
			Mode = mode;
			Converter = converter;
			ConverterParameter = converterParameter;
			StringFormat = stringFormat;
			Source = source;
		}

		/// <summary>
		/// These setters can be changed at any time in this stub, unlike Xamarin.Forms, which
		/// throws InvalidOperationException when a binding is changed while it is applied.
		/// </summary>
		public string Path { get; set; }
		public IValueConverter Converter { get; set; }
		public object ConverterParameter { get; set; }
		public object Source { get; set; }
	}

	// One binding applied to one target property: reads along the path, listens to INotifyPropertyChanged at every step,
	// and writes back for TwoWay / OneWayToSource.
	sealed class BindingExpression
	{
		public readonly Binding Binding;
		readonly BindableObject target;
		readonly BindableProperty property;
		readonly string[] parts;
		readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> subscriptions = new();
		object source;
		bool applied;

		public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
		{
			Binding = binding;
			this.target = target;
			this.property = property;
			var path = (binding.Path ?? "").Trim();
			// Paths are split only on dots, and FindProperty skips indexed properties, so indexer
			// steps such as Items[0] never resolve in this stub, unlike Xamarin.Forms, which
			// supports indexers in binding paths.
			parts = path == "" || path == Binding.SelfPath ? new string[0]
				: path.Split('.').Select(p => p.Trim()).Where(p => p != "").ToArray();
		}

		public BindingMode Mode => Binding.Mode == BindingMode.Default ? property.DefaultBindingMode : Binding.Mode;

		public void Apply(object context)
		{
			lock (this) {
				source = Binding.Source ?? context;
				applied = true;
				Subscribe();
			}
			if (Mode == BindingMode.OneWayToSource)
				UpdateSource();
			else
				UpdateTarget();
		}

		public void Unapply()
		{
			lock (this) {
				applied = false;
				Unsubscribe();
			}
		}

		void Unsubscribe()
		{
			foreach (var (obj, handler) in subscriptions)
				obj.PropertyChanged -= handler;
			subscriptions.Clear();
		}

		void Subscribe()
		{
			Unsubscribe();
			if (Mode == BindingMode.OneTime || Mode == BindingMode.OneWayToSource)
				return;
			object current = source;
			var weak = new WeakReference<BindingExpression>(this);
			for (int i = 0; i < parts.Length && current != null; i++) {
				if (current is INotifyPropertyChanged notifier) {
					var name = parts[i];
					// the source holds the expression weakly, so long-lived sources (singletons) do not keep pages alive
					PropertyChangedEventHandler handler = null;
					handler = (s, e) => {
						if (!weak.TryGetTarget(out var expression))
							notifier.PropertyChanged -= handler;
						else if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
							expression.SourceChanged();
					};
					notifier.PropertyChanged += handler;
					subscriptions.Add((notifier, handler));
				}
				if (!TryRead(current, parts[i], out current))
					break;
			}
		}

		void SourceChanged()
		{
			lock (this) {
				if (!applied)
					return;
				Subscribe();
			}
			UpdateTarget();
		}

		static PropertyInfo FindProperty(object obj, string name)
		{
			for (var type = obj.GetType(); type != null; type = type.BaseType) {
				var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (prop != null && prop.GetIndexParameters().Length == 0)
					return prop;
			}
			return null;
		}

		static bool TryRead(object obj, string name, out object value)
		{
			value = null;
			var prop = obj == null ? null : FindProperty(obj, name);
			if (prop == null || !prop.CanRead)
				return false;
			value = prop.GetValue(obj);
			return true;
		}

		void UpdateTarget()
		{
			if (Mode == BindingMode.OneWayToSource)
				return;
			object value;
			bool ok;
			lock (this) {
				if (!applied)
					return;
				value = source;
				ok = true;
				for (int i = 0; ok && i < parts.Length; i++)
					ok = value != null && TryRead(value, parts[i], out value);
			}
			if (!ok)
				value = Binding.FallbackValue ?? property.DefaultValue;
			else {
				if (Binding.Converter != null)
					value = Binding.Converter.Convert(value, property.ReturnType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
				if (value == null && Binding.TargetNullValue != null)
					value = Binding.TargetNullValue;
				else if (Binding.StringFormat != null && value != null)
					value = string.Format(Binding.StringFormat, value);
				if (!ValueConversion.TryConvert(value, property.ReturnType, out value))
					value = Binding.FallbackValue ?? property.DefaultValue;
			}
			target.SetValueCore(property, value, BindableObject.SetFlags.FromBinding);
		}

		public void UpdateSource()
		{
			if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource)
				return;
			object owner;
			lock (this) {
				if (!applied || parts.Length == 0)
					return;
				owner = source;
				for (int i = 0; owner != null && i < parts.Length - 1; i++)
					if (!TryRead(owner, parts[i], out owner))
						return;
			}
			if (owner == null)
				return;
			var prop = FindProperty(owner, parts[parts.Length - 1]);
			if (prop == null || !prop.CanWrite)
				return;
			object value = target.GetValue(property);
			if (Binding.Converter != null)
				value = Binding.Converter.ConvertBack(value, prop.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
			if (!ValueConversion.TryConvert(value, prop.PropertyType, out value))
				return;
			prop.SetValue(owner, value);
		}
	}
}

namespace Xamarin.Forms.Internals
{
	// Converts values to a property's type: assignable values, implicit operators, strings and numbers.
	static class ValueConversion
	{
		public static object Convert(object value, Type type) => TryConvert(value, type, out var result) ? result
			: throw new InvalidCastException($"Cannot convert '{value}' ({value?.GetType().Name}) to {type.Name}");

		public static bool TryConvert(object value, Type type, out object result)
		{
			result = value;
			if (value == null) {
				if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
					result = Activator.CreateInstance(type);
				return true;
			}
			if (type.IsInstanceOfType(value))
				return true;
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsInstanceOfType(value))
				return true;
			var implicitOp = FindImplicit(value.GetType(), value.GetType(), target) ?? FindImplicit(target, value.GetType(), target);
			if (implicitOp != null) {
				result = implicitOp.Invoke(null, new[] { value });
				return true;
			}
			if (target == typeof(string)) {
				result = value.ToString();
				return true;
			}
			try {
				if (value is string text) {
					if (target.IsEnum) {
						result = Enum.Parse(target, text, true);
						return true;
					}
					if (text.EndsWith(".") && (target == typeof(double) || target == typeof(float) || target == typeof(decimal)))
						return false;
					if (target == typeof(DateTime)) {
						result = DateTime.Parse(text, CultureInfo.InvariantCulture);
						return true;
					}
				}
				if (target.IsEnum) {
					result = Enum.ToObject(target, value);
					return true;
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) {
					result = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException) {
			}
			result = value;
			return false;
		}

		static MethodInfo FindImplicit(Type owner, Type from, Type to)
		{
			foreach (var m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
				if (m.Name != "op_Implicit" || m.ReturnType != to)
					continue;
				var p = m.GetParameters();
				if (p.Length == 1 && p[0].ParameterType.IsAssignableFrom(from))
					return m;
			}
			return null;
		}
	}
}
