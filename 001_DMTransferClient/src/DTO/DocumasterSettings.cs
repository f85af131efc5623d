using System;

namespace DMTransferClient.DTO
{
    /// <summary>
    /// The archive settings in use: read from the web service, or from the local table when the
    /// service has none, and edited in the settings window.
    /// </summary>
    public class DocumasterSettings
    {
        public bool Activate { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Guid UserId { get; set; }
        public string ExternalSystem { get; set; }
        public string IdpServerUrl { get; set; }
    }
}
