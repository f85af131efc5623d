using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DMTransferClient.DnsService
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://wsu.dnshost.example/ServerLookup/", ConfigurationName="DnsService.ServiceSoap")]
    public interface ServiceSoap
    {
        [OperationContractAttribute(Action="http://wsu.dnshost.example/ServerLookup/GetServerAddress", ReplyAction="*")]
        GetServerAddressResponse GetServerAddress(GetServerAddressRequest request);
        
        [OperationContractAttribute(Action="http://wsu.dnshost.example/ServerLookup/GetServerAddress", ReplyAction="*")]
        Task<GetServerAddressResponse> GetServerAddressAsync(GetServerAddressRequest request);
    }
}
