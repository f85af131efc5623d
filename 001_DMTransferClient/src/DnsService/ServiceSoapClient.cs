using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace DMTransferClient.DnsService
{
    [DebuggerStepThroughAttribute()]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetServerAddress", WrapperNamespace="http://wsu.dnshost.example/ServerLookup/", IsWrapped=true)]
    public partial class GetServerAddressRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://wsu.dnshost.example/ServerLookup/", Order=0)]
        public string name;
        
        public GetServerAddressRequest()
        {
        }
        
        public GetServerAddressRequest(string name)
        {
            this.name = name;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetServerAddressResponse", WrapperNamespace="http://wsu.dnshost.example/ServerLookup/", IsWrapped=true)]
    public partial class GetServerAddressResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://wsu.dnshost.example/ServerLookup/", Order=0)]
        public string GetServerAddressResult;
        
        [MessageBodyMemberAttribute(Namespace="http://wsu.dnshost.example/ServerLookup/", Order=1)]
        public string error;
        
        public GetServerAddressResponse()
        {
        }
        
        public GetServerAddressResponse(string GetServerAddressResult, string error)
        {
            this.GetServerAddressResult = GetServerAddressResult;
            this.error = error;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceSoapClient : ClientBase<ServiceSoap>, ServiceSoap
    {
        public ServiceSoapClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        GetServerAddressResponse ServiceSoap.GetServerAddress(GetServerAddressRequest request)
        {
            return base.Channel.GetServerAddress(request);
        }
        
        public string GetServerAddress(string name, out string error)
        {
            GetServerAddressRequest inValue = new GetServerAddressRequest();
            inValue.name = name;
            GetServerAddressResponse retVal = ((ServiceSoap)(this)).GetServerAddress(inValue);
            error = retVal.error;
            return retVal.GetServerAddressResult;
        }
        
        public Task<GetServerAddressResponse> GetServerAddressAsync(GetServerAddressRequest request)
        {
            return base.Channel.GetServerAddressAsync(request);
        }
    }
}
