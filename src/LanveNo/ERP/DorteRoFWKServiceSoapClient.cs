using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
namespace LanveNo.ERP
{
    #pragma warning disable 1591
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="ERP.DorteRoFWKServiceSoap")]
    public interface DorteRoFWKServiceSoap
    {
        [OperationContractAttribute(Action="http://tempuri.org/CallERP", ReplyAction="*")]
        CallERPResponse CallERP(CallERPRequest request);

        [OperationContractAttribute(Action="http://tempuri.org/CallERPPrint", ReplyAction="*")]
        CallERPPrintResponse CallERPPrint(CallERPPrintRequest request);
    }

    #pragma warning restore 1591

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DorteRoFWKServiceSoapClient : System.ServiceModel.ClientBase<DorteRoFWKServiceSoap>, DorteRoFWKServiceSoap
    {
    
        public DorteRoFWKServiceSoapClient()
        {
        }
    
        public DorteRoFWKServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
    
        public DorteRoFWKServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
    
        public DorteRoFWKServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
    
        public DorteRoFWKServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
    
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CallERPResponse DorteRoFWKServiceSoap.CallERP(CallERPRequest request)
        {
            return base.Channel.CallERP(request);
        }
    
        public string CallERP(string DB, string User, string Password, string OrderType, string OrderNo)
        {
            CallERPRequest inValue = new CallERPRequest();
            inValue.Body = new CallERPRequestBody();
            inValue.Body.DB = DB;
            inValue.Body.User = User;
            inValue.Body.Password = Password;
            inValue.Body.OrderType = OrderType;
            inValue.Body.OrderNo = OrderNo;
            CallERPResponse retVal = ((DorteRoFWKServiceSoap)(this)).CallERP(inValue);
            return retVal.Body.CallERPResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CallERPPrintResponse DorteRoFWKServiceSoap.CallERPPrint(CallERPPrintRequest request)
        {
            return base.Channel.CallERPPrint(request);
        }
    
        public string CallERPPrint(string DB, string User, string Password, string PrintNo, string OrderType, string OrderNO)
        {
            CallERPPrintRequest inValue = new CallERPPrintRequest();
            inValue.Body = new CallERPPrintRequestBody();
            inValue.Body.DB = DB;
            inValue.Body.User = User;
            inValue.Body.Password = Password;
            inValue.Body.PrintNo = PrintNo;
            inValue.Body.OrderType = OrderType;
            inValue.Body.OrderNO = OrderNO;
            CallERPPrintResponse retVal = ((DorteRoFWKServiceSoap)(this)).CallERPPrint(inValue);
            return retVal.Body.CallERPPrintResult;
        }
    }
}
