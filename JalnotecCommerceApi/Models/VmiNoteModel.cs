namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A note left at a VMI location, on one of its bins or on the location itself.
    /// </summary>
    public class VmiNoteModel
    {
        public Guid Id { get; set; }

        public Guid VmiLocationId { get; set; }

        public Guid? VmiBinId { get; set; }

        public string Note { get; set; }

        public string CreatedBy { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }
    }
}
