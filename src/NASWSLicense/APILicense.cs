namespace TalveTor.NASWSLicense {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseMessageCodes", Namespace="http://schemas.datacontract.org/2004/07/NASService")]
    public enum LicenseMessageCodes : int {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionMaxLicenseCountReached = -5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionGetFirmCodes = -5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionGetTicket = -4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionActivation = -3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionNoTicketFound = -2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionUnknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotSet = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessfulActivation = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessfulGetTicket = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessfulGetFirmCodes = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessfulGetProductTicketInfoFromTicket = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessfulGetProductNameFromTicket = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuccessfulCanActivateLicense = 6,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NASWSLicense.SiASWSILicense")]
    public interface SiASWSILicense {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/GetFirmCodes", ReplyAction="http://tempuri.org/SiASWSILicense/GetFirmCodesResponse")]
        LicenseMessage GetFirmCodes(string ActivationKey);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/GetFirmCodes", ReplyAction="http://tempuri.org/SiASWSILicense/GetFirmCodesResponse")]
        System.IAsyncResult BeginGetFirmCodes(string ActivationKey, System.AsyncCallback callback, object asyncState);
        
        LicenseMessage EndGetFirmCodes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/ActivateKey", ReplyAction="http://tempuri.org/SiASWSILicense/ActivateKeyResponse")]
        LicenseMessage ActivateKey(string ActivationKey, string FileBuffer, long FirmCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/ActivateKey", ReplyAction="http://tempuri.org/SiASWSILicense/ActivateKeyResponse")]
        System.IAsyncResult BeginActivateKey(string ActivationKey, string FileBuffer, long FirmCode, System.AsyncCallback callback, object asyncState);
        
        LicenseMessage EndActivateKey(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/GetProductNameFromTicket", ReplyAction="http://tempuri.org/SiASWSILicense/GetProductNameFromTicketResponse")]
        LicenseMessage GetProductNameFromTicket(string ActivationKey);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/GetProductNameFromTicket", ReplyAction="http://tempuri.org/SiASWSILicense/GetProductNameFromTicketResponse")]
        System.IAsyncResult BeginGetProductNameFromTicket(string ActivationKey, System.AsyncCallback callback, object asyncState);
        
        LicenseMessage EndGetProductNameFromTicket(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/GetProductTicketInfoFromTicket", ReplyAction="http://tempuri.org/SiASWSILicense/GetProductTicketInfoFromTicketResponse")]
        LicenseMessage GetProductTicketInfoFromTicket(string ActivationKey);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/GetProductTicketInfoFromTicket", ReplyAction="http://tempuri.org/SiASWSILicense/GetProductTicketInfoFromTicketResponse")]
        System.IAsyncResult BeginGetProductTicketInfoFromTicket(string ActivationKey, System.AsyncCallback callback, object asyncState);
        
        LicenseMessage EndGetProductTicketInfoFromTicket(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/CanActivateLicense", ReplyAction="http://tempuri.org/SiASWSILicense/CanActivateLicenseResponse")]
        LicenseMessage CanActivateLicense(string ActivationKey);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/CanActivateLicense", ReplyAction="http://tempuri.org/SiASWSILicense/CanActivateLicenseResponse")]
        System.IAsyncResult BeginCanActivateLicense(string ActivationKey, System.AsyncCallback callback, object asyncState);
        
        LicenseMessage EndCanActivateLicense(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/IsLicenseServiceActivated", ReplyAction="http://tempuri.org/SiASWSILicense/IsLicenseServiceActivatedResponse")]
        bool IsLicenseServiceActivated();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/IsLicenseServiceActivated", ReplyAction="http://tempuri.org/SiASWSILicense/IsLicenseServiceActivatedResponse")]
        System.IAsyncResult BeginIsLicenseServiceActivated(System.AsyncCallback callback, object asyncState);
        
        bool EndIsLicenseServiceActivated(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/UploadContext", ReplyAction="http://tempuri.org/SiASWSILicense/UploadContextResponse")]
        LicenseMessage UploadContext(string ActivationKey, string FileBuffer, long FirmCode);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/UploadContext", ReplyAction="http://tempuri.org/SiASWSILicense/UploadContextResponse")]
        System.IAsyncResult BeginUploadContext(string ActivationKey, string FileBuffer, long FirmCode, System.AsyncCallback callback, object asyncState);
        
        LicenseMessage EndUploadContext(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASWSILicense/DownloadActivateContext", ReplyAction="http://tempuri.org/SiASWSILicense/DownloadActivateContextResponse")]
        LicenseMessage DownloadActivateContext(string ActivationKey);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/SiASWSILicense/DownloadActivateContext", ReplyAction="http://tempuri.org/SiASWSILicense/DownloadActivateContextResponse")]
        System.IAsyncResult BeginDownloadActivateContext(string ActivationKey, System.AsyncCallback callback, object asyncState);
        
        LicenseMessage EndDownloadActivateContext(System.IAsyncResult result);
    }
}
