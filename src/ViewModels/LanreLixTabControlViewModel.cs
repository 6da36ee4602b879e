/*
 * Runs a tabbed setup wizard. It creates one view model per tab, listens to their events and to
 * the shared LanreLixDongleDetectionManager singleton, and reacts by enabling tabs and switching
 * the selected one. The steps run introduction, connection check, dongle detection, license key
 * check and activation, with the dongle info tab used for results and firmware updates. Tabs are
 * found at run time by walking from SelectedItem up to its TabControl, so SelectedItem must
 * already hold a TabItem in the visual tree before any handler switches tabs.
 * TabControlLoadedCommand starts dongle detection and, when LanreLixGlobals.autoConnect is set,
 * the connection check.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Configuration;
using System.Windows.Media;
using NASDongle;

namespace TalveTor.ViewModels
{
    public class LanreLixTabControlViewModel : DependencyObject
    {
        /// <summary>
        /// Private references to the same child instances exposed through the dependency properties
        /// below; the constructor assigns both.
        /// </summary>
        private LanreLixIntroductionViewModel _introductionViewModel;
        private LanreLixConnectionViewModel _connectionViewModel;
        private LanreLixDongleViewModel _dongleViewModel;
        private LanreLixLicensekeyViewModel _licensekeyViewModel;
        private LanreLixActivateViewModel _activateViewModel;
        private LanreLixDongleInfoViewModel _dongleInfoViewModel;

        #region Commands
        private ICommand _tabControlLoadedCommand;

        /// <summary>
        /// Created on first access and then cached, so every read returns the same command
        /// instance.
        /// </summary>
        public ICommand TabControlLoadedCommand
        {
            get { return _tabControlLoadedCommand ?? (_tabControlLoadedCommand = new LanreLixRelayCommand(OnTabControlLoaded)); }
        }

        private ICommand _minimizeWindowCommand;
        public ICommand MinimizeWindowCommand
        {
            get { return _minimizeWindowCommand ?? (_minimizeWindowCommand = new LanreLixRelayCommand(MinimizeWindow)); }
        }

        private ICommand _closeWindowCommand;
        public ICommand CloseWindowCommand
        {
            get { return _closeWindowCommand ?? (_closeWindowCommand = new LanreLixRelayCommand(CloseWindow)); }
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Every tab switch in this class is done by assigning this property, and both tab lookups
        /// start their visual-tree walk from its current value.
        /// </summary>
        public static DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(TabItem), typeof(LanreLixTabControlViewModel));

        public TabItem SelectedItem
        {
            get { return (TabItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        
        /// <summary>
        /// The introduction and connection steps start enabled. The dongle, license and activation
        /// steps start disabled and have change callbacks that can auto-advance to their tab.
        /// </summary>
        public static DependencyProperty IsEnabledIntroductionProperty =
            DependencyProperty.Register("IsEnabledIntroduction", typeof(bool), typeof(LanreLixTabControlViewModel), new PropertyMetadata(true));

        public bool IsEnabledIntroduction
        {
            get { return (bool)GetValue(IsEnabledIntroductionProperty); }
            set { SetValue(IsEnabledIntroductionProperty, value); }
        }
        
        public static DependencyProperty IsEnabledConnectionProperty =
            DependencyProperty.Register("IsEnabledConnection", typeof(bool), typeof(LanreLixTabControlViewModel), new PropertyMetadata(true));

        public bool IsEnabledConnection
        {
            get { return (bool)GetValue(IsEnabledConnectionProperty); }
            set { SetValue(IsEnabledConnectionProperty, value); }
        }

        /// <summary>
        /// WPF runs the change callback only when the value really changes, so setting the current
        /// value again does not advance. Handlers that must move the user therefore also call
        /// SetTabItem themselves.
        /// </summary>
        public static DependencyProperty IsEnabledDongleProperty =
            DependencyProperty.Register("IsEnabledDongle", typeof(bool), typeof(LanreLixTabControlViewModel), new PropertyMetadata(false, OnIsEnabledDongleChanged));

        public bool IsEnabledDongle
        {
            get { return (bool)GetValue(IsEnabledDongleProperty); }
            set { SetValue(IsEnabledDongleProperty, value); }
        }

        public static DependencyProperty IsEnabledLicenseProperty =
            DependencyProperty.Register("IsEnabledLicense", typeof(bool), typeof(LanreLixTabControlViewModel), new PropertyMetadata(false, OnIsEnabledLicenseChanged));

        public bool IsEnabledLicense
        {
            get { return (bool)GetValue(IsEnabledLicenseProperty); }
            set { SetValue(IsEnabledLicenseProperty, value); }
        }

        public static DependencyProperty IsEnabledActivationProperty =
            DependencyProperty.Register("IsEnabledActivation", typeof(bool), typeof(LanreLixTabControlViewModel), new PropertyMetadata(false, OnIsEnabledActivationChanged));

        public bool IsEnabledActivation
        {
            get { return (bool)GetValue(IsEnabledActivationProperty); }
            set { SetValue(IsEnabledActivationProperty, value); }
        }

        #endregion

        #region Children
        public static DependencyProperty IntroductionViewModelProperty =
            DependencyProperty.Register("IntroductionViewModel", typeof(LanreLixIntroductionViewModel), typeof(LanreLixTabControlViewModel));
        public LanreLixIntroductionViewModel IntroductionViewModel
        {
            get { return (LanreLixIntroductionViewModel)GetValue(IntroductionViewModelProperty); }
            set { SetValue(IntroductionViewModelProperty, value); }
        }

        public static DependencyProperty ConnectionViewModelProperty =
            DependencyProperty.Register("ConnectionViewModel", typeof(LanreLixConnectionViewModel), typeof(LanreLixTabControlViewModel));
        public LanreLixConnectionViewModel ConnectionViewModel
        {
            get { return (LanreLixConnectionViewModel)GetValue(ConnectionViewModelProperty); }
            set { SetValue(ConnectionViewModelProperty, value); }
        }

        public static DependencyProperty DongleViewModelProperty =
            DependencyProperty.Register("DongleViewModel", typeof(LanreLixDongleViewModel), typeof(LanreLixTabControlViewModel));
        public LanreLixDongleViewModel DongleViewModel
        {
            get { return (LanreLixDongleViewModel)GetValue(DongleViewModelProperty); }
            set { SetValue(DongleViewModelProperty, value); }
        }

        public static DependencyProperty LicensekeyViewModelProperty =
            DependencyProperty.Register("LicensekeyViewModel", typeof(LanreLixLicensekeyViewModel), typeof(LanreLixTabControlViewModel));
        public LanreLixLicensekeyViewModel LicensekeyViewModel
        {
            get { return (LanreLixLicensekeyViewModel)GetValue(LicensekeyViewModelProperty); }
            set { SetValue(LicensekeyViewModelProperty, value); }
        }

        public static DependencyProperty ActivateViewModelProperty =
            DependencyProperty.Register("ActivateViewModel", typeof(LanreLixActivateViewModel), typeof(LanreLixTabControlViewModel));
        public LanreLixActivateViewModel ActivateViewModel
        {
            get { return (LanreLixActivateViewModel)GetValue(ActivateViewModelProperty); }
            set { SetValue(ActivateViewModelProperty, value); }
        }

        public static DependencyProperty DongleInfoViewModelProperty =
            DependencyProperty.Register("DongleInfoViewModel", typeof(LanreLixDongleInfoViewModel), typeof(LanreLixTabControlViewModel));
        public LanreLixDongleInfoViewModel DongleInfoViewModel
        {
            get { return (LanreLixDongleInfoViewModel)GetValue(DongleInfoViewModelProperty); }
            set { SetValue(DongleInfoViewModelProperty, value); }
        }

        /// <summary>
        /// Copied from the main window's title when the tab control loads.
        /// </summary>
        public static DependencyProperty WindowTitleProperty =
            DependencyProperty.Register("WindowTitle", typeof(string), typeof(LanreLixTabControlViewModel));
        public string WindowTitle
        {
            get { return (string)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }
        #endregion

        /// <summary>
        /// Raised from SetInfos: true when the license key handed to activation has non-blank text,
        /// false otherwise.
        /// </summary>
        public event Action<bool> LicensekeyActivateHasText;

        #region Constructor
        /// <summary>
        /// Children are created and their events hooked, then published and given the detection
        /// manager, before this instance subscribes to the manager's own events.
        /// </summary>
        public LanreLixTabControlViewModel()
        {
            // Create ViewModels for tab items
            _introductionViewModel = new LanreLixIntroductionViewModel();
            _connectionViewModel = new LanreLixConnectionViewModel();
            _dongleViewModel = new LanreLixDongleViewModel();
            _licensekeyViewModel = new LanreLixLicensekeyViewModel();
            _activateViewModel = new LanreLixActivateViewModel();
            _dongleInfoViewModel = new LanreLixDongleInfoViewModel();

            // Attach to events of the ViewModels
            _activateViewModel.InstLicSucc += Activate_InstLicSucc;
            _connectionViewModel.ConnectionCheckSucc += Connection_ConnectionCheckSucc;
            _connectionViewModel.ConnectionCheckFail += Connection_ConnectionCheckFail;
            _introductionViewModel.IntroductionNext += Introduction_IntroductionNext;
            _licensekeyViewModel.LicenseKeyNext += Licensekey_LicenseKeyNext;
            _licensekeyViewModel.ProofLicenseSucc += Licensekey_ProofLicenseSucc;
            _licensekeyViewModel.ProofLicenseLock += Licensekey_ProofLicenseLock;
            _dongleInfoViewModel.DisableTabs += DongleInfo_DisableTabs;
            _dongleInfoViewModel.EnableTabs += DongleInfo_EnableTabs;

            // Easy access to the ViewModels
            IntroductionViewModel = _introductionViewModel;
            ConnectionViewModel = _connectionViewModel;
            DongleViewModel = _dongleViewModel;
            LicensekeyViewModel = _licensekeyViewModel;
            ActivateViewModel = _activateViewModel;
            DongleInfoViewModel = _dongleInfoViewModel;

            // Initialize global objects
            DongleViewModel.DongleDetectionManager = LanreLixDongleDetectionManager.Instance;
            DongleInfoViewModel.DongleDetectionManager = LanreLixDongleDetectionManager.Instance;
            ActivateViewModel.DongleDetectionManager = LanreLixDongleDetectionManager.Instance;


            // Attach to events of the DongleDetectionManager
            LanreLixDongleDetectionManager.Instance.DongleCheckStart += this.Dongle_DongleCheckStart;
            LanreLixDongleDetectionManager.Instance.DongleCheckFail += this.Dongle_DongleCheckFail;
            LanreLixDongleDetectionManager.Instance.DongleCheckSucc += this.Dongle_DongleCheckSucc;
            LanreLixDongleDetectionManager.Instance.doFirmwareUpdate += this.Dongle_DoFirmwareUpdate;
            LanreLixDongleDetectionManager.Instance.doAskFirmwareUpdate += this.Dongle_DoAskFirmwareUpdate;
            LanreLixDongleDetectionManager.Instance.doFirmwareWarning += this.Dongle_DoFirmwareUpdateWarning;
        }
        #endregion

        // Dependency properties are changed
        private static void OnIsEnabledDongleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Fires on changes to true and to false alike; OnIsEnabledChanged decides whether
            // anything is selected.
            NextTabItem(d, typeof(LanreLixDongleViewModel));
        }

        private static void OnIsEnabledLicenseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NextTabItem(d, typeof(LanreLixLicensekeyViewModel));
        }

        private static void OnIsEnabledActivationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NextTabItem(d, typeof(LanreLixActivateViewModel));
        }

        // Selects the next tab item
        private static void NextTabItem(DependencyObject d, Type type)
        {
            LanreLixTabControlViewModel target = d as LanreLixTabControlViewModel;

            if (target != null)
            {
                target.OnIsEnabledChanged(target.GetTabItem(type));
            }
        }

        // Triggers after an IsEnabled dependency property is changed
        private void OnIsEnabledChanged(object sender)
        {
            // Auto-advancing happens only in auto-connect mode; otherwise tabs change only through
            // the SetTabItem calls in the handlers.
            if (LanreLixGlobals.autoConnect)
            {
                // The TabItem's own IsEnabled is tested, not the property that just changed.
                TabItem sentTabitem = (TabItem)sender;
                // Stop the progress when there is no next item
                if (sentTabitem.IsEnabled && sentTabitem.Content != null)
                {
                    SelectedItem = sentTabitem;
                }
            }
        }

        private void MinimizeWindow(object sender)
        {
            // Both window commands act on Application.Current.MainWindow and ignore the command
            // parameter.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void CloseWindow(object sender)
        {
            Application.Current.MainWindow.Close();
        }


        #region EventHandler
        private void Activate_InstLicSucc(bool activationSuccessful)
        {
            // Dongle info is refreshed after every install result. The entered key is cleared only
            // on success, and the dongle info tab is shown in both cases.
            this.DongleInfoViewModel.RefreshDongleInfo();
            if (activationSuccessful) LicensekeyViewModel.LicenseKeyText = string.Empty;           
            this.SetTabItem(typeof(LanreLixDongleInfoViewModel));
        }

        private void Dongle_DongleCheckStart()
        {
            UpdateDongleStatusText();
        }

        private void Dongle_DongleCheckFail()
        {
            // Refreshes the info tab and the activation combo first, so both reflect the failed
            // check.
            DongleInfoViewModel.FillDongleInfo();
            ActivateViewModel.FillDongleCombo();
            if (ConnectionViewModel.IsProofConnectionSuccessful && IsEnabledDongle)
            { 
                // Only when the user is already on the license or activation tab are those later
                // steps disabled and the wizard sent back to the dongle tab; any other selected
                // tab stays as it is.
                if (SelectedItem == GetTabItem(typeof(LanreLixLicensekeyViewModel)) || SelectedItem == GetTabItem(typeof(LanreLixActivateViewModel)))
                {
                    IsEnabledLicense = false;
                    IsEnabledActivation = false;
                    SetTabItem(typeof(LanreLixDongleViewModel));
                }
            }
        }

        private void Dongle_DongleCheckSucc()
        {
            DongleInfoViewModel.FillDongleInfo();
            ActivateViewModel.FillDongleCombo();
            
            // The warning's continue button is enabled only when exactly one dongle is detected;
            // zero, or two or more, disable it.
            DongleInfoViewModel.ButtonWarningContinueIsEnabled = LanreLixDongleDetectionManager.Instance.Dongles.Count == 1;

            // just connected
            if (SelectedItem == GetTabItem(typeof(LanreLixDongleViewModel)) && IsEnabledDongle && DongleViewModel.DongleDetectionManager.IsProofDongleSuccessful)
            {
                // Advances only from the dongle tab with that step enabled and the dongle proven,
                // so a successful check while another tab is shown does not move the user.
                IsEnabledLicense = true;
                SetTabItem(typeof(LanreLixLicensekeyViewModel));
            }
        }

        private void Dongle_DoAskFirmwareUpdate()
        {
            // Shows the automatic-update text, then switches to the info tab and starts the update
            // there.
            DongleInfoViewModel.TextAutoUpdateVisibility = Visibility.Visible;
            SetTabItem(typeof(LanreLixDongleInfoViewModel));
            DongleInfoViewModel.StartFirmwareUpdate();
        }

        private void Dongle_DoFirmwareUpdate()
        { 
            // Locks every step, which already selects the info tab, before the forced update runs.
            DongleInfo_DisableTabs();
            SetTabItem(typeof(LanreLixDongleInfoViewModel));
            DongleInfoViewModel.DoFirmwareUpdate();
        }

        private void Dongle_DoFirmwareUpdateWarning()
        { 
            // The warning path switches tabs but leaves every step's enabled state unchanged.
            SetTabItem(typeof(LanreLixDongleInfoViewModel));
            DongleInfoViewModel.WarnFirmwareUpdate();
        }

        private void UpdateDongleStatusText()
        {
            DongleInfoViewModel.SetActivationText();
        }

        private void Connection_ConnectionCheckSucc()
        {
            // If a dongle is already proven and its step enabled, a good connection skips straight
            // to the license tab. Otherwise the dongle step is enabled only when the firmware
            // update is marked complete and none is in progress.
            if (LanreLixDongleDetectionManager.Instance.IsProofDongleSuccessful && IsEnabledDongle)
            {
                IsEnabledLicense = true;
                SetTabItem(typeof(LanreLixLicensekeyViewModel));
            }
            else if (DongleViewModel.DongleDetectionManager.IsFirmwareUpdateComplete && !LanreLixGlobals.isFirmwareUpdateProcessing)
            {
                IsEnabledDongle = true;
                SetTabItem(typeof(LanreLixDongleViewModel));
            }
        }

        private void Connection_ConnectionCheckFail()
        {
            // A failed connection withdraws the dongle and license steps and returns to the
            // connection tab.
            IsEnabledLicense = false;
            IsEnabledDongle = false;
            SetTabItem(typeof(LanreLixConnectionViewModel));
        }

        private void Introduction_IntroductionNext()
        {            
            SetTabItem(typeof(LanreLixConnectionViewModel));
        }

        private void Licensekey_LicenseKeyNext()
        {
            // Next does nothing until a successful license proof has enabled activation.
            if (IsEnabledActivation)
            {
                SetTabItem(typeof(LanreLixActivateViewModel));
            }
        }

        private void Licensekey_ProofLicenseSucc()
        {
            // Ignored while a firmware update is in progress.
            if (LicensekeyViewModel.IsProofLicenseSuccessful && !LanreLixGlobals.isFirmwareUpdateProcessing)
            {
                IsEnabledActivation = true;
                // Activation data is filled in before switching, so the activation tab opens with
                // the current dongles and key.
                SetInfos();
                SetTabItem(typeof(LanreLixActivateViewModel));
            }
        }

        private void Licensekey_ProofLicenseLock(TextBox tb)
        {
            IsEnabledActivation = false;
            SetTabItem(typeof(LanreLixLicensekeyViewModel));
            // Forces layout of the newly selected tab before the text box takes focus.
            tb.UpdateLayout();
            tb.Focus();
        }

        private void SetInfos()
        {
            // ToList copies the detected dongles as they are at this moment; the result is null
            // when the manager's list is null.
            ActivateViewModel.DonglesToActivate = DongleViewModel.DongleDetectionManager.Dongles?.ToList();
            ActivateViewModel.LicensekeyToActivate = LicensekeyViewModel.Licensekey;
            ActivateViewModel.ProductTicketInfoToActivate = LicensekeyViewModel.ProductTicketInfo;
            // A key that is only whitespace counts as having no text.
            if (string.IsNullOrWhiteSpace(ActivateViewModel.LicensekeyToActivate)) LicensekeyActivateHasText(false);
            else LicensekeyActivateHasText(true);
        }

        private void DongleInfo_DisableTabs()
        {
            // Also called directly before a forced firmware update. It turns off every step and
            // the activate button, leaving only the info tab selected.
            ActivateViewModel.IsActivateEnabled = false;
            IsEnabledActivation = false;
            IsEnabledConnection = false;
            IsEnabledDongle = false;
            IsEnabledIntroduction = false;
            IsEnabledLicense = false;
            SetTabItem(typeof(LanreLixDongleInfoViewModel));
        }
        private void DongleInfo_EnableTabs()
        {
            ActivateViewModel.IsActivateEnabled = true;
            // Re-enabling recomputes each step from the proof flags instead of restoring earlier
            // values. For example, with connection and dongle proven but the license not, Dongle
            // and License are enabled and Activation is disabled.
            IsEnabledActivation = ConnectionViewModel.IsProofConnectionSuccessful && LicensekeyViewModel.IsProofLicenseSuccessful && LanreLixDongleDetectionManager.Instance.IsProofDongleSuccessful;
            IsEnabledConnection = true;
            IsEnabledDongle = ConnectionViewModel.IsProofConnectionSuccessful;
            IsEnabledIntroduction = true;
            IsEnabledLicense = ConnectionViewModel.IsProofConnectionSuccessful && LanreLixDongleDetectionManager.Instance.IsProofDongleSuccessful;
            SetTabItem(typeof(LanreLixDongleInfoViewModel));
        }
        #endregion

        #region Helper
        private void SetTabItem(Type typeToSelect)
        {
            // Items must be TabItem objects. A tab matches when its content is a ContentControl
            // whose Content has exactly the given runtime type; subclasses do not match. With no
            // match, the selection stays unchanged.
            foreach (TabItem item in FindAncestor<TabControl>(SelectedItem).Items)
            {               
                if ((item.Content as ContentControl)?.Content.GetType() == typeToSelect)
                {
                    SelectedItem = item;
                    break;
                }
            }
        }

        private TabItem GetTabItem(Type itemType)
        {
            foreach (TabItem item in FindAncestor<TabControl>(SelectedItem).Items)
            {
                // Uses the same match as SetTabItem. It returns null when no tab holds that view
                // model type, so comparisons with SelectedItem come out false.
                if ((item.Content as ContentControl)?.Content.GetType() == itemType)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        private void OnTabControlLoaded(object sender)
        {
            try
            {
                // For example, MinFirmwareVersion "2.3.1" and AutoStartFirmwareUpdate "True"
                // (compared case-insensitively) give Version 2.3.1 and true. A missing or
                // malformed value throws, and the catch resets both settings to 1.0 and false
                // together, even if the first one was read.
                LanreLixGlobals.firmwareToCheck = new Version(ConfigurationManager.AppSettings["MinFirmwareVersion"]);
                LanreLixGlobals.doAutoStartFirmwareUpdate = ConfigurationManager.AppSettings["AutoStartFirmwareUpdate"].ToLower() == "true";
            }
            catch
            {
                LanreLixGlobals.firmwareToCheck = new Version(1, 0);
                LanreLixGlobals.doAutoStartFirmwareUpdate = false;
            }

            // Marked complete before detection starts; Connection_ConnectionCheckSucc needs this
            // flag to enable the dongle step.
            LanreLixDongleDetectionManager.Instance.IsFirmwareUpdateComplete = true;

            LanreLixDongleDetectionManager.Instance.StartDongleDetection(false);

            // In auto-connect mode the wizard jumps past the introduction to the connection tab
            // and starts the check at once.
            if (LanreLixGlobals.autoConnect)
            {
                SetTabItem(typeof(LanreLixConnectionViewModel));
                ConnectionViewModel.CheckConnection(this);
            }

            this.WindowTitle = Application.Current.MainWindow.Title;

        }

        #region Global helper
        // Finds the ancestor type T to a given DependencyObject (e.g. the TabControl to a given TabItem)
        public static T FindAncestor<T>(DependencyObject dependencyObject) where T : class
        {
            // The walk starts from the parent, so the given object itself is never returned even
            // when it is a T. It returns null when the root is reached without a match.
            DependencyObject target = dependencyObject;
            do
            {
                target = VisualTreeHelper.GetParent(target);
            }
            while (target != null && !(target is T));
            return target as T;
        }
        #endregion
    }
}
