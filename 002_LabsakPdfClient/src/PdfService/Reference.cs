using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace LabsakPdfClient.PdfService
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="RemoteSimpleFileInfo", Namespace="http://tempuri.org/")]
    public partial class RemoteSimpleFileInfo
    {
        [DataMemberAttribute()]
        public string FileName { get; set; }
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="PdfService.IPdfService")]
    public interface IPdfService
    {
        [OperationContractAttribute(Action="http://tempuri.org/IPdfService/OrderPdfConversion", ReplyAction="http://tempuri.org/IPdfService/OrderPdfConversionResponse")]
        OrderResponse OrderPdfConversion(RemoteFileInfo request);

        [OperationContractAttribute(Action="http://tempuri.org/IPdfService/UploadMergeFile", ReplyAction="http://tempuri.org/IPdfService/UploadMergeFileResponse")]
        RemoteSimpleFileInfo1 UploadMergeFile(RemoteFileInfo request);

        [OperationContractAttribute(Action="http://tempuri.org/IPdfService/OrderPdfConversions", ReplyAction="http://tempuri.org/IPdfService/OrderPdfConversionsResponse")]
        OrderResponse OrderPdfConversions(PdfMergeJob request);
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RemoteFileInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class RemoteFileInfo
    {
        [MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int DocId;

        [MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string FileExtension;

        [MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string FileName;

        [MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public long Length;

        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Stream FileByteStream;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RemoteSimpleFileInfo", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class RemoteSimpleFileInfo1
    {
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string FileName;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="PdfMergeJob", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class PdfMergeJob
    {
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string Email;

        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string FileFriendlyName;

        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public RemoteSimpleFileInfo[] Fileinfos;

        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public bool SendEmail;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="OrderResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class OrderResponse
    {
        [MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public Guid OrderId;

        [MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string OrderMessage;

        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public byte[] PdfDocument;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class PdfServiceClient : ClientBase<IPdfService>, IPdfService
    {
        public PdfServiceClient()
        {
        }

        public OrderResponse OrderPdfConversion(RemoteFileInfo request)
        {
            return base.Channel.OrderPdfConversion(request);
        }

        public RemoteSimpleFileInfo1 UploadMergeFile(RemoteFileInfo request)
        {
            return base.Channel.UploadMergeFile(request);
        }

        public OrderResponse OrderPdfConversions(PdfMergeJob request)
        {
            return base.Channel.OrderPdfConversions(request);
        }
    }
}
