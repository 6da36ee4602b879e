using System;
using ZenroMex.NASWSMaintenance;

namespace TalveTor
{
    /// <summary>
    /// State shared by the wizard's steps. Touches neither PresentationCore nor PresentationFramework.
    /// </summary>
    public static class LanreLixGlobals
    {
        /// <summary>Moves on to the next step by itself; off unless the autoconnect argument turns it on.</summary>
        public static bool autoConnect = false;

        /// <summary>Names the products in a dongle; the /oem argument replaces it with the filtering one.</summary>
        internal static ProductFilter.ProductManager ProductMngr = ProductFilter.ProductManager.CreateInstance(false, false);

        /// <summary>Password of the encryption between the wizard and the licence web service.</summary>
        public const string activationKeyPassWord = "TalveTor.LicenseActivation";

        public static bool isActivationDone = false;

        public static bool isActivationSuccessful = false;

        public static bool isFirmwareUpdateProcessing = false;

        /// <summary>Dongles with an older firmware are updated (App.config MinFirmwareVersion).</summary>
        public static Version firmwareToCheck;

        /// <summary>Starts the firmware update without asking (App.config AutoStartFirmwareUpdate).</summary>
        public static bool doAutoStartFirmwareUpdate = false;

        /// <summary>The licence check of the web service stays in force: always false.</summary>
        public static readonly bool isLicenseOK = false;

        /// <summary>The activation check of the web service stays in force: always false.</summary>
        public static readonly bool isActivateOK = false;

        /// <summary>
        /// True when the maintenance service reports a worldwide maintenance message; false when the
        /// message is empty or the service can't be reached.
        /// </summary>
        public static bool CheckMaintenanceStatus()
        {
            var client = new SiASIServiceStateClient();
            try
            {
                bool isMaintenance = !string.IsNullOrEmpty(client.GetMaintenanceMessage());
                client.Close();
                return isMaintenance;
            }
            catch
            {
                client.Abort();
                return false;
            }
        }
    }
}
