/*
 * Declares the request and response messages of two SOAP operations, CallERP and CallERPPrint, for
 * use with WCF. Each message is unwrapped, so its one body member becomes the SOAP body's element
 * itself. That element is named after the operation in the tempuri.org namespace and carries a
 * data-contract type of string fields. Requests send database and login values plus order
 * identifiers, and each response carries back one result string.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace LanveNo.ERP
{
    [MessageContract(IsWrapped = false)]
    public class CallERPRequest
    {
        [MessageBodyMember(Name = "CallERP", Namespace = "http://tempuri.org/", Order = 0)]
        public CallERPRequestBody Body;
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class CallERPRequestBody
    {
        /// <summary>
        /// EmitDefaultValue = false leaves a null string out of the XML entirely instead of sending
        /// an empty or nil element. Order fixes the sequence in which the body's elements are
        /// written.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string DB;
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string User;
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string Password;
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string OrderType;
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public string OrderNo;
    }

    [MessageContract(IsWrapped = false)]
    public class CallERPResponse
    {
        [MessageBodyMember(Name = "CallERPResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CallERPResponseBody Body;
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class CallERPResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string CallERPResult;
    }

    [MessageContract(IsWrapped = false)]
    public class CallERPPrintRequest
    {
        [MessageBodyMember(Name = "CallERPPrint", Namespace = "http://tempuri.org/", Order = 0)]
        public CallERPPrintRequestBody Body;
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class CallERPPrintRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string DB;
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string User;
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string Password;
        /// <summary>
        /// In the print request the print number comes before OrderType. The last element is named
        /// OrderNO exactly as the field is spelled, because data member names default to field
        /// names, so the receiving side has to match both.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string PrintNo;
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public string OrderType;
        [DataMember(EmitDefaultValue = false, Order = 5)]
        public string OrderNO;
    }

    [MessageContract(IsWrapped = false)]
    public class CallERPPrintResponse
    {
        [MessageBodyMember(Name = "CallERPPrintResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CallERPPrintResponseBody Body;
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class CallERPPrintResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string CallERPPrintResult;
    }
}
