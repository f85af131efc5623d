/*
 * Carries one queue entry, with ids, creating user, date, row version and row info, as a
 * serializable COM-visible class. The fixed Guid and AutoDual class interface give COM callers a
 * stable identity.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using DMTransferClient.DTO;

namespace DMTransferClient.DTO
{
    [Serializable]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C23ABEC5-37BC-4801-ABFE-49BEAE770E65")]
    public class QueItem
    {
        public string DocumasterQueId { get; set; }
        public int CreatedByUserId { get; set; }
        public DateTime QueDate { get; set; }
        public int AlisteId { get; set; }
        public int DokId { get; set; }
        public int RowVersion { get; set; }
        public string RowInfo { get; set; }
    }
}
