// ------------------------------------------------------------------------------
//  The client of the SMS web service (SOAP 1.2), in the form svcutil generates, with the
//  messages of SendV2. Its operation is declared synchronously and run on the thread pool,
//  since Mono's System.ServiceModel cannot read the reply of a Task-returning operation.
//  The service's address is the SMSServiceUrl setting.
// ------------------------------------------------------------------------------

namespace ServiceReferences {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://GaldeRel.no/WebServices", ConfigurationName="ServiceReferences.SMSSoap")]
    public interface SMSSoapChannel {

        [System.ServiceModel.OperationContractAttribute(Action="http://GaldeRel.no/WebServices/SendV2", ReplyAction="*")]
        SendV2Response SendV2(SendV2Request request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public partial class SMSSoapClient : System.ServiceModel.ClientBase<SMSSoapChannel> {

        public enum EndpointConfiguration {
            SMSSoap,
            SMSSoap12,
        }

        public SMSSoapClient(EndpointConfiguration endpointConfiguration) :
                base(GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(DraleRel.Properties.Settings.Default.SMSServiceUrl)) {
        }

        public System.Threading.Tasks.Task<SendV2Response> SendV2Async(SendV2Request request) {
            return System.Threading.Tasks.Task.Run(() => Channel.SendV2(request));
        }

        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            var encoding = new System.ServiceModel.Channels.TextMessageEncodingBindingElement(
                endpointConfiguration == EndpointConfiguration.SMSSoap12
                    ? System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None)
                    : System.ServiceModel.Channels.MessageVersion.Soap11,
                System.Text.Encoding.UTF8);
            return new System.ServiceModel.Channels.CustomBinding(encoding, new System.ServiceModel.Channels.HttpTransportBindingElement());
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class SendV2Request {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendV2", Namespace="http://GaldeRel.no/WebServices", Order=0)]
        public SendV2RequestBody Body;

        public SendV2Request() {
        }

        public SendV2Request(SendV2RequestBody Body) {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://GaldeRel.no/WebServices")]
    public partial class SendV2RequestBody {

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string licenceNo;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string password;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public ArrayOfString recipients;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string message;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string sender;

        public SendV2RequestBody() {
        }

        public SendV2RequestBody(string licenceNo, string password, ArrayOfString recipients, string message, string sender) {
            this.licenceNo = licenceNo;
            this.password = password;
            this.recipients = recipients;
            this.message = message;
            this.sender = sender;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class SendV2Response {

        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendV2Response", Namespace="http://GaldeRel.no/WebServices", Order=0)]
        public SendV2ResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://GaldeRel.no/WebServices")]
    public partial class SendV2ResponseBody {

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public SendV2Result SendV2Result;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SendV2Result", Namespace="http://GaldeRel.no/WebServices")]
    public partial class SendV2Result {

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=0)]
        public SendV2ResultEnum Result { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int SMSCount { get; set; }
    }

    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfString", Namespace="http://GaldeRel.no/WebServices", ItemName="string")]
    public class ArrayOfString : System.Collections.Generic.List<string> {
    }

    // The other operations' messages, named by SMSSoap; DraleRel sends none of them.
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class CheckCountRequest { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class CheckCountResponse { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class MakePaymentRequest { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class MakePaymentResponse { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class GetValidRegexRequest { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class GetValidRegexResponse { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class SendRequest { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class SendResponse { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class CheckBatchStatusRequest { }
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)] public partial class CheckBatchStatusResponse { }
}
