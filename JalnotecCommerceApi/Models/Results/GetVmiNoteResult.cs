namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of the notes of a VMI location, newest first.
    /// </summary>
    public class GetVmiNoteResult
    {
        public List<VmiNoteModel> VmiNotes { get; set; }

        public Pagination Pagination { get; set; }
    }
}
