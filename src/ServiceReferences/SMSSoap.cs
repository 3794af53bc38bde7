namespace ServiceReferences;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://GaldeRel.no/WebServices", ConfigurationName="ServiceReferences.SMSSoap")]
public interface SMSSoap
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://GaldeRel.no/WebServices/CheckCount", ReplyAction="*")]
    System.Threading.Tasks.Task<CheckCountResponse> CheckCountAsync(CheckCountRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://GaldeRel.no/WebServices/MakePayment", ReplyAction="*")]
    System.Threading.Tasks.Task<MakePaymentResponse> MakePaymentAsync(MakePaymentRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://GaldeRel.no/WebServices/GetValidRegex", ReplyAction="*")]
    System.Threading.Tasks.Task<GetValidRegexResponse> GetValidRegexAsync(GetValidRegexRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://GaldeRel.no/WebServices/Send", ReplyAction="*")]
    System.Threading.Tasks.Task<SendResponse> SendAsync(SendRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://GaldeRel.no/WebServices/CheckBatchStatus", ReplyAction="*")]
    System.Threading.Tasks.Task<CheckBatchStatusResponse> CheckBatchStatusAsync(CheckBatchStatusRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://GaldeRel.no/WebServices/SendV2", ReplyAction="*")]
    System.Threading.Tasks.Task<SendV2Response> SendV2Async(SendV2Request request);
}
