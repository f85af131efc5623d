using System;
using System.IO;
using System.Security.Cryptography;

namespace LabsakPdfClient
{
    /// <summary>
    /// Checksum of a document's bytes, stored in tbPdfDocuments.Checksum to tell whether a
    /// document has changed since its newest pdf version.
    /// </summary>
    public static class FileChecksum
    {
        public static string GenerateChecksum(Stream stream)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
