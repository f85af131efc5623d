/*
 * Defines the client's COM-facing operations: setup through Init and DMIsSetup, queue writing and
 * processing, case closing, reopening and writing, document upload, serie lookup, class-code
 * checks and two windows. InterfaceIsDual with a fixed Guid lets COM callers bind early or through
 * IDispatch.
 */
using System;
using System.Runtime.InteropServices;

namespace DMTransferClient
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("E154B5C8-6E53-485E-8113-CB332644CE03")]
    public interface IDMClient
    {
        bool Init(string LabSakConnectionString, string DocumentPath, int UserId, string Username);
        void TryPeekQue();
        void WriteToQue(DTO.QueItem queItem);
        void ReadAndProcessQue();
        void OpenSettingsWindow();
        DTO.LabSakResult ReopenCase(int AlistId, int ACaseId);
        DTO.LabSakResult CloseCase(int AlisteId, int ACaseId);
        DTO.LabSakResult UploadDocument(int docId, int arkivId);
        string GetLinkedDocumasterSerieId(int AListeId);
        void CheckColdCases();
        bool IsArchiveClassValid(string classKey, int AlisteId);
        void OpenConfirmProtocolWindow();
        DTO.LabSakResult WriteCase(int aCaseId, string admUnit);
        bool DMIsSetup();
    }
}
