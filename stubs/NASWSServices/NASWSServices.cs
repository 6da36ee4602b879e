// Stand-in for the maker's licence web service (SiASWSILicense) and maintenance service
// (SiASIServiceState), which can't be had here. Both are hosted with BasicHttpBinding at the
// addresses of the client endpoints in the program's App.config. The licence server always
// refuses: every licence operation answers an Exception... code with no content; only
// IsLicenseServiceActivated answers true (the service is up). The maintenance service answers the
// message it was started with (empty: no maintenance).
using System;
using System.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;

namespace NASWSServices
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/NASService")]
    public enum LicenseMessageCodes
    {
        [EnumMember] ExceptionGetFirmCodes = -5,
        [EnumMember] ExceptionGetTicket = -4,
        [EnumMember] ExceptionActivation = -3,
        [EnumMember] ExceptionNoTicketFound = -2,
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/NASService")]
    public class LicenseMessage
    {
        [DataMember] public object Content { get; set; }

        [DataMember] public LicenseMessageCodes MessageCode { get; set; }
    }

    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "NASWSLicense.SiASWSILicense")]
    public interface SiASWSILicense
    {
        [OperationContract] LicenseMessage GetFirmCodes(string ActivationKey);
        [OperationContract] LicenseMessage ActivateKey(string ActivationKey, string FileBuffer, long FirmCode);
        [OperationContract] LicenseMessage GetProductTicketInfoFromTicket(string ActivationKey);
        [OperationContract] LicenseMessage CanActivateLicense(string ActivationKey);
        [OperationContract] bool IsLicenseServiceActivated();
        [OperationContract] LicenseMessage UploadContext(string ActivationKey, string FileBuffer, long FirmCode);
        [OperationContract] LicenseMessage DownloadActivateContext(string ActivationKey);
    }

    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "NASWSMaintenance.SiASIServiceState")]
    public interface SiASIServiceState
    {
        [OperationContract] string GetMaintenanceMessage();
    }

    /// <summary>A licence server that refuses every request.</summary>
    public class LicenseService : SiASWSILicense
    {
        public LicenseMessage GetFirmCodes(string ActivationKey) { return Refuse(LicenseMessageCodes.ExceptionGetFirmCodes); }
        public LicenseMessage ActivateKey(string ActivationKey, string FileBuffer, long FirmCode) { return Refuse(LicenseMessageCodes.ExceptionActivation); }
        public LicenseMessage GetProductTicketInfoFromTicket(string ActivationKey) { return Refuse(LicenseMessageCodes.ExceptionGetTicket); }
        public LicenseMessage CanActivateLicense(string ActivationKey) { return Refuse(LicenseMessageCodes.ExceptionNoTicketFound); }
        public bool IsLicenseServiceActivated() { return true; }
        public LicenseMessage UploadContext(string ActivationKey, string FileBuffer, long FirmCode) { return Refuse(LicenseMessageCodes.ExceptionActivation); }
        public LicenseMessage DownloadActivateContext(string ActivationKey) { return Refuse(LicenseMessageCodes.ExceptionActivation); }

        private static LicenseMessage Refuse(LicenseMessageCodes code)
        {
            return new LicenseMessage { MessageCode = code };
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class MaintenanceService : SiASIServiceState
    {
        private readonly string _message;

        public MaintenanceService(string message)
        {
            _message = message;
        }

        public string GetMaintenanceMessage() { return _message; }
    }

    /// <summary>Both services, opened at the client endpoints that the configuration file names.</summary>
    public sealed class NASWSServiceHosts : IDisposable
    {
        private readonly ServiceHost _license;
        private readonly ServiceHost _maintenance;

        public NASWSServiceHosts(string maintenanceMessage)
        {
            _license = new ServiceHost(typeof(LicenseService));
            _license.AddServiceEndpoint(typeof(SiASWSILicense), new BasicHttpBinding(), ClientAddress("NASWSLicense.SiASWSILicense"));
            _maintenance = new ServiceHost(new MaintenanceService(maintenanceMessage));
            _maintenance.AddServiceEndpoint(typeof(SiASIServiceState), new BasicHttpBinding(), ClientAddress("NASWSMaintenance.SiASIServiceState"));
            _license.Open();
            _maintenance.Open();
        }

        public static Uri ClientAddress(string contract)
        {
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            return client.Endpoints.Cast<ChannelEndpointElement>().First(e => e.Contract == contract).Address;
        }

        public void Dispose()
        {
            _license.Close();
            _maintenance.Close();
        }

        /// <summary>Runs until stopped; the arguments, if any, are the maintenance message.</summary>
        public static void Main(string[] args)
        {
            using (new NASWSServiceHosts(string.Join(" ", args)))
            {
                Console.WriteLine("Licence service at {0}", ClientAddress("NASWSLicense.SiASWSILicense"));
                Console.WriteLine("Maintenance service at {0}", ClientAddress("NASWSMaintenance.SiASIServiceState"));
                Console.WriteLine("Running; stop with Ctrl+C.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
