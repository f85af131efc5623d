/*
 * Carries a numeric result code and a message back from the case and upload calls, as a
 * serializable COM-visible class with a fixed Guid.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace DMTransferClient.DTO
{
    [Serializable]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D04107E1-3F6B-4D25-9522-F439AC07DD63")]
    public class LabSakResult
    {
        public int ResultCode { get; set; }
        public string ResultMessage { get; set; }

    }
}
