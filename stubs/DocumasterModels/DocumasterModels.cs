// Stand-in for the DocumasterModels library: the JSON bodies that DMTransferClient exchanges with the
// settings web service (and that the DocumasterIntegration stand-in reads from the archive web service).
using System;

namespace Quanefen.Acta.DocumasterModels
{
    /// <summary>One customer's archive settings as the web service keeps them.</summary>
    public class DMCustomerSettings
    {
        public Guid SsoId { get; set; }
        public bool IsActive { get; set; }
        public string DocumasterUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid UserId { get; set; }
        public string ExternalSystem { get; set; }
        public string IdpServerUrl { get; set; }
    }

    /// <summary>The envelope of every answer: the value, or the error the service met.</summary>
    public class DMServiceResponse<T>
    {
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public T ResponseValue { get; set; }
    }
}
