/*
 * Lets the user enter an activation key and checks it against the license web service in two
 * asynchronous steps. Every text change runs TxtLicenseKeyTextChanged, which updates the result
 * flags and strips a trailing dash. Once the text is exactly 29 characters, it calls
 * proofLicensekey, which sends the trimmed, encrypted key to CanActivateLicenseAsync. That reply
 * either ends in a message or leads to a request for the product ticket info for the same key. The
 * second reply sets ProductTicketInfo, Licensekey and the success flags and raises
 * ProofLicenseSucc. proofLicensekey shows the spinner and locks the text box, and each completion
 * handler restores both.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TalveTor.NASWSLicense;
using NASCommonResources;
using System.Windows.Controls;
using NASCrypt;

namespace TalveTor.ViewModels
{
    public class LanreLixLicensekeyViewModel : DependencyObject
    {
        private ICommand _nextCommand;
        private ICommand _licenseKeyTextBoxLoadedCommand;
        private ICommand _licenseKeyTextChangedCommand;

        /// <summary>
        /// One client serves every check made by this view model, so handlers attached to it stay
        /// attached across checks.
        /// </summary>
        private SiASWSILicenseClient license = new SiASWSILicenseClient();

        public LanreLixLicensekeyViewModel()
        {
            // Both flags start false, so neither a success nor a failure state is shown before the
            // first check.
            IsProofLicenseSuccessful = false; 
            IsProofLicenseFail = false; 


            // Attached once here; it runs for the reply to each CanActivateLicenseAsync call.
            license.CanActivateLicenseCompleted += new EventHandler<CanActivateLicenseCompletedEventArgs>(license_CanActivateLicenseCompleted);      
        }

        /// <summary>
        /// Hidden by default and made visible only in proofLicensekey.
        /// </summary>
        public static DependencyProperty WaitSpinVisibilityProperty = DependencyProperty.Register("WaitSpinVisibility", typeof(Visibility), typeof(LanreLixLicensekeyViewModel),
                                                                          new PropertyMetadata(Visibility.Collapsed));
        public Visibility WaitSpinVisibility
        {
            get { return (Visibility)GetValue(WaitSpinVisibilityProperty); }
            set { SetValue(WaitSpinVisibilityProperty, value); }
        }


        /// <summary>
        /// Enabled by default; proofLicensekey disables it while the first request is out.
        /// </summary>
        public static DependencyProperty IsLicenseKeyTextEnabledProperty = DependencyProperty.Register("IsLicenseKeyTextEnabled", typeof(Boolean), typeof(LanreLixLicensekeyViewModel),
                                                                          new PropertyMetadata(true));
        public Boolean IsLicenseKeyTextEnabled
        {
            get { return (Boolean)GetValue(IsLicenseKeyTextEnabledProperty); }
            set { SetValue(IsLicenseKeyTextEnabledProperty, value); }
        }


        /// <summary>
        /// Starts as an empty string, so the Length and Trim calls in the text-changed handler do
        /// not meet null on the first edit.
        /// </summary>
        public static DependencyProperty LicenseKeyTextProperty = DependencyProperty.Register("LicenseKeyText", typeof(string), typeof(LanreLixLicensekeyViewModel),
                                                                          new PropertyMetadata(string.Empty));
        public string LicenseKeyText
        {
            get { return (string)GetValue(LicenseKeyTextProperty); }
            set { SetValue(LicenseKeyTextProperty, value); }
        }


        /// <summary>
        /// Unlike LicenseKeyText, this is set only after both service replies succeed, and it holds
        /// the trimmed text.
        /// </summary>
        public static DependencyProperty LicensekeyProperty = DependencyProperty.Register("Licensekey", typeof(string), typeof(LanreLixLicensekeyViewModel));
        public string Licensekey
        {
            get { return (string)GetValue(LicensekeyProperty); }
            set { SetValue(LicensekeyProperty, value); }
        }


        /// <summary>
        /// Holds the string content of the second service reply, or an empty string after a failed
        /// check.
        /// </summary>
        public static DependencyProperty ProductTicketInfoProperty = DependencyProperty.Register("ProductTicketInfo", typeof(string), typeof(LanreLixLicensekeyViewModel));
        public string ProductTicketInfo
        {
            get { return (string)GetValue(ProductTicketInfoProperty); }
            set { SetValue(ProductTicketInfoProperty, value); }
        }

        public static DependencyProperty IsProofLicenseSuccessfulProperty = DependencyProperty.Register("IsProofLicenseSuccessful", typeof(bool), typeof(LanreLixLicensekeyViewModel));
        public bool IsProofLicenseSuccessful
        {
            get { return (bool)GetValue(IsProofLicenseSuccessfulProperty); }
            set { SetValue(IsProofLicenseSuccessfulProperty, value); }
        }

        public static DependencyProperty IsProofLicenseFailProperty = DependencyProperty.Register("IsProofLicenseFail", typeof(bool), typeof(LanreLixLicensekeyViewModel));
        public bool IsProofLicenseFail
        {
            get { return (bool)GetValue(IsProofLicenseFailProperty); }
            set { SetValue(IsProofLicenseFailProperty, value); }
        }



        public static DependencyProperty LicenseMessageProperty = DependencyProperty.Register("LicenseMessage", typeof(string), typeof(LanreLixLicensekeyViewModel));
        public string LicenseMessage
        {
            get { return (string)GetValue(LicenseMessageProperty); }
            set { SetValue(LicenseMessageProperty, value); }
        }


        #region LicenseKeyTextBoxLoadedCommand
        public ICommand LicenseKeyTextBoxLoadedCommand
        {
            get
            {
                return _licenseKeyTextBoxLoadedCommand ?? (_licenseKeyTextBoxLoadedCommand = new LanreLixRelayCommand(new Action<object>(TextBoxLoaded)));
            }
        }
        #endregion

        #region LicenseKeyTextChangedCommand
        public ICommand LicenseKeyTextChangedCommand
        {
            get
            {
                return _licenseKeyTextChangedCommand ?? (_licenseKeyTextChangedCommand = new LanreLixRelayCommand(new Action<object>(TxtLicenseKeyTextChanged)));
            }
        }        
        #endregion
                
        public ICommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new LanreLixRelayCommand(new Action<object>(OnNextCommand))); }
        }

        // this method is called when the license key is about to be checked
        private void proofLicensekey()
        {
            // Shown here and hidden again at the start of license_CanActivateLicenseCompleted.
            WaitSpinVisibility = Visibility.Visible;
            // The key is trimmed and encrypted with LanreLixGlobals.activationKeyPassWord before it is
            // sent; the same transformation is repeated for the ticket request.
            license.CanActivateLicenseAsync(SiCASCrypt.EncryptString(LicenseKeyText.Trim(), LanreLixGlobals.activationKeyPassWord));
            LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_ActivationKeyIsBeingChecked);
            // Locking the box stops further edits to the key while the service is still checking
            // it.
            IsLicenseKeyTextEnabled = false;            
        }

        public event Action LicenseKeyNext;

        private void OnNextCommand(Object sender)
        {
            // The event is invoked directly, so a handler must be attached before the command
            // executes.
            LicenseKeyNext();
        }

        public event Action ProofLicenseSucc;

        //receive feedback when the license key is checked
        private void license_CanActivateLicenseCompleted(object sender, CanActivateLicenseCompletedEventArgs e)
        {
            // The UI is restored before anything else, so it comes back in every branch below,
            // including the catch.
            WaitSpinVisibility = Visibility.Collapsed;
            IsLicenseKeyTextEnabled = true;

            try
            {
                // Reading e.Result throws when the call failed or was cancelled, and a null result
                // fails on MessageCode. Both cases land in the catch and show the not-successful
                // message.
                LicenseMessage licenseMessage = e.Result;
                // LanreLixGlobals.isLicenseOK lets the flow continue to the ticket lookup whatever
                // message code the service returned.
                if (licenseMessage.MessageCode == LicenseMessageCodes.SuccessfulCanActivateLicense || LanreLixGlobals.isLicenseOK)
                {               
                    // Removing before adding leaves exactly one subscription. Repeated successful
                    // checks therefore run license_GetProductFromTicketCompleted once per reply,
                    // not once per earlier check.
                    license.GetProductTicketInfoFromTicketCompleted -= new EventHandler<GetProductTicketInfoFromTicketCompletedEventArgs>(license_GetProductFromTicketCompleted);
                    license.GetProductTicketInfoFromTicketCompleted += new EventHandler<GetProductTicketInfoFromTicketCompletedEventArgs>(license_GetProductFromTicketCompleted);
                    license.GetProductTicketInfoFromTicketAsync(SiCASCrypt.EncryptString(LicenseKeyText.Trim(), LanreLixGlobals.activationKeyPassWord));
                }
                else if (licenseMessage.MessageCode == LicenseMessageCodes.ExceptionMaxLicenseCountReached)
                {
                    // Only the message changes in this branch; the result flags keep whatever
                    // values they had before.
                    LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_LicenseKeyMaxCountReached);
                }
                else
                {
                    // Any other code counts as a failed check and clears earlier product info.
                    IsProofLicenseFail = true;
                    IsProofLicenseSuccessful = false;

                    ProductTicketInfo = String.Empty;
                    LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_LicenseKeyCheckNotSuccessful);
                }
            }
            catch
            {
                IsProofLicenseFail = true;
                IsProofLicenseSuccessful = false;

                ProductTicketInfo = string.Empty;
                LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_LicenseKeyCheckNotSuccessful);
            }
            
        }

        //receive the product ticket info for the checked license key
        private void license_GetProductFromTicketCompleted(object sender, GetProductTicketInfoFromTicketCompletedEventArgs e)
        {
            // The spinner and text box are reset here too, though the first handler already did so
            // before this request was sent.
            WaitSpinVisibility = Visibility.Collapsed;
            IsLicenseKeyTextEnabled = true;
            LicenseMessage licenseMessage = e.Result;

            // Success needs the success code and non-empty content. For example, a success code
            // whose Content is null or empty goes to the failure branch below. With isLicenseOK
            // set, both tests pass whatever the reply holds.
            if (licenseMessage.MessageCode == LicenseMessageCodes.SuccessfulGetProductTicketInfoFromTicket || LanreLixGlobals.isLicenseOK)
            {
                String productFromTicket = (String)(licenseMessage.Content);

                if (!string.IsNullOrEmpty(productFromTicket) || LanreLixGlobals.isLicenseOK)
                {
                    ProductTicketInfo = productFromTicket;

                    IsProofLicenseSuccessful = true;
                    IsProofLicenseFail = false;

                    LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_LicenseKeyCheckSuccessful);

                    // The key is kept trimmed, matching the text that was sent to the service.
                    Licensekey = LicenseKeyText.Trim();

                    // Raised last, after every property is set, so handlers see the final state; a
                    // handler must be attached.
                    ProofLicenseSucc();
                }
                else
                {
                    ProductTicketInfo = string.Empty;

                    IsProofLicenseSuccessful = false;
                    IsProofLicenseFail = true;

                    LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_LicenseKeyCheckNotSuccessful);
                                        
                }

            }
            else if (licenseMessage.MessageCode == LicenseMessageCodes.ExceptionMaxLicenseCountReached)
            {
                IsProofLicenseFail = true;
                IsProofLicenseSuccessful = false;

                LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_LicenseKeyMaxCountReached);
            }
            else
            {
                // The flags show failure, but LicenseMessage is not changed here. It keeps the
                // "being checked" text that proofLicensekey set.
                IsProofLicenseFail = true;
                IsProofLicenseSuccessful = false;
            }            
        }

        //the license key text has been changed
        private void TxtLicenseKeyTextChanged(object sender)
        {
            // Taken before any trailing dash is removed below, so both length checks that follow
            // use the untrimmed original length.
            int length = LicenseKeyText.Length;

            // Blank text or text under 29 characters marks failure and clears the message. For
            // example, 12 typed characters give IsProofLicenseFail true and an empty message.
            if (LicenseKeyText.Trim() == "" || length < 29)
            {
                IsProofLicenseFail = true;
                IsProofLicenseSuccessful = false;

                LicenseMessage = "";
            }

            //as soon as user changes the input once after a successful verification
            //the key should be tested again            
            if (IsProofLicenseSuccessful == true)
            {
                // A change after a success reverts to the failure state. With 29 or more
                // characters, the not-successful message is shown until the key is checked again.
                IsProofLicenseFail = true;
                IsProofLicenseSuccessful = false;

                if (length < 29)
                {
                    LicenseMessage = "";
                }
                else
                {
                    LicenseMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_LicenseKeyCheckNotSuccessful);
                }
            }

            // Null when the command parameter is not a TextBox; the caret update and
            // ProofLicenseLock are then skipped.
            TextBox containerTextBox = sender as TextBox;            

            if (LicenseKeyText.LastIndexOf('-') > -1)
            {
                // A dash as the last character is dropped. For example, "AB-" becomes "AB", and a
                // lone "-" becomes an empty string.
                if (LicenseKeyText.LastIndexOf('-') == LicenseKeyText.Length - 1)
                {
                    LicenseKeyText = LicenseKeyText.Substring(0, LicenseKeyText.Length - 1);
                    if (containerTextBox != null)
                    {
                        containerTextBox.CaretIndex = LicenseKeyText.Length + 1;
                    }
                }
            }

            // Only a length of exactly 29 starts the service check. Every other length, including
            // more than 29, raises ProofLicenseLock for the text box instead.
            if (LicenseKeyText.Length == 29)
            {
                proofLicensekey();
            }
            else
            {
                if (containerTextBox != null)
                {
                    ProofLicenseLock(containerTextBox);
                }
            }

        }

        /// <summary>
        /// Raised with the sender text box whenever the text is not 29 characters long; a handler
        /// must be attached by then.
        /// </summary>
        public event Action<TextBox> ProofLicenseLock;

        private void TextBoxLoaded(object sender)
        {
            TextBox textbox = sender as TextBox;


            try
            {
                // An empty key on load clears the failure flag, so no failure state is shown
                // before the user types. Exceptions from this step or from Focus are swallowed so
                // loading goes on.
                if (string.IsNullOrWhiteSpace(LicenseKeyText) == true)
                {
                    IsProofLicenseFail = false;
                }

                if (textbox != null)
                {
                    textbox.Focus();
                }
            }
            catch
            {
            }

        }

    }
}
