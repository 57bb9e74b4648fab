// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): value types (Color, Thickness, LayoutOptions, GridLength, Rectangle) and enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public enum StackOrientation { Vertical, Horizontal }
	public enum TextAlignment { Start, Center, End }
	public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
	public enum GridUnitType { Absolute, Star, Auto }
	public enum LayoutAlignment { Start, Center, End, Fill }
	public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
	public enum SeparatorVisibility { Default, None }
	public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }

	public struct Color : IEquatable<Color>
	{
		readonly bool isDefault;

		public Color(double r, double g, double b, double a)
		{
			R = Clamp(r);
			G = Clamp(g);
			B = Clamp(b);
			A = Clamp(a);
			isDefault = false;
		}

		public Color(double r, double g, double b) : this(r, g, b, 1) { }

		Color(bool isDefault) : this(-1, -1, -1, -1) { this.isDefault = isDefault; R = G = B = A = -1; }

		static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }
		public bool IsDefault => isDefault;

		public static Color Default { get; } = new Color(true);
		public static readonly Color Transparent = new Color(1, 1, 1, 0);
		public static readonly Color Black = FromHex("#000000");
		public static readonly Color White = FromHex("#FFFFFF");
		public static readonly Color Red = FromHex("#FF0000");
		public static readonly Color Green = FromHex("#008000");
		public static readonly Color Blue = FromHex("#0000FF");
		public static readonly Color Yellow = FromHex("#FFFF00");
		public static readonly Color Orange = FromHex("#FFA500");
		public static readonly Color Gray = FromHex("#808080");
		public static readonly Color LightGray = FromHex("#D3D3D3");
		public static readonly Color DarkGray = FromHex("#A9A9A9");
		public static readonly Color Accent = FromHex("#FF3498DB");

		public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
		public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0, 1);
		public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
		public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

		// #RGB, #ARGB, #RRGGBB, #AARRGGBB (the '#' is optional).
		public static Color FromHex(string hex)
		{
			hex = (hex ?? "").Trim().TrimStart('#');
			if (hex.Length == 3 || hex.Length == 4)
				hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
				return Default;
			if (hex.Length == 6)
				v |= 0xFF000000;
			return FromRgba((int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF), (int)(v & 0xFF), (int)(v >> 24));
		}

		public string ToHex()
		{
			int c(double v) => (int)Math.Round(v * 255);
			return $"#{c(A):X2}{c(R):X2}{c(G):X2}{c(B):X2}";
		}

		public bool Equals(Color other) => isDefault == other.isDefault && R == other.R && G == other.G && B == other.B && A == other.A;
		public override bool Equals(object obj) => obj is Color other && Equals(other);
		public override int GetHashCode() => HashCode.Combine(R, G, B, A, isDefault);
		public static bool operator ==(Color a, Color b) => a.Equals(b);
		public static bool operator !=(Color a, Color b) => !a.Equals(b);
		/// <summary>
		/// Gives "Default" or the #AARRGGBB hex here; Xamarin.Forms prints a bracketed "[Color:
		/// ...]" text with the components and hue, saturation and luminosity.
		/// </summary>
		public override string ToString() => isDefault ? "Default" : ToHex();
	}

	public struct Thickness : IEquatable<Thickness>
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }

		public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
		public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
		public override bool Equals(object obj) => obj is Thickness o && Equals(o);
		public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
		public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
		public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
		public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
	}

	public struct LayoutOptions : IEquatable<LayoutOptions>
	{
		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			Alignment = alignment;
			Expands = expands;
		}

		public LayoutAlignment Alignment { get; set; }
		public bool Expands { get; set; }

		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

		public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
		public override bool Equals(object obj) => obj is LayoutOptions o && Equals(o);
		public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
		public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
	}

	public struct GridLength : IEquatable<GridLength>
	{
		public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
		public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

		public GridLength(double value) : this(value, GridUnitType.Absolute) { }

		public GridLength(double value, GridUnitType type)
		{
			if (value < 0 || double.IsNaN(value))
				throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
			Value = value;
			GridUnitType = type;
		}

		public double Value { get; }
		public GridUnitType GridUnitType { get; }
		public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
		public bool IsAuto => GridUnitType == GridUnitType.Auto;
		public bool IsStar => GridUnitType == GridUnitType.Star;

		public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
		public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
		public override bool Equals(object obj) => obj is GridLength o && Equals(o);
		public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
		public override string ToString() => IsAuto ? "Auto" : IsStar ? $"{Value.ToString(CultureInfo.InvariantCulture)}*" : Value.ToString(CultureInfo.InvariantCulture);
	}

	public struct Rectangle
	{
		public Rectangle(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public override string ToString() => $"{{X={X} Y={Y} Width={Width} Height={Height}}}";
	}
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
	public enum ToolbarPlacement { Default, Top, Bottom }

	public static class TabbedPage
	{
		public static readonly BindableProperty ToolbarPlacementProperty = BindableProperty.CreateAttached("ToolbarPlacement",
			typeof(ToolbarPlacement), typeof(TabbedPage), ToolbarPlacement.Top);

		public static ToolbarPlacement GetToolbarPlacement(BindableObject element) => (ToolbarPlacement)element.GetValue(ToolbarPlacementProperty);
		public static void SetToolbarPlacement(BindableObject element, ToolbarPlacement value) => element.SetValue(ToolbarPlacementProperty, value);
	}
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
	public enum LargeTitleDisplayMode { Automatic, Always, Never }
}
