// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): resource dictionaries, styles, visual states, OnPlatform and XAML attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	/// <summary>
	/// Resource lookup checks a dictionary's own entries and then its merged dictionaries, last
	/// added first. A style applies its BasedOn chain before its own setters, and only to
	/// properties not set locally. OnPlatform picks the first On entry naming
	/// Device.RuntimePlatform, then the obsolete Android/iOS values, then Default.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	public class ResourceDictionary : IDictionary<string, object>
	{
		readonly Dictionary<string, object> inner = new Dictionary<string, object>();

		public ICollection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

		public object this[string key]
		{
			get {
				if (TryGetValue(key, out var value))
					return value;
				throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
			}
			// This stub raises no change event here, unlike Xamarin.Forms, which notifies elements
			// that use the key as a dynamic resource.
			set => inner[key] = value;
		}

		public bool TryGetValue(string key, out object value)
		{
			if (inner.TryGetValue(key, out value))
				return true;
			foreach (var merged in MergedDictionaries.Reverse())
				if (merged.TryGetValue(key, out value))
					return true;
			return false;
		}

		public void Add(string key, object value) => inner.Add(key, value);
		/// <summary>
		/// A second implicit style for the same type silently replaces the first in this stub,
		/// unlike Xamarin.Forms, which throws ArgumentException for a duplicate key.
		/// </summary>
		public void Add(Style implicitStyle) => inner[implicitStyle.TargetType.FullName] = implicitStyle;
		public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);
		public bool ContainsKey(string key) => inner.ContainsKey(key);
		public bool Remove(string key) => inner.Remove(key);
		public void Clear() => inner.Clear();
		public int Count => inner.Count;
		public ICollection<string> Keys => inner.Keys;
		public ICollection<object> Values => inner.Values;
		bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;
		void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
		bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Contains(item);
		void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)inner).CopyTo(array, index);
		bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Remove(item);
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	[ContentProperty(nameof(Setters))]
	public sealed class Style
	{
		public Style(Type targetType) { TargetType = targetType; }

		public Type TargetType { get; }
		public Style BasedOn { get; set; }
		public bool ApplyToDerivedTypes { get; set; }
		public bool CanCascade { get; set; }
		public IList<Setter> Setters { get; } = new List<Setter>();

		// Style values stay below local values and bindings.
		internal void ApplyTo(BindableObject target)
		{
			BasedOn?.ApplyTo(target);
			foreach (var setter in Setters)
				if (setter.Property != null && !target.IsLocallySet(setter.Property))
					target.SetValueCore(setter.Property, setter.Value, BindableObject.SetFlags.FromStyle);
		}
	}

	[ContentProperty(nameof(Value))]
	public sealed class Setter
	{
		public BindableProperty Property { get; set; }
		public object Value { get; set; }
		public string TargetName { get; set; }
	}

	public static class VisualStateManager
	{
		public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups",
			typeof(VisualStateGroupList), typeof(VisualElement), null, defaultValueCreator: b => new VisualStateGroupList());

		public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement)
			=> (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);

		public static void SetVisualStateGroups(VisualElement visualElement, VisualStateGroupList value)
			=> visualElement.SetValue(VisualStateGroupsProperty, value);
	}

	public class VisualStateGroupList : Collection<VisualStateGroup> { }

	[ContentProperty(nameof(States))]
	public sealed class VisualStateGroup
	{
		public string Name { get; set; }
		public Type TargetType { get; set; }
		public IList<VisualState> States { get; } = new List<VisualState>();
	}

	[ContentProperty(nameof(Setters))]
	public sealed class VisualState
	{
		public string Name { get; set; }
		public Type TargetType { get; set; }
		public IList<Setter> Setters { get; } = new List<Setter>();
	}

	public class On
	{
		public IList<string> Platform { get; set; }
		public object Value { get; set; }
	}

	[ContentProperty(nameof(Platforms))]
	public class OnPlatform<T>
	{
		T android, ios;
		bool hasAndroid, hasIOS;

		public T Default { get; set; }
		public IList<On> Platforms { get; } = new List<On>();

		[Obsolete("Use On elements")]
		public T Android { get => android; set { android = value; hasAndroid = true; } }

		[Obsolete("Use On elements")]
		public T iOS { get => ios; set { ios = value; hasIOS = true; } }

		public static implicit operator T(OnPlatform<T> onPlatform)
		{
			foreach (var on in onPlatform.Platforms)
				if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform))
					return (T)ValueConversion.Convert(on.Value, typeof(T));
			if (Device.RuntimePlatform == Device.Android && onPlatform.hasAndroid)
				return onPlatform.android;
			if (Device.RuntimePlatform == Device.iOS && onPlatform.hasIOS)
				return onPlatform.ios;
			return onPlatform.Default;
		}
	}
}

namespace Xamarin.Forms.Xaml
{
	[Flags]
	public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
	public sealed class XamlCompilationAttribute : Attribute
	{
		public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
		public XamlCompilationOptions XamlCompilationOptions { get; set; }
	}

	public class XamlParseException : Exception
	{
		public XamlParseException(string message, System.Xml.IXmlLineInfo xmlInfo, Exception innerException = null)
			: base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
		{
			XmlInfo = xmlInfo;
		}
		public System.Xml.IXmlLineInfo XmlInfo { get; }
	}
}
