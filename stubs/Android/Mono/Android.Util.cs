// Stands in for Mono.Android: Android.Util (attribute sets and display metrics).
using System.Xml.Linq;

namespace Android.Util
{
    /// <summary>The XML attributes a view is inflated with.</summary>
    public interface IAttributeSet
    {
    }

    /// <summary>The attributes of one layout element, as LayoutInflater hands them to a view's constructor.</summary>
    internal sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly XElement element;

        public XmlAttributeSet(XElement element)
        {
            this.element = element;
        }

        /// <summary>The value of the attribute with this local name (any namespace), or null.</summary>
        public string GetValue(string name)
        {
            foreach (var attribute in this.element.Attributes())
            {
                if (attribute.Name.LocalName == name)
                {
                    return attribute.Value;
                }
            }

            return null;
        }
    }

    /// <summary>The metrics of a 1080x1920 phone screen at density 2.625 (420 dpi).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
            this.WidthPixels = 1080;
            this.HeightPixels = 1920;
            this.Density = 2.625f;
        }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}
