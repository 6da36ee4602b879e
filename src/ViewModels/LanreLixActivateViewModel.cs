/*
 * Drives license activation for a selected dongle through a web-service client and reports
 * progress through dependency properties that a view binds to. The activate-button command fetches
 * firm codes synchronously and sends one asynchronous activate request per code, carrying the
 * encrypted key and the dongle's encrypted file buffer for that code. Each completion callback
 * writes the decrypted answer to the dongle, then uploads the dongle context back per code. If
 * that write fails, it requests the activation context again, and the second completion callback
 * retries the write. Success or failure is reported through InstLicSucc and the shared flags in
 * LanreLixGlobals.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;

using TalveTor.CustomControls;
using TalveTor.NASWSLicense;

using NASCommonResources;

using NASCrypt;

using SiSActivation.Logging;

using NASDongle;


namespace TalveTor.ViewModels
{
	/// <summary>
	/// Business logic to activate Software license using NASCrypt dongle
	/// </summary>
	public class LanreLixActivateViewModel : DependencyObject
	{
    #region Logging
    /// <summary>
    /// Built once per type from the declaring type found by reflection; every log call below first
    /// checks isLogOn, so nothing is formatted when logging is off.
    /// </summary>
    private static readonly LanreLixClassLogger log = new LanreLixClassLogger(MethodBase.GetCurrentMethod().DeclaringType);
    #endregion Logging

    #region fields
    /// <summary>
    /// Exposes a detection manager as a bindable value; FillDongleCombo reads the static
    /// LanreLixDongleDetectionManager.Instance directly instead of this property.
    /// </summary>
    public static DependencyProperty DongleDetectionManagerProperty = DependencyProperty.Register("DongleDetectionManager", typeof(LanreLixDongleDetectionManager), typeof(LanreLixActivateViewModel));
    public static DependencyProperty IsProofActivationSuccessfulProperty = DependencyProperty.Register("IsProofActivationSuccessful", typeof(bool), typeof(LanreLixActivateViewModel));
    /// <summary>Activation result to display</summary>
    public static DependencyProperty ActivationResultProperty = DependencyProperty.Register("ActivationResult", typeof(string), typeof(LanreLixActivateViewModel));
    /// <summary>Licensekey to activate</summary>
    public static DependencyProperty ProductTicketInfoToActivateProperty = DependencyProperty.Register("ProductTicketInfoToActivate", typeof(string), typeof(LanreLixActivateViewModel));
    public static DependencyProperty LicensekeyToActivateProperty = DependencyProperty.Register("LicensekeyToActivate", typeof(string), typeof(LanreLixActivateViewModel));
    /// <summary>List of Dongles to activate</summary>
    public static DependencyProperty DonglesToActivateProperty = DependencyProperty.Register("DonglesToActivate", typeof(List<SiCASDongle>), typeof(LanreLixActivateViewModel));
    public static DependencyProperty SelectedDongleProperty = DependencyProperty.Register("SelectedDongle", typeof(SiCASDongle), typeof(LanreLixActivateViewModel));
    public static DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(LanreLixActivateViewModel));
    public static DependencyProperty IsButtonActivateLicenseEnabledProperty = DependencyProperty.Register("IsButtonActivateLicenseEnabled", typeof(bool), typeof(LanreLixActivateViewModel));
    /// <summary>
    /// None of these registrations supplies default metadata, so each property starts at its type's
    /// default: false, 0 or null. WaitSpinVisibility starts as Visible, the first Visibility value,
    /// until a handler sets Collapsed.
    /// </summary>
    public static DependencyProperty WaitSpinVisibilityProperty = DependencyProperty.Register("WaitSpinVisibility", typeof(Visibility), typeof(LanreLixActivateViewModel));
    public static DependencyProperty IsImgOKProperty = DependencyProperty.Register("IsImgOK", typeof(bool), typeof(LanreLixActivateViewModel));
    public static DependencyProperty IsActivateEnabledProperty = DependencyProperty.Register("IsActivateEnabled", typeof(bool), typeof(LanreLixActivateViewModel));

    /// <summary>
    /// Both commands are created lazily by their property getters and cached here, so a binding
    /// that reads the getter repeatedly always receives the same instance.
    /// </summary>
    private ICommand _comboBoxSelectionChangedCommand = null;
    private ICommand _buttonActivateLicenseCommand = null;
    /// <summary>
    /// The service client whose completion events are wired to the three callbacks below;
    /// InitLicenseClient may replace it, and it moves the handlers to the new instance.
    /// </summary>
    private SiASWSILicenseClient license;
    #endregion fields


    #region constructors
    public LanreLixActivateViewModel()
    {
      // Must run before any command can fire, because OnButtonActivateLicense calls
      // license.GetFirmCodes directly.
      this.InitLicenseClient();
      this.SelectedIndex = 0; // Default
      this.IsProofActivationSuccessful = false;
      this.IsButtonActivateLicenseEnabled = true;
      this.IsImgOK = false;
      this.IsActivateEnabled = true;
      // FindResource throws if the key is missing from the application resources, so construction
      // needs Application.Current to be running with this resource loaded.
      this.ActivationResult = Application.Current.FindResource("IDS_Activation_PressActivate").ToString();
    }
    #endregion constructors
    
    /// <summary>
    /// Command to handle selection change in combo box
    /// </summary>
    public ICommand ComboBoxSelectionChangedCommand
    {
      get 
      { 
        if (_comboBoxSelectionChangedCommand == null)
        {
          // No canExecute predicate is passed, so CanExecute always returns true; enabling the
          // button depends only on IsButtonActivateLicenseEnabled.
          _comboBoxSelectionChangedCommand = new LanreLixRelayCommand(param => this.ComboBoxSelectionChanged(param));
        }
        return _comboBoxSelectionChangedCommand;
      }
    }

    /// <summary>
    /// Command to handle button Activate licence
    /// </summary>
    public ICommand ButtonActivateLicenseCommand
    {
      get 
      {
        if (_buttonActivateLicenseCommand == null)
        {
          _buttonActivateLicenseCommand = new LanreLixRelayCommand(param => this.OnButtonActivateLicense(param));
        }
        return _buttonActivateLicenseCommand; 
      }
    }

    /// <summary>
    /// Initialize communication with NASWS. Called again in case of problem
    /// </summary>
    private void InitLicenseClient()
    {
      try
      {
        // A client is rebuilt only when there is none or its channel can no longer be used. An
        // Opened or Created client is kept, so repeated calls are cheap.
        if (license == null || license.State == CommunicationState.Closed ||
                               license.State == CommunicationState.Faulted ||
                               license.State == CommunicationState.Closing)
        {
          // Handlers are detached from the old instance so that a late completion from it cannot
          // reach this view model alongside the new client's events.
          if (license != null)
          {
            // Unregister event handler
            license.ActivateKeyCompleted -= this.license_ActivateKeyCompleted;
            license.UploadContextCompleted -= this.license_UploadContextCompleted;
            license.DownloadActivateContextCompleted -= this.license_DownloadActivateContextCompleted;
          }
          // If this constructor throws, the empty catch leaves license pointing at the old
          // instance, whose handlers were already removed above.
          license = new SiASWSILicenseClient();

          // Register for event
          license.ActivateKeyCompleted += this.license_ActivateKeyCompleted;
          license.UploadContextCompleted += this.license_UploadContextCompleted;
          license.DownloadActivateContextCompleted += this.license_DownloadActivateContextCompleted;
        }
      }
      catch
      {
      }
    } //EOM InitLicenseClient

    #region properties
    public LanreLixDongleDetectionManager DongleDetectionManager
    {
      get { return (LanreLixDongleDetectionManager)GetValue(DongleDetectionManagerProperty); }
      set { SetValue(DongleDetectionManagerProperty, value); }
    }

    /// <summary>
    /// The activation is over and it is a success
    /// </summary>
    public bool IsProofActivationSuccessful
    {
      get { return (bool)GetValue(IsProofActivationSuccessfulProperty); }
      set { SetValue(IsProofActivationSuccessfulProperty, value); }
    }

    /// <summary>
    /// Result of the activation
    /// </summary>
    public string ActivationResult
    {
      get { return (string)GetValue(ActivationResultProperty); }
      set { SetValue(ActivationResultProperty, value); }
    }

    /// <summary>
    /// License ticket to activate
    /// </summary>
    public string ProductTicketInfoToActivate
    {
      get { return (string)GetValue(ProductTicketInfoToActivateProperty); }
      set { SetValue(ProductTicketInfoToActivateProperty, value); }
    }

    /// <summary>
    /// License key to activate
    /// </summary>
    public string LicensekeyToActivate
    {
      get { return (string)GetValue(LicensekeyToActivateProperty); }
      set { SetValue(LicensekeyToActivateProperty, value); }
    }

    /// <summary>
    /// List of dongles inserted for this activation
    /// </summary>
    public List<SiCASDongle> DonglesToActivate
    {
      get { return (List<SiCASDongle>)GetValue(DonglesToActivateProperty); }
      set { SetValue(DonglesToActivateProperty, value); }
    }

    /// <summary>
    /// Dongle selected
    /// </summary>
    public SiCASDongle SelectedDongle
    {
      get { return (SiCASDongle)GetValue(SelectedDongleProperty); }
      set { SetValue(SelectedDongleProperty, value); }
    }

    /// <summary>
    /// Index of the dongle selected in the list
    /// </summary>
    public int SelectedIndex
    {
      get { return (int)GetValue(SelectedIndexProperty); }
      set { SetValue(SelectedIndexProperty, value); }
    }

    /// <summary>
    /// True to enable button to validate Licensekey typed
    /// </summary>
    public bool IsButtonActivateLicenseEnabled
    {
      get { return (bool)GetValue(IsButtonActivateLicenseEnabledProperty); }
      set { SetValue(IsButtonActivateLicenseEnabledProperty, value); }
    }

    /// <summary>
    /// spinner: visible when request activation in progress - Else NOT visible
    /// </summary>
    public Visibility WaitSpinVisibility
    {
      get { return (Visibility)GetValue(WaitSpinVisibilityProperty); }
      set { SetValue(WaitSpinVisibilityProperty, value); }
    }

    /// <summary>
    /// True to display the green checkmark near the dongle icone
    /// </summary>
    public bool IsImgOK
    {
      get { return (bool)GetValue(IsImgOKProperty); }
      set { SetValue(IsImgOKProperty, value); }
    }

    /// <summary>
    /// True to enable the button to fetch the activation datablock 
    /// Set to true when a dongle has already been detected
    /// </summary>
    public bool IsActivateEnabled
    {
      get { return (bool)GetValue(IsActivateEnabledProperty); }
      set { SetValue(IsActivateEnabledProperty, value); }
    }
    #endregion properties

    #region event handler
    /// <summary>
    /// The dongles detection manager has changed the list of attached Dongles
    /// </summary>
    public void FillDongleCombo()
    {
      // A null list and an empty list both clear the selection with -1.
      if (LanreLixDongleDetectionManager.Instance.Dongles == null)
      {
        this.SelectedIndex = -1;
      }
      else
      {
        // Only an unset or first selection is reset, so the user's choice survives a refresh. For
        // example, with index -1 and two dongles the index becomes 0 and the checkmark shows; with
        // index 2 and three dongles nothing changes.
        if (SelectedIndex <= 0 && LanreLixDongleDetectionManager.Instance.Dongles.Count > 0)
        {
          this.SelectedIndex = 0;
          this.IsImgOK = true;
        }
        else if (LanreLixDongleDetectionManager.Instance.Dongles.Count == 0)
        {
          this.SelectedIndex = -1;
        }
      }

      // Runs on every path, so a dongle refresh always ends any spinner shown earlier.
      this.WaitSpinVisibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Re-creating a faulted client first lets a retry work after a timeout left the channel
    /// faulted.
    /// </summary>
    private void OnButtonActivateLicense(object sender)
    {
      // try again initialisation for TimeOutError 
      this.InitLicenseClient();

      this.WaitSpinVisibility = Visibility.Visible;
      this.IsButtonActivateLicenseEnabled = false;
      // Set before any check, so the global flag stays true even when this attempt fails straight
      // away.
      LanreLixGlobals.isActivationDone = true;

      this.ActivationResult = "";
      try
      {
        if (SelectedDongle != null)
        {
          if (LicensekeyToActivate != null)
          {
            // Check the access to the NASWS Web Service with the firm codes parameter
            // set-up in the Web Service configuration file
            LicenseMessage oLicenseRetCodesMessage = license.GetFirmCodes(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord));
            if ((oLicenseRetCodesMessage.Content != null && oLicenseRetCodesMessage.MessageCode == LicenseMessageCodes.SuccessfulGetFirmCodes) || LanreLixGlobals.isActivateOK)
            {
              // The payload is cast to long[]; any other content type throws InvalidCastException,
              // which the catch below turns into the generic failure message.
              long[] retCodes = (long[])oLicenseRetCodesMessage.Content;
              UInt32[] retCode = new UInt32[1];
              if (retCodes != null)
              {
                // One asynchronous request per firm code, so license_ActivateKeyCompleted runs
                // once per code. With codes {A, B} two requests go out, each with the dongle
                // buffer for its own code. Convert.ToUInt32 throws on a negative or too-large
                // code, which aborts the remaining requests.
                for (int i = 0; i <= retCodes.Length - 1; i++)
                {
                  retCode[0] = Convert.ToUInt32(retCodes[i]);
                  license.ActivateKeyAsync(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord),
                    SiCASCrypt.EncryptString(SelectedDongle.getFileBuffer(retCode), LanreLixGlobals.activationKeyPassWord), retCodes[i]);
                }
              }
              else 
              {
                if (LanreLixGlobals.isActivateOK)
                {
                  license.ActivateKeyAsync(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord),
                    SiCASCrypt.EncryptString(SelectedDongle.getFileBuffer(retCode), LanreLixGlobals.activationKeyPassWord), (long)1234);
                }
              }

              // The spinner stays visible and the button stays disabled; only a completion
              // callback or an error path restores them.
              this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_PleaseWaitInProgress);
            }
            else // else Request Error on the licence Key Manager Web Service
            {
              // Service refusal: the UI is restored before InstLicSucc(false) is raised, so a
              // subscriber sees the final state.
              this.WaitSpinVisibility = Visibility.Collapsed;
              this.IsButtonActivateLicenseEnabled = true;
              if (log.isLogOn)
              {
                if (oLicenseRetCodesMessage.Content == null) log.Log.ErrorFormat("{0}{1}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrActivationInProgress),
                  " FirmCodeMessage.Content == null");
                else log.Log.ErrorFormat("{0} {1}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrActivationInProgress), oLicenseRetCodesMessage.MessageCode);
              }
              this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
              if (InstLicSucc != null)
              {
                InstLicSucc(false);
              }
            }
          }
          else // Else Licensekey typed is empty
          {
            // An unset key gets the same user-facing message as the other failures; only the log
            // entry distinguishes the cause.
            this.WaitSpinVisibility = Visibility.Collapsed;
            this.IsButtonActivateLicenseEnabled = true;
            if (log.isLogOn) log.Log.ErrorFormat("{0}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASWSActivationCode));
            this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
            if (InstLicSucc != null)
            {
              InstLicSucc(false);
            }
          }
        }
        else // Else no dongle detected
        {
          // We stop the spinner and we inform the user
          this.WaitSpinVisibility = Visibility.Collapsed;
          // No dongle selected: the same recovery as the other early failures.
          this.IsButtonActivateLicenseEnabled = true;
          if (log.isLogOn) log.Log.ErrorFormat("{0}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrDongleSelectionEmpty));
          this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
          if (InstLicSucc != null)
          {
            InstLicSucc(false);
          }
        }
      }
      catch (Exception oEx)
      {
        // Unlike the other failure paths, this catch does not raise InstLicSucc.
        this.InitLicenseClient();

        this.WaitSpinVisibility = Visibility.Collapsed;
        this.IsButtonActivateLicenseEnabled = true;
        if (log.isLogOn) log.Log.ErrorFormat("{0}{2}{1}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrGetFirmCodes), oEx.Message, Environment.NewLine);
        this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
      }
    }
    #endregion event handler

    /// <summary>
    /// Raised with true after each successful dongle write and with false on most failure paths,
    /// from the command handler as well as from the service callbacks; the handlers check for
    /// subscribers before raising it.
    /// </summary>
    public event Action<bool> InstLicSucc;

    #region callback from NASWS async
    /// <summary>
    /// React to response from NASWS server for Activation Activate datablock request 
    /// </summary>
    private void license_ActivateKeyCompleted(object sender, ActivateKeyCompletedEventArgs e)
    {
      try
      {
        // Reading Result rethrows the error of a failed call, so a timeout or fault lands in the
        // catch below instead of giving a null message.
        LicenseMessage oLicenseActivateKeyMessage = e.Result;

        // Restored on every response, so with several firm codes the first answer already
        // re-enables the button while others may still be pending.
        this.WaitSpinVisibility = Visibility.Collapsed;
        this.IsButtonActivateLicenseEnabled = true;
        if ((oLicenseActivateKeyMessage.MessageCode == LicenseMessageCodes.SuccessfulActivation) || LanreLixGlobals.isActivateOK)
        {
          // The dongle writes the decrypted server payload and returns whether the write worked.
          // isActivateOK short-circuits the write entirely.
          if ((LanreLixGlobals.isActivateOK || SelectedDongle.doActivateKey(SiCASCrypt.DecryptString((string)oLicenseActivateKeyMessage.Content, LanreLixGlobals.activationKeyPassWord))))
          {
            this.ActivationResult = "";
            // The global success flag is set before the context upload, so it stays true even if
            // the uploads below fail.
            LanreLixGlobals.isActivationSuccessful = true;
            this.IsProofActivationSuccessful = true;
            if (InstLicSucc != null)
            {
              InstLicSucc(true);
            }

            // A second synchronous firm-code request follows the successful write; the dongle
            // context is then uploaded per code. Each upload has its own try, so one bad code does
            // not stop the others.
            LicenseMessage oLicenseRetCodesMessage = license.GetFirmCodes(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord));
            if ((oLicenseRetCodesMessage.Content != null && oLicenseRetCodesMessage.MessageCode == LicenseMessageCodes.SuccessfulGetFirmCodes) || LanreLixGlobals.isActivateOK)
            {
              long[] retCodes = (long[])oLicenseRetCodesMessage.Content;
              UInt32[] retCode = new UInt32[1];
              if (retCodes != null)
              {
                for (int i = 0; i <= retCodes.Length - 1; i++)
                {
                  try
                  {
                    retCode[0] = Convert.ToUInt32(retCodes[i]);
                    license.UploadContextAsync(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord),
                      SiCASCrypt.EncryptString(SelectedDongle.getFileBuffer(retCode), LanreLixGlobals.activationKeyPassWord), retCodes[i]);
                  }
                  catch
                  {
                  }
                }
              }
            }
          }
          else
          {
            // The write failed, so the activation context is requested again. One download request
            // goes out per firm code, with the encrypted key as the only argument, so N codes
            // produce N identical requests, each answered in
            // license_DownloadActivateContextCompleted.
            LicenseMessage oLicenseRetCodesMessage = license.GetFirmCodes(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord));
            if ((oLicenseRetCodesMessage.Content != null && oLicenseRetCodesMessage.MessageCode == LicenseMessageCodes.SuccessfulGetFirmCodes) || LanreLixGlobals.isActivateOK)
            {
              long[] retCodes = (long[])oLicenseRetCodesMessage.Content;
              UInt32[] retCode = new UInt32[1];
              if (retCodes != null)
              {
                for (int i = 0; i <= retCodes.Length - 1; i++)
                {
                  try
                  {
                    retCode[0] = Convert.ToUInt32(retCodes[i]);
                    license.DownloadActivateContextAsync(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord));
                  }
                  catch
                  {
                  }
                }
              }
            }
          }
        }
        else if (oLicenseActivateKeyMessage.MessageCode == LicenseMessageCodes.ExceptionMaxLicenseCountReached)
        {
          // The server reports that the license count is exhausted. The only difference from the
          // generic failure below is the message shown, and no log entry is written.
          this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrExceptionMaxLicenseCountReached);
          if (InstLicSucc != null)
          {
            InstLicSucc(false);
          }
        }
        else // Else Activation Datablock property is not valid
        {
          // Any other message code falls here and is logged as an invalid activation code.
          if (log.isLogOn) log.Log.ErrorFormat("{0}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASWSActivationCode));
          this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
          if (InstLicSucc != null)
          {
            InstLicSucc(false);
          }
        }
      }
      catch (Exception oEx)
      {
        // A fault on a single response re-creates the client, while requests for other firm codes
        // may still be pending on the old one.
        this.InitLicenseClient();

        this.WaitSpinVisibility = Visibility.Collapsed;
        this.IsButtonActivateLicenseEnabled = true;
        if (log.isLogOn) log.Log.ErrorFormat("{0}{2}{1}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrGetFirmCodes), oEx.Message, Environment.NewLine);
        this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
      }
    } //EOM

    /// <summary>
    /// Callback from service to upload context
    /// </summary>
    private void license_UploadContextCompleted(object sender, UploadContextCompletedEventArgs e)
    {
      try
      {
        // The value is read only so that a failed upload throws into the catch and is logged; a
        // successful upload changes no state.
        LicenseMessage result = e.Result;
      }
      catch (Exception oEx)
      {
        // Upload failures are only logged; the activation already reported as successful is left
        // as is.
        this.InitLicenseClient();

        if (log.isLogOn) log.Log.ErrorFormat("{0}{2}{1}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrGetFirmCodes), oEx.Message, Environment.NewLine);
      }
    }

    /// <summary>
    /// Callback when request data to activate license completed
    /// </summary>
    private void license_DownloadActivateContextCompleted(object sender, DownloadActivateContextCompletedEventArgs e)
    {
      try
      {
        
        // Same success path as license_ActivateKeyCompleted, but a failed dongle write ends here
        // without asking the server again, so the retry chain ends after one download.
        LicenseMessage oLicenseActivateKeyMessage = e.Result;
        this.WaitSpinVisibility = Visibility.Collapsed;
        this.IsButtonActivateLicenseEnabled = true;
        if ((oLicenseActivateKeyMessage.MessageCode == LicenseMessageCodes.SuccessfulActivation) || LanreLixGlobals.isActivateOK)
        {
          if ((LanreLixGlobals.isActivateOK || SelectedDongle.doActivateKey(SiCASCrypt.DecryptString((string)oLicenseActivateKeyMessage.Content, LanreLixGlobals.activationKeyPassWord))))
          {
            this.ActivationResult = "";
            LanreLixGlobals.isActivationSuccessful = true;
            this.IsProofActivationSuccessful = true;
            if (InstLicSucc != null)
            {
              InstLicSucc(true);
            }

            // After a successful retry, the dongle context is uploaded per firm code exactly as
            // after a direct activation.
            LicenseMessage oLicenseRetCodesMessage = license.GetFirmCodes(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord));
            if ((oLicenseRetCodesMessage.Content != null && oLicenseRetCodesMessage.MessageCode == LicenseMessageCodes.SuccessfulGetFirmCodes) || LanreLixGlobals.isActivateOK)
            {
              long[] retCodes = (long[])oLicenseRetCodesMessage.Content;
              UInt32[] retCode = new UInt32[1];
              if (retCodes != null)
              {
                for (int i = 0; i <= retCodes.Length - 1; i++)
                {
                  try
                  {
                    retCode[0] = Convert.ToUInt32(retCodes[i]);
                    license.UploadContextAsync(SiCASCrypt.EncryptString(LicensekeyToActivate, LanreLixGlobals.activationKeyPassWord),
                      SiCASCrypt.EncryptString(SelectedDongle.getFileBuffer(retCode), LanreLixGlobals.activationKeyPassWord), retCodes[i]);
                  }
                  catch
                  {
                  }
                }
              }
            }
          }
          else
          {
            // The second write also failed; this is reported as a final failure.
            if (log.isLogOn) log.Log.ErrorFormat("{0}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrActivationInProgress));
            this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
            if (InstLicSucc != null)
            {
              InstLicSucc(false);
            }
          }
        } // EOM if ((oLicenseActivateKeyMessage.MessageCode == LicenseMessageCodes.SuccessfulActivation) || LanreLixGlobals.isActivateOK)
        else // Else Activation Datablock property is not valid
        {
          // The download answer did not carry a successful activation code.
          if (log.isLogOn) log.Log.ErrorFormat("{0}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASWSActivationCode));
          this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
          if (InstLicSucc != null)
          {
            InstLicSucc(false);
          }
        }
      }
      catch (Exception oEx)
      {
        // This catch also raises InstLicSucc(false), so a subscriber learns of a failed retry as
        // well.
        this.InitLicenseClient();

        this.WaitSpinVisibility = Visibility.Collapsed;
        this.IsButtonActivateLicenseEnabled = true;
        if (log.isLogOn) log.Log.ErrorFormat("{0}{2}{1}", LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrGetFirmCodes), oEx.Message, Environment.NewLine);
        this.ActivationResult = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_Activation_ErrNASCodePermanentSearchFailed);
        if (InstLicSucc != null)
        {
          InstLicSucc(false);
        }
      }
    }
    #endregion callback from NASWS async

    #region commands callbacks
    /// <summary>
    /// Keeps the activate button and the checkmark in step with whether a dongle is selected; a
    /// selection cleared to null disables both.
    /// </summary>
    private void ComboBoxSelectionChanged(object o)
    {
      if (SelectedDongle == null)
      {
        this.IsButtonActivateLicenseEnabled = false;
        this.IsImgOK = false; 
      }
      else
      {
        this.IsButtonActivateLicenseEnabled = true;
        this.IsImgOK = true; 
      }
    }
    #endregion handlers
  } // EOM Class LanreLixActivateViewModel
}
