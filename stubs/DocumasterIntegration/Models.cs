// Stand-in for the plain types of the DocumasterIntegration library that DMTransferClient uses:
// an archive series, a document to send, a queue row, and the notifier handed to the wrapper and
// the queue handler.
using System;

namespace DocumasterIntegration
{
    /// <summary>An archive series, as the archive web service lists it.</summary>
    public class DocumasterSerie
    {
        public long Id { get; set; }
        public string Title { get; set; }
    }

    /// <summary>A document of tbDokumenter to be sent to a series.</summary>
    public class Document
    {
        public Guid DocumasterQueId { get; set; }
        public int AlisteId { get; set; }
        public int DokId { get; set; }
        public int CreatedByUserId { get; set; }
        public DateTime QueDate { get; set; }
        public long DocumasterSerieId { get; set; }
    }

    /// <summary>A row of the DocumasterQue table.</summary>
    public class DocumentRow : Document
    {
        public string RowInfo { get; set; }
    }

    /// <summary>
    /// DMClient makes one and hands it on; the wrapper and queue handler here report through log4net
    /// (the Log4Net table that the log viewer reads), so it carries nothing.
    /// </summary>
    public class Notifier
    {
    }
}
