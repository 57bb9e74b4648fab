// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml): the runtime XAML loader that builds the element tree from a page's embedded .xaml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
	public static class Extensions
	{
		// Finds the XAML whose x:Class is callingType among callingType.Assembly's *.xaml resources and builds it onto view.
		public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
		{
			XamlLoader.Load(view, XamlLoader.FindXaml(callingType));
			return view;
		}
	}

	sealed class XamlLoader
	{
		const string FormsNs = "http://xamarin.com/schemas/2014/forms";
		static readonly string[] XNs = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };
		static readonly string[] IgnoredNs = { "http://xamarin.com/schemas/2014/forms/design", "http://schemas.openxmlformats.org/markup-compatibility/2006" };
		static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type> {
			["String"] = typeof(string), ["Double"] = typeof(double), ["Int32"] = typeof(int), ["Boolean"] = typeof(bool),
			["Object"] = typeof(object), ["Single"] = typeof(float), ["Int64"] = typeof(long), ["Byte"] = typeof(byte),
			["Char"] = typeof(char), ["Decimal"] = typeof(decimal), ["DateTime"] = typeof(DateTime), ["TimeSpan"] = typeof(TimeSpan), ["Uri"] = typeof(Uri),
		};
		static readonly Dictionary<Assembly, Dictionary<string, string>> xamlByClass = new Dictionary<Assembly, Dictionary<string, string>>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		readonly object root;
		readonly List<object> stack;          // objects being built, outermost first (resource lookups, setter targets)
		readonly List<NameScope> scopes;       // innermost first (x:Reference)

		XamlLoader(object root, List<object> stack, List<NameScope> scopes)
		{
			this.root = root;
			this.stack = stack;
			this.scopes = scopes;
		}

		/// <summary>
		/// Xamarin.Forms finds a type's XAML through its XamlResourceId assembly attributes rather
		/// than by parsing every .xaml resource and matching x:Class as done here.
		/// </summary>
		public static string FindXaml(Type callingType)
		{
			var assembly = callingType.Assembly;
			lock (xamlByClass) {
				if (!xamlByClass.TryGetValue(assembly, out var map)) {
					xamlByClass[assembly] = map = new Dictionary<string, string>();
					foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))) {
						using var reader = new StreamReader(assembly.GetManifestResourceStream(name));
						var text = reader.ReadToEnd();
						var cls = XDocument.Parse(text).Root?.Attributes().FirstOrDefault(a => a.Name.LocalName == "Class" && XNs.Contains(a.Name.NamespaceName))?.Value;
						if (cls != null && !map.ContainsKey(cls))
							map[cls] = text;
					}
				}
				if (map.TryGetValue(callingType.FullName, out var xaml))
					return xaml;
			}
			throw new XamlParseException($"No embedded XAML resource with x:Class=\"{callingType.FullName}\" in {assembly.GetName().Name}", null);
		}

		public static void Load(object view, string xaml)
		{
			var document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
			var scope = new NameScope();
			if (view is BindableObject bindable)
				NameScope.SetNameScope(bindable, scope);
			new XamlLoader(view, new List<object>(), new List<NameScope> { scope }).Populate(view, document.Root);
		}

		static XamlParseException Error(XObject node, string message, Exception inner = null) => new XamlParseException(message, node, inner);

		// ---- objects -------------------------------------------------------------------------------------------------

		object CreateObject(XElement element)
		{
			var type = ResolveType(element.Name, element);
			if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value) && ContentPropertyName(type) == null)
				return ConvertText(element.Value.Trim(), type, null, null, element);
			if (type == typeof(string))
				return element.Value;
			object obj;
			try {
				// Only a parameterless constructor (or the Style TargetType) is used: x:Arguments
				// and x:FactoryMethod, which Xamarin.Forms honours, fall among the x: attributes
				// that Populate skips.
				if (type == typeof(Style))
					obj = new Style(ResolveTypeName(element.Attribute("TargetType")?.Value ?? throw Error(element, "Style needs a TargetType"), element));
				else
					obj = Activator.CreateInstance(type);
			}
			catch (TargetInvocationException e) when (e.InnerException != null) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			Populate(obj, element);
			return obj;
		}

		void Populate(object obj, XElement element)
		{
			stack.Add(obj);
			try {
				var name = XAttr(element, "Name");
				if (name != null) {
					if (obj is VisualStateGroup group)
						group.Name = name;
					else if (obj is VisualState state)
						state.Name = name;
					else {
						scopes[0].RegisterName(name, obj);
						if (obj is Element e && e.StyleId == null)
							e.StyleId = name;
					}
				}
				if (obj is Setter setter)
					PopulateSetter(setter, element);
				foreach (var attribute in element.Attributes()) {
					if (attribute.IsNamespaceDeclaration || XNs.Contains(attribute.Name.NamespaceName) || IgnoredNs.Contains(attribute.Name.NamespaceName))
						continue;
					if (obj is Setter || obj is Style && attribute.Name.LocalName == "TargetType")
						continue;
					var local = attribute.Name.LocalName;
					try {
						if (local.Contains('.')) {
							var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
							var dot = local.LastIndexOf('.');
							SetAttached((BindableObject)obj, ResolveType(ns + local.Substring(0, dot), element), local.Substring(dot + 1), Evaluate(attribute.Value, element), element);
						}
						else if (obj.GetType().GetEvent(local) is EventInfo evt)
							WireEvent(obj, evt, attribute.Value, attribute);
						else
							SetMember(obj, local, Evaluate(attribute.Value, element), element);
					}
					catch (TargetInvocationException e) when (e.InnerException != null) {
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					catch (Exception e) when (!(e is XamlParseException)) {
						throw Error(attribute, $"Cannot set {local}=\"{attribute.Value}\" on {obj.GetType().Name}: {e.Message}", e);
					}
				}

				var content = new List<XElement>();
				foreach (var child in element.Elements()) {
					if (child.Name.LocalName.Contains('.'))
						SetPropertyElement(obj, child);
					else
						content.Add(child);
				}
				if (obj is DataTemplate template) {
					if (content.Count > 0)
						template.LoadTemplate = TemplateFactory(content[0]);
				}
				else if (content.Count > 0) {
					var contentProperty = ContentPropertyName(obj.GetType());
					if (contentProperty != null)
						SetContent(obj, contentProperty, content, element);
					else
						foreach (var child in content)
							AddToCollection(obj, child, CreateObject(child));
				}
				else if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value) && ContentPropertyName(obj.GetType()) is string textProperty)
					SetMember(obj, textProperty, element.Value.Trim(), element);
			}
			finally {
				stack.RemoveAt(stack.Count - 1);
			}
		}

		// A DataTemplate builds its content anew each time, in a name scope of its own nested in the page's.
		Func<object> TemplateFactory(XElement content)
		{
			var outerStack = stack.ToList();
			var outerScopes = scopes.ToList();
			return () => {
				var scope = new NameScope();
				var loader = new XamlLoader(root, outerStack.ToList(), new[] { scope }.Concat(outerScopes).ToList());
				var result = loader.CreateObject(content);
				if (result is BindableObject bindable)
					NameScope.SetNameScope(bindable, scope);
				return result;
			};
		}

		static string XAttr(XElement element, string name)
			=> element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && XNs.Contains(a.Name.NamespaceName))?.Value;

		static string ContentPropertyName(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

		void SetPropertyElement(object obj, XElement propertyElement)
		{
			var local = propertyElement.Name.LocalName;
			var dot = local.LastIndexOf('.');
			var name = local.Substring(dot + 1);
			if (FindProperty(obj.GetType(), name) == null && FindBindableProperty(obj.GetType(), name) == null) {
				var owner = ResolveType(propertyElement.Name.Namespace + local.Substring(0, dot), propertyElement);
				var valueElement = propertyElement.Elements().FirstOrDefault();
				SetAttached((BindableObject)obj, owner, name, valueElement != null ? CreateObject(valueElement) : propertyElement.Value, propertyElement);
				return;
			}
			var children = propertyElement.Elements().ToList();
			if (children.Count == 0)
				SetMember(obj, name, propertyElement.Value, propertyElement);
			else
				SetContent(obj, name, children, propertyElement);
		}

		// Sets a property from child elements: one assignable object is set, anything else is added to the collection it holds.
		void SetContent(object obj, string name, List<XElement> children, XElement context)
		{
			var prop = FindProperty(obj.GetType(), name);
			var bp = FindBindableProperty(obj.GetType(), name);
			var propertyType = prop?.PropertyType ?? bp?.ReturnType ?? typeof(object);
			foreach (var child in children) {
				var value = CreateObject(child);
				if (children.Count == 1 && (value == null || propertyType.IsInstanceOfType(value) || propertyType != typeof(string) && ValueConversion.TryConvert(value, propertyType, out _))
					&& (prop == null || prop.CanWrite || bp != null)) {
					SetMember(obj, name, value, child);
					return;
				}
				var collection = prop != null ? prop.GetValue(obj) : bp != null ? ((BindableObject)obj).GetValue(bp) : null;
				if (collection == null)
					throw Error(child, $"Cannot add {value?.GetType().Name} to {obj.GetType().Name}.{name}");
				AddToCollection(collection, child, value);
			}
		}

		void AddToCollection(object collection, XElement element, object value)
		{
			if (collection is ResourceDictionary dictionary) {
				var key = XAttr(element, "Key");
				if (key != null)
					dictionary.Add(key, value);
				else if (value is Style style)
					dictionary.Add(style);
				else if (value is ResourceDictionary merged)
					dictionary.Add(merged);
				else
					throw Error(element, "Resources need an x:Key");
			}
			else if (collection is IList list)
				list.Add(value);
			else {
				var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
					&& m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
				if (add == null)
					throw Error(element, $"Cannot add {value?.GetType().Name} to {collection.GetType().Name}");
				add.Invoke(collection, new[] { value });
			}
		}

		void PopulateSetter(Setter setter, XElement element)
		{
			var propertyName = element.Attribute("Property")?.Value;
			if (propertyName != null) {
				if (propertyName.Contains('.')) {
					var dot = propertyName.LastIndexOf('.');
					setter.Property = FindBindableProperty(ResolveTypeName(propertyName.Substring(0, dot), element), propertyName.Substring(dot + 1));
				}
				else {
					var target = stack.AsEnumerable().Reverse().Select(o => o is Style s ? s.TargetType : o is VisualElement ? o.GetType() : null).FirstOrDefault(t => t != null);
					setter.Property = target == null ? null : FindBindableProperty(target, propertyName);
				}
			}
			var valueText = element.Attribute("Value")?.Value;
			if (valueText == null)
				return;
			var value = Evaluate(valueText, element);
			if (setter.Property != null)
				value = ConvertValue(value, setter.Property.ReturnType, setter.Property.PropertyName, setter.Property.DeclaringType, element);
			setter.Value = value;
		}

		// ---- members -------------------------------------------------------------------------------------------------

		static PropertyInfo FindProperty(Type type, string name)
		{
			for (; type != null; type = type.BaseType) {
				var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (prop != null && prop.GetIndexParameters().Length == 0)
					return prop;
			}
			return null;
		}

		static BindableProperty FindBindableProperty(Type type, string name)
			=> type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

		void SetMember(object obj, string name, object value, XElement context)
		{
			var type = obj.GetType();
			var bp = FindBindableProperty(type, name);
			if (value is BindingBase binding) {
				if (bp == null)
					throw Error(context, $"No bindable property {name} on {type.Name}");
				((BindableObject)obj).SetBinding(bp, binding);
				return;
			}
			var prop = FindProperty(type, name);
			if (prop != null && prop.CanWrite)
				prop.SetValue(obj, ConvertValue(value, prop.PropertyType, name, type, context));
			else if (bp != null)
				((BindableObject)obj).SetValue(bp, ConvertValue(value, bp.ReturnType, name, type, context));
			else
				throw Error(context, $"Cannot assign property \"{name}\": it does not exist on {type.Name} or is not assignable");
		}

		void SetAttached(BindableObject target, Type owner, string name, object value, XElement context)
		{
			var bp = FindBindableProperty(owner, name);
			if (value is BindingBase binding && bp != null)
				target.SetBinding(bp, binding);
			else if (bp != null)
				target.SetValue(bp, ConvertValue(value, bp.ReturnType, name, owner, context));
			else {
				var set = owner.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2)
					?? throw Error(context, $"No attached property {owner.Name}.{name}");
				set.Invoke(null, new[] { target, ConvertValue(value, set.GetParameters()[1].ParameterType, name, owner, context) });
			}
		}

		void WireEvent(object obj, EventInfo evt, string handlerName, XObject context)
		{
			MethodInfo method = null;
			for (var type = root.GetType(); type != null && method == null; type = type.BaseType)
				method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == handlerName && m.GetParameters().Length == 2);
			if (method == null)
				throw Error(context, $"No method {handlerName} with correct signature found on type {root.GetType()}");
			evt.AddEventHandler(obj, method.IsStatic ? Delegate.CreateDelegate(evt.EventHandlerType, method)
				: Delegate.CreateDelegate(evt.EventHandlerType, root, method));
		}

		// ---- value conversion ----------------------------------------------------------------------------------------

		object ConvertValue(object value, Type type, string propertyName, Type ownerType, XElement context)
		{
			if (value is string text)
				return ConvertText(text, type, propertyName, ownerType, context);
			if (ValueConversion.TryConvert(value, type, out var result))
				return result;
			throw Error(context, $"Cannot convert {value.GetType().Name} to {type.Name}");
		}

		object ConvertText(string text, Type type, string propertyName, Type ownerType, XElement context)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			var trimmed = text.Trim();
			var inv = CultureInfo.InvariantCulture;
			if (target == typeof(string) || target == typeof(object))
				return text;
			if (propertyName == "FontSize" && target == typeof(double) && !double.TryParse(trimmed, NumberStyles.Float, inv, out _))
				return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), trimmed, true), ownerType ?? typeof(Label));
			if (target.IsEnum)
				return Enum.Parse(target, trimmed.Replace('|', ','), true);
			if (target == typeof(bool))
				return bool.Parse(trimmed);
			if (target.IsPrimitive || target == typeof(decimal))
				return Convert.ChangeType(trimmed, target, inv);
			// Only #hex text and named static colors are read here; the Xamarin.Forms color
			// converter also accepts rgb(), rgba(), hsl() and hsla() forms.
			if (target == typeof(Color))
				return trimmed.StartsWith("#") ? Color.FromHex(trimmed) : StaticMember(typeof(Color), trimmed) ?? throw Error(context, $"Unknown color {trimmed}");
			if (target == typeof(Thickness)) {
				var p = trimmed.Split(',').Select(s => double.Parse(s, inv)).ToArray();
				return p.Length == 1 ? new Thickness(p[0]) : p.Length == 2 ? new Thickness(p[0], p[1]) : new Thickness(p[0], p[1], p[2], p[3]);
			}
			if (target == typeof(GridLength)) {
				if (trimmed.Equals("Auto", StringComparison.OrdinalIgnoreCase))
					return GridLength.Auto;
				if (trimmed.EndsWith("*"))
					return new GridLength(trimmed == "*" ? 1 : double.Parse(trimmed.TrimEnd('*'), inv), GridUnitType.Star);
				return new GridLength(double.Parse(trimmed, inv));
			}
			if (target == typeof(Type))
				return ResolveTypeName(trimmed, context);
			if (target == typeof(IVisual))
				return StaticMember(typeof(VisualMarker), trimmed) ?? throw Error(context, $"Unknown visual {trimmed}");
			// Any image text becomes a FileImageSource here, while Xamarin.Forms makes a
			// UriImageSource when the text is an absolute URI with a scheme other than file, such
			// as an https address.
			if (typeof(ImageSource).IsAssignableFrom(target))
				return new FileImageSource { File = trimmed };
			if (target.IsAssignableFrom(typeof(List<string>)))
				return trimmed.Split(',').Select(s => s.Trim()).ToList();
			if (target == typeof(DateTime))
				return DateTime.Parse(trimmed, inv);
			if (target == typeof(TimeSpan))
				return TimeSpan.Parse(trimmed, inv);
			if (StaticMember(target, trimmed) is object member && target.IsInstanceOfType(member))
				return member;
			if (ValueConversion.TryConvert(text, target, out var converted))
				return converted;
			throw Error(context, $"Cannot convert \"{text}\" to {target.Name}");
		}

		static object StaticMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
			var field = type.GetField(name, flags);
			if (field != null)
				return field.GetValue(null);
			return type.GetProperty(name, flags)?.GetValue(null);
		}

		// ---- types ---------------------------------------------------------------------------------------------------

		Type ResolveTypeName(string qualifiedName, XElement context)
		{
			var colon = qualifiedName.IndexOf(':');
			var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon))
				?? throw Error(context, $"Undeclared prefix in {qualifiedName}");
			return ResolveType(ns + qualifiedName.Substring(colon + 1), context);
		}

		Type ResolveType(XName name, XElement context)
		{
			var typeArguments = context.Name == name ? XAttr(context, "TypeArguments") : null;
			var args = typeArguments?.Split(',').Select(a => ResolveTypeName(a.Trim(), context)).ToArray() ?? new Type[0];
			var ns = name.NamespaceName;
			var local = name.LocalName + (args.Length > 0 ? "`" + args.Length : "");
			var key = ns + "|" + local;
			Type type;
			lock (typeCache)
				typeCache.TryGetValue(key, out type);
			if (type == null) {
				if (ns == FormsNs)
					type = typeof(Element).Assembly.GetType("Xamarin.Forms." + local);
				else if (XNs.Contains(ns))
					XTypes.TryGetValue(local, out type);
				else if (ns.StartsWith("clr-namespace:")) {
					var parts = ns.Substring("clr-namespace:".Length).Split(';');
					var assemblyName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring("assembly=".Length);
					type = CandidateAssemblies(assemblyName).Select(a => a.GetType(parts[0].Trim() + "." + local)).FirstOrDefault(t => t != null);
				}
				if (type == null)
					throw Error(context, $"Type {name.LocalName} not found in xmlns {ns}");
				lock (typeCache)
					typeCache[key] = type;
			}
			return args.Length > 0 ? type.MakeGenericType(args) : type;
		}

		IEnumerable<Assembly> CandidateAssemblies(string assemblyName)
		{
			var mine = typeof(Element).Assembly;
			if (assemblyName == null || assemblyName == mine.GetName().Name) {
				yield return root.GetType().Assembly;
				yield return mine;
				if (assemblyName != null)
					yield break;
			}
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (assemblyName == null || assembly.GetName().Name == assemblyName)
					yield return assembly;
			if (assemblyName != null) {
				Assembly loaded = null;
				try {
					loaded = Assembly.Load(new AssemblyName(assemblyName));
				}
				catch (IOException) {
				}
				if (loaded != null)
					yield return loaded;
			}
		}

		// ---- markup extensions ---------------------------------------------------------------------------------------

		object Evaluate(string text, XElement context)
		{
			if (text.StartsWith("{}"))
				return text.Substring(2);
			if (!text.StartsWith("{"))
				return text;
			int pos = 0;
			return ParseExtension(text, ref pos, context);
		}

		object ParseExtension(string text, ref int pos, XElement context)
		{
			pos++; // '{'
			int start = pos;
			while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && text[pos] != '}')
				pos++;
			var name = text.Substring(start, pos - start);
			var positional = new List<object>();
			var named = new Dictionary<string, object>();
			while (true) {
				while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == ','))
					pos++;
				if (pos >= text.Length)
					throw Error(context, $"Unterminated markup extension {text}");
				if (text[pos] == '}') {
					pos++;
					break;
				}
				string key = null;
				object value;
				if (text[pos] == '{')
					value = ParseExtension(text, ref pos, context);
				else {
					value = ReadToken(text, ref pos);
					if (pos < text.Length && text[pos] == '=') {
						pos++;
						key = ((string)value).Trim();
						while (pos < text.Length && char.IsWhiteSpace(text[pos]))
							pos++;
						value = pos < text.Length && text[pos] == '{' ? ParseExtension(text, ref pos, context) : ReadToken(text, ref pos).Trim();
					}
					else
						value = ((string)value).Trim();
				}
				if (key == null)
					positional.Add(value);
				else
					named[key] = value;
			}
			return ProvideValue(name, positional, named, context);
		}

		static string ReadToken(string text, ref int pos)
		{
			var result = new System.Text.StringBuilder();
			while (pos < text.Length && text[pos] != ',' && text[pos] != '}' && text[pos] != '=') {
				if (text[pos] == '\'') {
					int end = text.IndexOf('\'', pos + 1);
					result.Append(text, pos + 1, end - pos - 1);
					pos = end + 1;
					continue;
				}
				result.Append(text[pos++]);
			}
			return result.ToString();
		}

		object ProvideValue(string name, List<object> positional, Dictionary<string, object> named, XElement context)
		{
			object Arg(string key, int index = -1) => named.TryGetValue(key, out var v) ? v : index >= 0 && index < positional.Count ? positional[index] : null;
			var local = name.Substring(name.IndexOf(':') + 1);
			switch (local) {
				case "Binding":
					var binding = new Binding((string)Arg("Path", 0), source: Arg("Source"), converterParameter: Arg("ConverterParameter"),
						stringFormat: (string)Arg("StringFormat"), converter: (IValueConverter)Arg("Converter"));
					if (Arg("Mode") is string mode)
						binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode, true);
					binding.FallbackValue = Arg("FallbackValue");
					binding.TargetNullValue = Arg("TargetNullValue");
					return binding;
				case "StaticResource":
				// DynamicResource is resolved once, like StaticResource, so later changes to the
				// resource never reach the target; Xamarin.Forms keeps it linked through
				// SetDynamicResource.
				case "DynamicResource":
					var key = (string)Arg("Key", 0);
					return FindResource(key, out var resource) ? resource : throw Error(context, $"StaticResource not found for key {key}");
				case "Static":
					var member = (string)Arg("Member", 0);
					var dot = member.LastIndexOf('.');
					var type = ResolveTypeName(member.Substring(0, dot), context);
					const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
					var memberName = member.Substring(dot + 1);
					var field = type.GetField(memberName, flags);
					if (field != null)
						return field.GetValue(null);
					return (type.GetProperty(memberName, flags) ?? throw Error(context, $"No static member {member}")).GetValue(null);
				case "Reference":
					var referenced = (string)Arg("Name", 0);
					foreach (var scope in scopes)
						if (scope.FindByName(referenced) is object found)
							return found;
					throw Error(context, $"Can not find the object referenced by `{referenced}`");
				case "Null":
					return null;
				case "Type":
					return ResolveTypeName((string)Arg("TypeName", 0), context);
				// Any other extension, such as OnPlatform, OnIdiom, x:Array, TemplateBinding or a
				// custom IMarkupExtension, throws here, though Xamarin.Forms supports them.
				default:
					throw Error(context, $"Unknown markup extension {name}");
			}
		}

		bool FindResource(string key, out object value)
		{
			for (int i = stack.Count - 1; i >= 0; i--) {
				var resources = stack[i] is ResourceDictionary rd ? rd : stack[i] is VisualElement ve ? ve.ResourcesIfAny : stack[i] is Application app ? app.Resources : null;
				if (resources != null && resources.TryGetValue(key, out value))
					return true;
			}
			if (root is Element element)
				return element.TryGetResource(key, out value);
			value = null;
			return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
		}
	}
}
