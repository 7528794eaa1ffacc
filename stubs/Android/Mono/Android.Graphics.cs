// Stands in for Mono.Android: Android.Graphics and Android.Graphics.Drawables (colours, geometry, paint, drawables).
using System;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Transparent => new Color(0);

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        /// <summary>Parses #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the #RRGGBB and #AARRGGBB forms are accepted here. Android's parseColor also
            // accepts colour names such as "red" or "gray", which this stub rejects with
            // ArgumentException.
            if (string.IsNullOrEmpty(colorString) || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
            {
                throw new ArgumentException("Unknown color", nameof(colorString));
            }

            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (colorString.Length == 7)
            {
                value |= 0xFF000000;
            }

            return new Color(unchecked((int)value));
        }

        public override string ToString()
        {
            return "#" + ((uint)this.argb).ToString("X8", CultureInfo.InvariantCulture);
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width()
        {
            return this.Right - this.Left;
        }

        public int Height()
        {
            return this.Bottom - this.Top;
        }
    }

    public class Point : Java.Lang.Object
    {
        public Point(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public class Canvas : Java.Lang.Object
    {
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public bool UnderlineText { get; set; }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// SetColorFilter and SetAlpha are no-ops in this stub. Android applies the filter and the
        /// alpha when the drawable is drawn.
        /// </summary>
        public virtual void SetColorFilter(ColorFilter colorFilter)
        {
        }

        public virtual void SetAlpha(int alpha)
        {
        }
    }

    /// <summary>A drawable a layout names as a view's background; nothing is drawn.</summary>
    internal sealed class PlainDrawable : Drawable
    {
    }
}
