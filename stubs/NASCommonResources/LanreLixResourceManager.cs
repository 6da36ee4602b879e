// Stand-in for the maker's NASCommonResources library (not to be had here): the string table
// that the wizard's messages come from, read from Strings.resx in the current UI culture.
using System.Globalization;
using System.Resources;

namespace NASCommonResources
{
    public static class LanreLixResourceManager
    {
        private static readonly ResourceManager _strings = new ResourceManager("NASCommonResources.Strings", typeof(LanreLixResourceManager).Assembly);

        public enum SiEStringResource
        {
            ERROR,
            IDS_ActivationAssistantDescription,
            IDS_ActivationKeyIsBeingChecked,
            IDS_Activation_ErrActivationInProgress,
            IDS_Activation_ErrDongleSelectionEmpty,
            IDS_Activation_ErrExceptionMaxLicenseCountReached,
            IDS_Activation_ErrGetFirmCodes,
            IDS_Activation_ErrNASCodePermanentSearchFailed,
            IDS_Activation_ErrNASWSActivationCode,
            IDS_Activation_MsgCheckDonglesInProgress,
            IDS_Activation_PleaseWaitInProgress,
            IDS_ActivationFailed,
            IDS_ActivationNotDone,
            IDS_ActivationSuccessful,
            IDS_ConnectionFailed,
            IDS_ConnectionSuccessful,
            IDS_DongleDetected,
            IDS_FirmwareUpdateCaption,
            IDS_FirmwareUpdateQuestion,
            IDS_LicenseKeyCheckNotSuccessful,
            IDS_LicenseKeyCheckSuccessful,
            IDS_LicenseKeyMaxCountReached,
            IDS_PlugInLanreLixDevice,
            IDS_WorlwideMaintenance
        }

        public static string GetResourceString(SiEStringResource id)
        {
            return _strings.GetString(id.ToString(), CultureInfo.CurrentUICulture);
        }
    }
}
