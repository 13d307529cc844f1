#pragma warning disable 1591
using SelvaLix.service;

namespace SelvaLix.Registerserver {
    /// <summary>
    /// Represents the MelreZaASPNetWebServiceSoap ServiceContract.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Name="MelreZa-ASP.Net-WebServiceSoap", Namespace="http://www.mirage-systems.de/", ConfigurationName="Registerserver.MelreZaASPNetWebServiceSoap")]
    public interface MelreZaASPNetWebServiceSoap {

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/ActivateModule", ReplyAction="*")]
        ActivateModuleResponse ActivateModule(ActivateModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/ActivateModule", ReplyAction="*")]
        System.Threading.Tasks.Task<ActivateModuleResponse> ActivateModuleAsync(ActivateModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/CheckModule", ReplyAction="*")]
        CheckModuleResponse CheckModule(CheckModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/CheckModule", ReplyAction="*")]
        System.Threading.Tasks.Task<CheckModuleResponse> CheckModuleAsync(CheckModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/DeactivateModule", ReplyAction="*")]
        DeactivateModuleResponse DeactivateModule(DeactivateModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/DeactivateModule", ReplyAction="*")]
        System.Threading.Tasks.Task<DeactivateModuleResponse> DeactivateModuleAsync(DeactivateModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/UploadLic", ReplyAction="*")]
        UploadLicResponse UploadLic(UploadLicRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/UploadLic", ReplyAction="*")]
        System.Threading.Tasks.Task<UploadLicResponse> UploadLicAsync(UploadLicRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/DownloadLic", ReplyAction="*")]
        DownloadLicResponse DownloadLic(DownloadLicRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/DownloadLic", ReplyAction="*")]
        System.Threading.Tasks.Task<DownloadLicResponse> DownloadLicAsync(DownloadLicRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/Acknowledge", ReplyAction="*")]
        AcknowledgeResponse Acknowledge(AcknowledgeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/Acknowledge", ReplyAction="*")]
        System.Threading.Tasks.Task<AcknowledgeResponse> AcknowledgeAsync(AcknowledgeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/Refresh", ReplyAction="*")]
        RefreshResponse Refresh(RefreshRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/Refresh", ReplyAction="*")]
        System.Threading.Tasks.Task<RefreshResponse> RefreshAsync(RefreshRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/TestConfiguration", ReplyAction="*")]
        TestConfigurationResponse TestConfiguration(TestConfigurationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/TestConfiguration", ReplyAction="*")]
        System.Threading.Tasks.Task<TestConfigurationResponse> TestConfigurationAsync(TestConfigurationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/Version", ReplyAction="*")]
        VersionResponse Version(VersionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/Version", ReplyAction="*")]
        System.Threading.Tasks.Task<VersionResponse> VersionAsync(VersionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/License", ReplyAction="*")]
        LicenseResponse License(LicenseRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/License", ReplyAction="*")]
        System.Threading.Tasks.Task<LicenseResponse> LicenseAsync(LicenseRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/SendCustomerinfo", ReplyAction="*")]
        SendCustomerinfoResponse SendCustomerinfo(SendCustomerinfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/SendCustomerinfo", ReplyAction="*")]
        System.Threading.Tasks.Task<SendCustomerinfoResponse> SendCustomerinfoAsync(SendCustomerinfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/ASReq", ReplyAction="*")]
        ASReqResponse ASReq(ASReqRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/ASReq", ReplyAction="*")]
        System.Threading.Tasks.Task<ASReqResponse> ASReqAsync(ASReqRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/ChkLic", ReplyAction="*")]
        ChkLicResponse ChkLic(ChkLicRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/ChkLic", ReplyAction="*")]
        System.Threading.Tasks.Task<ChkLicResponse> ChkLicAsync(ChkLicRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/TestMethod", ReplyAction="*")]
        TestMethodResponse TestMethod(TestMethodRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/TestMethod", ReplyAction="*")]
        System.Threading.Tasks.Task<TestMethodResponse> TestMethodAsync(TestMethodRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/TestJoinCustomer", ReplyAction="*")]
        TestJoinCustomerResponse TestJoinCustomer(TestJoinCustomerRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.mirage-systems.de/TestJoinCustomer", ReplyAction="*")]
        System.Threading.Tasks.Task<TestJoinCustomerResponse> TestJoinCustomerAsync(TestJoinCustomerRequest request);
    }

    /// <summary>
    /// Represents the MelreZaASPNetWebServiceSoap Service Proxy.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MelreZaASPNetWebServiceSoapClient : System.ServiceModel.ClientBase<MelreZaASPNetWebServiceSoap>, MelreZaASPNetWebServiceSoap {

        public MelreZaASPNetWebServiceSoapClient() {
        }

        public MelreZaASPNetWebServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public MelreZaASPNetWebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public MelreZaASPNetWebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public MelreZaASPNetWebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ActivateModuleResponse MelreZaASPNetWebServiceSoap.ActivateModule(ActivateModuleRequest request) {
            return base.Channel.ActivateModule(request);
        }
        
        public LPResult ActivateModule(LPRequest request) {
            ActivateModuleRequest inValue = new ActivateModuleRequest();
            inValue.Body = new ActivateModuleRequestBody();
            inValue.Body.request = request;
            ActivateModuleResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).ActivateModule(inValue);
            return retVal.Body.ActivateModuleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ActivateModuleResponse> MelreZaASPNetWebServiceSoap.ActivateModuleAsync(ActivateModuleRequest request) {
            return base.Channel.ActivateModuleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ActivateModuleResponse> ActivateModuleAsync(LPRequest request) {
            ActivateModuleRequest inValue = new ActivateModuleRequest();
            inValue.Body = new ActivateModuleRequestBody();
            inValue.Body.request = request;
            return ((MelreZaASPNetWebServiceSoap)(this)).ActivateModuleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CheckModuleResponse MelreZaASPNetWebServiceSoap.CheckModule(CheckModuleRequest request) {
            return base.Channel.CheckModule(request);
        }
        
        public LPAdvResult CheckModule(LPAdvRequest request) {
            CheckModuleRequest inValue = new CheckModuleRequest();
            inValue.Body = new CheckModuleRequestBody();
            inValue.Body.request = request;
            CheckModuleResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).CheckModule(inValue);
            return retVal.Body.CheckModuleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CheckModuleResponse> MelreZaASPNetWebServiceSoap.CheckModuleAsync(CheckModuleRequest request) {
            return base.Channel.CheckModuleAsync(request);
        }
        
        public System.Threading.Tasks.Task<CheckModuleResponse> CheckModuleAsync(LPAdvRequest request) {
            CheckModuleRequest inValue = new CheckModuleRequest();
            inValue.Body = new CheckModuleRequestBody();
            inValue.Body.request = request;
            return ((MelreZaASPNetWebServiceSoap)(this)).CheckModuleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeactivateModuleResponse MelreZaASPNetWebServiceSoap.DeactivateModule(DeactivateModuleRequest request) {
            return base.Channel.DeactivateModule(request);
        }
        
        public LPAdvResult DeactivateModule(LPAdvRequest request) {
            DeactivateModuleRequest inValue = new DeactivateModuleRequest();
            inValue.Body = new DeactivateModuleRequestBody();
            inValue.Body.request = request;
            DeactivateModuleResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).DeactivateModule(inValue);
            return retVal.Body.DeactivateModuleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeactivateModuleResponse> MelreZaASPNetWebServiceSoap.DeactivateModuleAsync(DeactivateModuleRequest request) {
            return base.Channel.DeactivateModuleAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeactivateModuleResponse> DeactivateModuleAsync(LPAdvRequest request) {
            DeactivateModuleRequest inValue = new DeactivateModuleRequest();
            inValue.Body = new DeactivateModuleRequestBody();
            inValue.Body.request = request;
            return ((MelreZaASPNetWebServiceSoap)(this)).DeactivateModuleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadLicResponse MelreZaASPNetWebServiceSoap.UploadLic(UploadLicRequest request) {
            return base.Channel.UploadLic(request);
        }
        
        public int UploadLic(LPAdvRequest request) {
            UploadLicRequest inValue = new UploadLicRequest();
            inValue.Body = new UploadLicRequestBody();
            inValue.Body.request = request;
            UploadLicResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).UploadLic(inValue);
            return retVal.Body.UploadLicResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UploadLicResponse> MelreZaASPNetWebServiceSoap.UploadLicAsync(UploadLicRequest request) {
            return base.Channel.UploadLicAsync(request);
        }
        
        public System.Threading.Tasks.Task<UploadLicResponse> UploadLicAsync(LPAdvRequest request) {
            UploadLicRequest inValue = new UploadLicRequest();
            inValue.Body = new UploadLicRequestBody();
            inValue.Body.request = request;
            return ((MelreZaASPNetWebServiceSoap)(this)).UploadLicAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownloadLicResponse MelreZaASPNetWebServiceSoap.DownloadLic(DownloadLicRequest request) {
            return base.Channel.DownloadLic(request);
        }
        
        public LPAdvResult DownloadLic(LPAdvRequest request) {
            DownloadLicRequest inValue = new DownloadLicRequest();
            inValue.Body = new DownloadLicRequestBody();
            inValue.Body.request = request;
            DownloadLicResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).DownloadLic(inValue);
            return retVal.Body.DownloadLicResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DownloadLicResponse> MelreZaASPNetWebServiceSoap.DownloadLicAsync(DownloadLicRequest request) {
            return base.Channel.DownloadLicAsync(request);
        }
        
        public System.Threading.Tasks.Task<DownloadLicResponse> DownloadLicAsync(LPAdvRequest request) {
            DownloadLicRequest inValue = new DownloadLicRequest();
            inValue.Body = new DownloadLicRequestBody();
            inValue.Body.request = request;
            return ((MelreZaASPNetWebServiceSoap)(this)).DownloadLicAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AcknowledgeResponse MelreZaASPNetWebServiceSoap.Acknowledge(AcknowledgeRequest request) {
            return base.Channel.Acknowledge(request);
        }
        
        public int Acknowledge(string ticket, int ackID, bool ok) {
            AcknowledgeRequest inValue = new AcknowledgeRequest();
            inValue.Body = new AcknowledgeRequestBody();
            inValue.Body.ticket = ticket;
            inValue.Body.ackID = ackID;
            inValue.Body.ok = ok;
            AcknowledgeResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).Acknowledge(inValue);
            return retVal.Body.AcknowledgeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AcknowledgeResponse> MelreZaASPNetWebServiceSoap.AcknowledgeAsync(AcknowledgeRequest request) {
            return base.Channel.AcknowledgeAsync(request);
        }
        
        public System.Threading.Tasks.Task<AcknowledgeResponse> AcknowledgeAsync(string ticket, int ackID, bool ok) {
            AcknowledgeRequest inValue = new AcknowledgeRequest();
            inValue.Body = new AcknowledgeRequestBody();
            inValue.Body.ticket = ticket;
            inValue.Body.ackID = ackID;
            inValue.Body.ok = ok;
            return ((MelreZaASPNetWebServiceSoap)(this)).AcknowledgeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RefreshResponse MelreZaASPNetWebServiceSoap.Refresh(RefreshRequest request) {
            return base.Channel.Refresh(request);
        }
        
        public int Refresh(string ticket) {
            RefreshRequest inValue = new RefreshRequest();
            inValue.Body = new RefreshRequestBody();
            inValue.Body.ticket = ticket;
            RefreshResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).Refresh(inValue);
            return retVal.Body.RefreshResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RefreshResponse> MelreZaASPNetWebServiceSoap.RefreshAsync(RefreshRequest request) {
            return base.Channel.RefreshAsync(request);
        }
        
        public System.Threading.Tasks.Task<RefreshResponse> RefreshAsync(string ticket) {
            RefreshRequest inValue = new RefreshRequest();
            inValue.Body = new RefreshRequestBody();
            inValue.Body.ticket = ticket;
            return ((MelreZaASPNetWebServiceSoap)(this)).RefreshAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TestConfigurationResponse MelreZaASPNetWebServiceSoap.TestConfiguration(TestConfigurationRequest request) {
            return base.Channel.TestConfiguration(request);
        }
        
        public string TestConfiguration(string project, string moduleID) {
            TestConfigurationRequest inValue = new TestConfigurationRequest();
            inValue.Body = new TestConfigurationRequestBody();
            inValue.Body.project = project;
            inValue.Body.moduleID = moduleID;
            TestConfigurationResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).TestConfiguration(inValue);
            return retVal.Body.TestConfigurationResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TestConfigurationResponse> MelreZaASPNetWebServiceSoap.TestConfigurationAsync(TestConfigurationRequest request) {
            return base.Channel.TestConfigurationAsync(request);
        }
        
        public System.Threading.Tasks.Task<TestConfigurationResponse> TestConfigurationAsync(string project, string moduleID) {
            TestConfigurationRequest inValue = new TestConfigurationRequest();
            inValue.Body = new TestConfigurationRequestBody();
            inValue.Body.project = project;
            inValue.Body.moduleID = moduleID;
            return ((MelreZaASPNetWebServiceSoap)(this)).TestConfigurationAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VersionResponse MelreZaASPNetWebServiceSoap.Version(VersionRequest request) {
            return base.Channel.Version(request);
        }
        
        public string Version(bool fullInfo) {
            VersionRequest inValue = new VersionRequest();
            inValue.Body = new VersionRequestBody();
            inValue.Body.fullInfo = fullInfo;
            VersionResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).Version(inValue);
            return retVal.Body.VersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VersionResponse> MelreZaASPNetWebServiceSoap.VersionAsync(VersionRequest request) {
            return base.Channel.VersionAsync(request);
        }
        
        public System.Threading.Tasks.Task<VersionResponse> VersionAsync(bool fullInfo) {
            VersionRequest inValue = new VersionRequest();
            inValue.Body = new VersionRequestBody();
            inValue.Body.fullInfo = fullInfo;
            return ((MelreZaASPNetWebServiceSoap)(this)).VersionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LicenseResponse MelreZaASPNetWebServiceSoap.License(LicenseRequest request) {
            return base.Channel.License(request);
        }
        
        public string License(string newSerial) {
            LicenseRequest inValue = new LicenseRequest();
            inValue.Body = new LicenseRequestBody();
            inValue.Body.newSerial = newSerial;
            LicenseResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).License(inValue);
            return retVal.Body.LicenseResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LicenseResponse> MelreZaASPNetWebServiceSoap.LicenseAsync(LicenseRequest request) {
            return base.Channel.LicenseAsync(request);
        }
        
        public System.Threading.Tasks.Task<LicenseResponse> LicenseAsync(string newSerial) {
            LicenseRequest inValue = new LicenseRequest();
            inValue.Body = new LicenseRequestBody();
            inValue.Body.newSerial = newSerial;
            return ((MelreZaASPNetWebServiceSoap)(this)).LicenseAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SendCustomerinfoResponse MelreZaASPNetWebServiceSoap.SendCustomerinfo(SendCustomerinfoRequest request) {
            return base.Channel.SendCustomerinfo(request);
        }
        
        public int SendCustomerinfo(LPCustomerinfo cust) {
            SendCustomerinfoRequest inValue = new SendCustomerinfoRequest();
            inValue.Body = new SendCustomerinfoRequestBody();
            inValue.Body.cust = cust;
            SendCustomerinfoResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).SendCustomerinfo(inValue);
            return retVal.Body.SendCustomerinfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendCustomerinfoResponse> MelreZaASPNetWebServiceSoap.SendCustomerinfoAsync(SendCustomerinfoRequest request) {
            return base.Channel.SendCustomerinfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendCustomerinfoResponse> SendCustomerinfoAsync(LPCustomerinfo cust) {
            SendCustomerinfoRequest inValue = new SendCustomerinfoRequest();
            inValue.Body = new SendCustomerinfoRequestBody();
            inValue.Body.cust = cust;
            return ((MelreZaASPNetWebServiceSoap)(this)).SendCustomerinfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ASReqResponse MelreZaASPNetWebServiceSoap.ASReq(ASReqRequest request) {
            return base.Channel.ASReq(request);
        }
        
        public string ASReq(string projectname, int ctype, string parms) {
            ASReqRequest inValue = new ASReqRequest();
            inValue.Body = new ASReqRequestBody();
            inValue.Body.projectname = projectname;
            inValue.Body.ctype = ctype;
            inValue.Body.parms = parms;
            ASReqResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).ASReq(inValue);
            return retVal.Body.ASReqResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ASReqResponse> MelreZaASPNetWebServiceSoap.ASReqAsync(ASReqRequest request) {
            return base.Channel.ASReqAsync(request);
        }
        
        public System.Threading.Tasks.Task<ASReqResponse> ASReqAsync(string projectname, int ctype, string parms) {
            ASReqRequest inValue = new ASReqRequest();
            inValue.Body = new ASReqRequestBody();
            inValue.Body.projectname = projectname;
            inValue.Body.ctype = ctype;
            inValue.Body.parms = parms;
            return ((MelreZaASPNetWebServiceSoap)(this)).ASReqAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ChkLicResponse MelreZaASPNetWebServiceSoap.ChkLic(ChkLicRequest request) {
            return base.Channel.ChkLic(request);
        }
        
        public string ChkLic(string reqjson) {
            ChkLicRequest inValue = new ChkLicRequest();
            inValue.Body = new ChkLicRequestBody();
            inValue.Body.reqjson = reqjson;
            ChkLicResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).ChkLic(inValue);
            return retVal.Body.ChkLicResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ChkLicResponse> MelreZaASPNetWebServiceSoap.ChkLicAsync(ChkLicRequest request) {
            return base.Channel.ChkLicAsync(request);
        }
        
        public System.Threading.Tasks.Task<ChkLicResponse> ChkLicAsync(string reqjson) {
            ChkLicRequest inValue = new ChkLicRequest();
            inValue.Body = new ChkLicRequestBody();
            inValue.Body.reqjson = reqjson;
            return ((MelreZaASPNetWebServiceSoap)(this)).ChkLicAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TestMethodResponse MelreZaASPNetWebServiceSoap.TestMethod(TestMethodRequest request) {
            return base.Channel.TestMethod(request);
        }
        
        public string TestMethod(string testsequence) {
            TestMethodRequest inValue = new TestMethodRequest();
            inValue.Body = new TestMethodRequestBody();
            inValue.Body.testsequence = testsequence;
            TestMethodResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).TestMethod(inValue);
            return retVal.Body.TestMethodResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TestMethodResponse> MelreZaASPNetWebServiceSoap.TestMethodAsync(TestMethodRequest request) {
            return base.Channel.TestMethodAsync(request);
        }
        
        public System.Threading.Tasks.Task<TestMethodResponse> TestMethodAsync(string testsequence) {
            TestMethodRequest inValue = new TestMethodRequest();
            inValue.Body = new TestMethodRequestBody();
            inValue.Body.testsequence = testsequence;
            return ((MelreZaASPNetWebServiceSoap)(this)).TestMethodAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TestJoinCustomerResponse MelreZaASPNetWebServiceSoap.TestJoinCustomer(TestJoinCustomerRequest request) {
            return base.Channel.TestJoinCustomer(request);
        }
        
        public string TestJoinCustomer(string listWithComma) {
            TestJoinCustomerRequest inValue = new TestJoinCustomerRequest();
            inValue.Body = new TestJoinCustomerRequestBody();
            inValue.Body.listWithComma = listWithComma;
            TestJoinCustomerResponse retVal = ((MelreZaASPNetWebServiceSoap)(this)).TestJoinCustomer(inValue);
            return retVal.Body.TestJoinCustomerResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TestJoinCustomerResponse> MelreZaASPNetWebServiceSoap.TestJoinCustomerAsync(TestJoinCustomerRequest request) {
            return base.Channel.TestJoinCustomerAsync(request);
        }
        
        public System.Threading.Tasks.Task<TestJoinCustomerResponse> TestJoinCustomerAsync(string listWithComma) {
            TestJoinCustomerRequest inValue = new TestJoinCustomerRequest();
            inValue.Body = new TestJoinCustomerRequestBody();
            inValue.Body.listWithComma = listWithComma;
            return ((MelreZaASPNetWebServiceSoap)(this)).TestJoinCustomerAsync(inValue);
        }
    }
}

#pragma warning restore 1591
