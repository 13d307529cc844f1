// Written for this build: the message classes of the register-server proxy, as svcutil
// generates them beside MelreZaASPNetWebServiceSoapClient.cs (the generated file is not in the
// repository). One request, request body, response and response body per operation.
using System.Runtime.Serialization;
using System.ServiceModel;
using SelvaLix.service;

namespace SelvaLix.Registerserver
{
    [MessageContract(IsWrapped=false)]
    public partial class ActivateModuleRequest
    {
        /// <summary>
        /// IsWrapped is false, so the message adds no wrapper element of its own and this member's
        /// Name, ActivateModule, becomes the body's root element. The namespace is shared by every
        /// operation in this set.
        /// </summary>
        [MessageBodyMember(Name="ActivateModule", Namespace="http://www.mirage-systems.de/", Order=0)]
        public ActivateModuleRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class ActivateModuleRequestBody
    {
        /// <summary>
        /// With EmitDefaultValue false, a null request is left out entirely instead of being sent
        /// as an empty or nil element.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPRequest request;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ActivateModuleResponse
    {
        /// <summary>
        /// A response body's root element is the operation name with Response appended; every
        /// response below follows this naming.
        /// </summary>
        [MessageBodyMember(Name="ActivateModuleResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public ActivateModuleResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class ActivateModuleResponseBody
    {
        /// <summary>
        /// The result is read as an LPResult; if the reply lacks this element, the field stays
        /// null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPResult ActivateModuleResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CheckModuleRequest
    {
        /// <summary>
        /// CheckModule sends the extended LPAdvRequest, where ActivateModule sends an LPRequest.
        /// </summary>
        [MessageBodyMember(Name="CheckModule", Namespace="http://www.mirage-systems.de/", Order=0)]
        public CheckModuleRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class CheckModuleRequestBody
    {
        /// <summary>
        /// Omitted when null, like every reference-typed member in this set.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPAdvRequest request;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CheckModuleResponse
    {
        /// <summary>
        /// Root element CheckModuleResponse, which carries an LPAdvResult.
        /// </summary>
        [MessageBodyMember(Name="CheckModuleResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public CheckModuleResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class CheckModuleResponseBody
    {
        /// <summary>
        /// Null when the reply contains no CheckModuleResult element.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPAdvResult CheckModuleResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DeactivateModuleRequest
    {
        /// <summary>
        /// DeactivateModule uses the same request and result types as CheckModule; only the element
        /// names differ.
        /// </summary>
        [MessageBodyMember(Name="DeactivateModule", Namespace="http://www.mirage-systems.de/", Order=0)]
        public DeactivateModuleRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class DeactivateModuleRequestBody
    {
        /// <summary>
        /// Omitted from the body when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPAdvRequest request;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DeactivateModuleResponse
    {
        /// <summary>
        /// Root element DeactivateModuleResponse.
        /// </summary>
        [MessageBodyMember(Name="DeactivateModuleResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public DeactivateModuleResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class DeactivateModuleResponseBody
    {
        /// <summary>
        /// Read like CheckModuleResult, and null if the reply has no such element.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPAdvResult DeactivateModuleResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class UploadLicRequest
    {
        /// <summary>
        /// UploadLic also sends an LPAdvRequest, but unlike the module operations it gets back a
        /// plain int.
        /// </summary>
        [MessageBodyMember(Name="UploadLic", Namespace="http://www.mirage-systems.de/", Order=0)]
        public UploadLicRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class UploadLicRequestBody
    {
        /// <summary>
        /// Omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPAdvRequest request;
    }

    [MessageContract(IsWrapped=false)]
    public partial class UploadLicResponse
    {
        /// <summary>
        /// Root element UploadLicResponse.
        /// </summary>
        [MessageBodyMember(Name="UploadLicResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public UploadLicResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class UploadLicResponseBody
    {
        /// <summary>
        /// No EmitDefaultValue setting here, so this value-type result is always written, 0
        /// included. When the element is missing on reading, the field stays 0, which looks the
        /// same as a real 0.
        /// </summary>
        [DataMember(Order=0)]
        public int UploadLicResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadLicRequest
    {
        /// <summary>
        /// DownloadLic pairs an LPAdvRequest with an LPAdvResult, just like CheckModule.
        /// </summary>
        [MessageBodyMember(Name="DownloadLic", Namespace="http://www.mirage-systems.de/", Order=0)]
        public DownloadLicRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class DownloadLicRequestBody
    {
        /// <summary>
        /// Omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPAdvRequest request;
    }

    [MessageContract(IsWrapped=false)]
    public partial class DownloadLicResponse
    {
        /// <summary>
        /// Root element DownloadLicResponse.
        /// </summary>
        [MessageBodyMember(Name="DownloadLicResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public DownloadLicResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class DownloadLicResponseBody
    {
        /// <summary>
        /// Null when the reply has no DownloadLicResult element.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPAdvResult DownloadLicResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class AcknowledgeRequest
    {
        /// <summary>
        /// Acknowledge sends three plain members instead of a request object.
        /// </summary>
        [MessageBodyMember(Name="Acknowledge", Namespace="http://www.mirage-systems.de/", Order=0)]
        public AcknowledgeRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class AcknowledgeRequestBody
    {
        /// <summary>
        /// A null ticket is left out; the int and bool after it are always sent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string ticket;
        /// <summary>
        /// Order puts ackID second, after ticket and before ok. Changing these numbers changes the
        /// element sequence on the wire.
        /// </summary>
        [DataMember(Order=1)]
        public int ackID;
        /// <summary>
        /// Always emitted, so false is sent as an explicit element rather than dropped.
        /// </summary>
        [DataMember(Order=2)]
        public bool ok;
    }

    [MessageContract(IsWrapped=false)]
    public partial class AcknowledgeResponse
    {
        /// <summary>
        /// Root element AcknowledgeResponse.
        /// </summary>
        [MessageBodyMember(Name="AcknowledgeResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public AcknowledgeResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class AcknowledgeResponseBody
    {
        /// <summary>
        /// An int result with no EmitDefaultValue flag, so it is always written; a missing element
        /// reads as 0.
        /// </summary>
        [DataMember(Order=0)]
        public int AcknowledgeResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class RefreshRequest
    {
        /// <summary>
        /// Refresh sends nothing but a ticket.
        /// </summary>
        [MessageBodyMember(Name="Refresh", Namespace="http://www.mirage-systems.de/", Order=0)]
        public RefreshRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class RefreshRequestBody
    {
        /// <summary>
        /// Left out when null, which leaves the body element empty.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string ticket;
    }

    [MessageContract(IsWrapped=false)]
    public partial class RefreshResponse
    {
        /// <summary>
        /// Root element RefreshResponse.
        /// </summary>
        [MessageBodyMember(Name="RefreshResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public RefreshResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class RefreshResponseBody
    {
        /// <summary>
        /// Plain int result; 0 when the element is absent.
        /// </summary>
        [DataMember(Order=0)]
        public int RefreshResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class TestConfigurationRequest
    {
        /// <summary>
        /// TestConfiguration sends two strings, project first and moduleID second.
        /// </summary>
        [MessageBodyMember(Name="TestConfiguration", Namespace="http://www.mirage-systems.de/", Order=0)]
        public TestConfigurationRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class TestConfigurationRequestBody
    {
        /// <summary>
        /// Order 0 puts project first; omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string project;
        /// <summary>
        /// Order 1 places moduleID after project; also omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string moduleID;
    }

    [MessageContract(IsWrapped=false)]
    public partial class TestConfigurationResponse
    {
        /// <summary>
        /// Root element TestConfigurationResponse.
        /// </summary>
        [MessageBodyMember(Name="TestConfigurationResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public TestConfigurationResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class TestConfigurationResponseBody
    {
        /// <summary>
        /// String result; null when absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string TestConfigurationResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class VersionRequest
    {
        /// <summary>
        /// Version sends a single bool.
        /// </summary>
        [MessageBodyMember(Name="Version", Namespace="http://www.mirage-systems.de/", Order=0)]
        public VersionRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class VersionRequestBody
    {
        /// <summary>
        /// Always written, so false goes out as an element too.
        /// </summary>
        [DataMember(Order=0)]
        public bool fullInfo;
    }

    [MessageContract(IsWrapped=false)]
    public partial class VersionResponse
    {
        /// <summary>
        /// Root element VersionResponse.
        /// </summary>
        [MessageBodyMember(Name="VersionResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public VersionResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class VersionResponseBody
    {
        /// <summary>
        /// Null when the reply has no VersionResult element.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string VersionResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class LicenseRequest
    {
        /// <summary>
        /// License sends a single string.
        /// </summary>
        [MessageBodyMember(Name="License", Namespace="http://www.mirage-systems.de/", Order=0)]
        public LicenseRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class LicenseRequestBody
    {
        /// <summary>
        /// Omitted when null, which leaves the License element with no child.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string newSerial;
    }

    [MessageContract(IsWrapped=false)]
    public partial class LicenseResponse
    {
        /// <summary>
        /// Root element LicenseResponse.
        /// </summary>
        [MessageBodyMember(Name="LicenseResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public LicenseResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class LicenseResponseBody
    {
        /// <summary>
        /// String result; null when absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string LicenseResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SendCustomerinfoRequest
    {
        /// <summary>
        /// SendCustomerinfo sends one LPCustomerinfo object.
        /// </summary>
        [MessageBodyMember(Name="SendCustomerinfo", Namespace="http://www.mirage-systems.de/", Order=0)]
        public SendCustomerinfoRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class SendCustomerinfoRequestBody
    {
        /// <summary>
        /// Left out when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public LPCustomerinfo cust;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SendCustomerinfoResponse
    {
        /// <summary>
        /// Root element SendCustomerinfoResponse.
        /// </summary>
        [MessageBodyMember(Name="SendCustomerinfoResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public SendCustomerinfoResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class SendCustomerinfoResponseBody
    {
        /// <summary>
        /// Int result, always emitted; 0 when absent on reading.
        /// </summary>
        [DataMember(Order=0)]
        public int SendCustomerinfoResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ASReqRequest
    {
        /// <summary>
        /// ASReq sends three members, in order: projectname, ctype and parms.
        /// </summary>
        [MessageBodyMember(Name="ASReq", Namespace="http://www.mirage-systems.de/", Order=0)]
        public ASReqRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class ASReqRequestBody
    {
        /// <summary>
        /// Order 0; left out when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string projectname;
        /// <summary>
        /// The int sits between the two strings and is always sent, 0 included.
        /// </summary>
        [DataMember(Order=1)]
        public int ctype;
        /// <summary>
        /// Order 2, last in the body; left out when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=2)]
        public string parms;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ASReqResponse
    {
        /// <summary>
        /// Root element ASReqResponse.
        /// </summary>
        [MessageBodyMember(Name="ASReqResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public ASReqResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class ASReqResponseBody
    {
        /// <summary>
        /// String result; null when absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string ASReqResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ChkLicRequest
    {
        /// <summary>
        /// ChkLic sends a single string.
        /// </summary>
        [MessageBodyMember(Name="ChkLic", Namespace="http://www.mirage-systems.de/", Order=0)]
        public ChkLicRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class ChkLicRequestBody
    {
        /// <summary>
        /// Left out when null; the content travels as one string and is not parsed here.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string reqjson;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ChkLicResponse
    {
        /// <summary>
        /// Root element ChkLicResponse.
        /// </summary>
        [MessageBodyMember(Name="ChkLicResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public ChkLicResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class ChkLicResponseBody
    {
        /// <summary>
        /// String result; null when absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string ChkLicResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class TestMethodRequest
    {
        /// <summary>
        /// TestMethod sends a single string.
        /// </summary>
        [MessageBodyMember(Name="TestMethod", Namespace="http://www.mirage-systems.de/", Order=0)]
        public TestMethodRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class TestMethodRequestBody
    {
        /// <summary>
        /// Left out when null.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string testsequence;
    }

    [MessageContract(IsWrapped=false)]
    public partial class TestMethodResponse
    {
        /// <summary>
        /// Root element TestMethodResponse.
        /// </summary>
        [MessageBodyMember(Name="TestMethodResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public TestMethodResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class TestMethodResponseBody
    {
        /// <summary>
        /// String result; null when absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string TestMethodResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class TestJoinCustomerRequest
    {
        /// <summary>
        /// TestJoinCustomer sends a single string.
        /// </summary>
        [MessageBodyMember(Name="TestJoinCustomer", Namespace="http://www.mirage-systems.de/", Order=0)]
        public TestJoinCustomerRequestBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class TestJoinCustomerRequestBody
    {
        /// <summary>
        /// Left out when null; the list travels as one string and is not split here.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string listWithComma;
    }

    [MessageContract(IsWrapped=false)]
    public partial class TestJoinCustomerResponse
    {
        /// <summary>
        /// Root element TestJoinCustomerResponse.
        /// </summary>
        [MessageBodyMember(Name="TestJoinCustomerResponse", Namespace="http://www.mirage-systems.de/", Order=0)]
        public TestJoinCustomerResponseBody Body;
    }

    [DataContract(Namespace="http://www.mirage-systems.de/")]
    public partial class TestJoinCustomerResponseBody
    {
        /// <summary>
        /// String result; null when absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string TestJoinCustomerResult;
    }
}
