// Stands in for Mono.Android: Android.Text, Android.Text.Style and Android.Text.Method (spans, input types, filters).
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationPassword = 128,
    }

    [Flags]
    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    /// <summary>A string with spans laid over ranges of it.</summary>
    public class SpannableString : Java.Lang.Object, ICharSequence
    {
        private readonly string text;
        private readonly List<Java.Lang.Object> spans = new List<Java.Lang.Object>();

        public SpannableString(string source)
        {
            this.text = source ?? string.Empty;
        }

        public SpannableString(ICharSequence source)
            : this(source?.ToString())
        {
        }

        public int Length()
        {
            return this.text.Length;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Start, end and flags are dropped and only the span object is kept. Android records
            // the range and throws IndexOutOfBoundsException when the range lies outside the text.
            this.spans.Add(what);
        }

        public override string ToString()
        {
            return this.text;
        }
    }

    public class SpannableStringBuilder : SpannableString
    {
        public SpannableStringBuilder(string text)
            : base(text)
        {
        }
    }

    public class TextPaint : Paint
    {
    }

    /// <summary>Text layout; only its alignment names are used.</summary>
    public class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal = 0,
            AlignOpposite = 1,
            AlignCenter = 2,
        }
    }

    public interface IInputFilter
    {
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            this.Max = max;
        }

        public int Max { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(View widget);

        public virtual void UpdateDrawState(TextPaint ds)
        {
        }
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Color color)
        {
            this.ForegroundColor = color;
        }

        public Color ForegroundColor { get; }
    }

    public class StyleSpan : CharacterStyle
    {
        public StyleSpan(TypefaceStyle style)
        {
            this.Style = style;
        }

        public TypefaceStyle Style { get; }
    }

    public class AlignmentSpanStandard : Java.Lang.Object
    {
        /// <summary>
        /// The alignment is discarded here. Android's AlignmentSpan.Standard keeps it and returns
        /// it from GetAlignment.
        /// </summary>
        public AlignmentSpanStandard(Layout.Alignment align)
        {
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        private static readonly LinkMovementMethod SharedInstance = new LinkMovementMethod();

        public static IMovementMethod Instance => SharedInstance;
    }
}
