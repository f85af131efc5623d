using System;

namespace LabsakPdfClient
{
    /// <summary>
    /// One row of the user's queue as the main window lists it.
    /// </summary>
    public class QueData
    {
        public string Filename { get; set; }
        public int DocId { get; set; }
        public DateTime DateAdded { get; set; }
    }
}
