namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    using Newtonsoft.Json;

    /// <summary>
    /// A content block of a page. Two widgets are equal when they are of the same type and carry
    /// the same content, so a reloaded page whose content did not change keeps what its widgets
    /// already show.
    /// </summary>
    public class Widget
    {
        public string Id { get; set; }

        /// <summary>
        /// Set by the screen to make the widget reload its data; not part of the content.
        /// </summary>
        [JsonIgnore]
        public bool ShouldForceLoadData { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Widget other
                && other.GetType() == GetType()
                && JsonConvert.SerializeObject(other) == JsonConvert.SerializeObject(this);
        }

        public override int GetHashCode()
        {
            return JsonConvert.SerializeObject(this).GetHashCode();
        }
    }
}
