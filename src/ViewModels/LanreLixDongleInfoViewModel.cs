/*
 * Shows the dongles that a LanreLixDongleDetectionManager found; that manager must be assigned
 * before FillDongleInfo, RefreshDongleInfo or DoFirmwareUpdate is called. FillDongleInfo shapes
 * each dongle's product names through the shared LanreLixGlobals.ProductMngr and publishes a copy
 * of the list. The activation text is read from the global activation flags. For firmware,
 * WarnFirmwareUpdate shows the warning, and the continue command hides it and asks the user.
 * DoFirmwareUpdate then rewrites every dongle older than LanreLixGlobals.firmwareToCheck with the
 * tabs locked, and finally starts a new detection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NASCommonResources;
using NASDongle;

namespace TalveTor.ViewModels
{
    /// <summary>
    /// View model for the dongle information step: the detected dongles with their products, the
    /// result of the activation, and the firmware update of an outdated dongle.
    /// </summary>
    public class LanreLixDongleInfoViewModel : DependencyObject
    {
        /// <summary>
        /// Created on first get and cached.
        /// </summary>
        private ICommand _continueFirmwareUpdateCommand;

        public static DependencyProperty DongleDetectionManagerProperty = DependencyProperty.Register("DongleDetectionManager", typeof(LanreLixDongleDetectionManager), typeof(LanreLixDongleInfoViewModel));
        public static DependencyProperty DonglesProperty = DependencyProperty.Register("Dongles", typeof(List<SiCASDongle>), typeof(LanreLixDongleInfoViewModel));
        public static DependencyProperty ActivationTextProperty = DependencyProperty.Register("ActivationText", typeof(string), typeof(LanreLixDongleInfoViewModel));
        public static DependencyProperty ButtonWarningContinueIsEnabledProperty = DependencyProperty.Register("ButtonWarningContinueIsEnabled", typeof(bool), typeof(LanreLixDongleInfoViewModel));
        /// <summary>
        /// The two Visibility properties start Collapsed through their metadata; the other
        /// properties default to false or null.
        /// </summary>
        public static DependencyProperty WarningVisibilityProperty = DependencyProperty.Register("WarningVisibility", typeof(Visibility), typeof(LanreLixDongleInfoViewModel),
                                                                          new PropertyMetadata(Visibility.Collapsed));
        public static DependencyProperty TextAutoUpdateVisibilityProperty = DependencyProperty.Register("TextAutoUpdateVisibility", typeof(Visibility), typeof(LanreLixDongleInfoViewModel),
                                                                          new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Reads the global flags once at creation; later changes show only after SetActivationText
        /// runs again, as RefreshDongleInfo does.
        /// </summary>
        public LanreLixDongleInfoViewModel()
        {
            SetActivationText();
        }

        public LanreLixDongleDetectionManager DongleDetectionManager
        {
            get { return (LanreLixDongleDetectionManager)GetValue(DongleDetectionManagerProperty); }
            set { SetValue(DongleDetectionManagerProperty, value); }
        }

        /// <summary>The detected dongles, with the product names shown for them.</summary>
        public List<SiCASDongle> Dongles
        {
            get { return (List<SiCASDongle>)GetValue(DonglesProperty); }
            set { SetValue(DonglesProperty, value); }
        }

        public string ActivationText
        {
            get { return (string)GetValue(ActivationTextProperty); }
            set { SetValue(ActivationTextProperty, value); }
        }

        /// <summary>The firmware update may go on from the warning only with exactly one dongle attached.</summary>
        public bool ButtonWarningContinueIsEnabled
        {
            get { return (bool)GetValue(ButtonWarningContinueIsEnabledProperty); }
            set { SetValue(ButtonWarningContinueIsEnabledProperty, value); }
        }

        /// <summary>Warning that several dongles are attached while one needs a firmware update.</summary>
        public Visibility WarningVisibility
        {
            get { return (Visibility)GetValue(WarningVisibilityProperty); }
            set { SetValue(WarningVisibilityProperty, value); }
        }

        public Visibility TextAutoUpdateVisibility
        {
            get { return (Visibility)GetValue(TextAutoUpdateVisibilityProperty); }
            set { SetValue(TextAutoUpdateVisibilityProperty, value); }
        }

        public ICommand ContinueFirmwareUpdateCommand
        {
            get { return _continueFirmwareUpdateCommand ?? (_continueFirmwareUpdateCommand = new LanreLixRelayCommand(new Action<object>(OnContinueFirmwareUpdate))); }
        }

        public event Action DisableTabs;
        public event Action EnableTabs;

        /// <summary>
        /// Takes the dongles of the last detection; with the product filter (/oem) their products are
        /// renamed, otherwise sorted by name.
        /// </summary>
        public void FillDongleInfo()
        {
            // A null list from the manager counts as empty, so Dongles ends up an empty list, not
            // null.
            List<SiCASDongle> dongles = DongleDetectionManager.Dongles ?? new List<SiCASDongle>();
            foreach (SiCASDongle dongle in dongles)
            {
                // The filter flag is read from the shared ProductMngr; the /oem argument decides
                // which manager is there.
                if (LanreLixGlobals.ProductMngr.IsFilterEnabled)
                {
                    LanreLixGlobals.ProductMngr.UpdateProductNames(dongle);
                }
                else
                {
                    LanreLixGlobals.ProductMngr.SortProductNames(dongle);
                }
            }
            // ToList makes a new list, so SetValue sees a different reference and notifies
            // bindings even when the manager hands back the same list object.
            Dongles = dongles.ToList();
        }

        /// <summary>After an activation: shows its result and detects the dongles again to show what they hold now.</summary>
        public void RefreshDongleInfo()
        {
            // The text is set first from the current flags, then a new detection is started.
            SetActivationText();
            DongleDetectionManager.StartDongleDetection(false);
        }

        public void SetActivationText()
        {
            // Three outcomes: not done gives NotDone; done and successful gives Successful; done
            // and not successful gives Failed. isActivationSuccessful is ignored until
            // isActivationDone is set.
            LanreLixResourceManager.SiEStringResource text = LanreLixResourceManager.SiEStringResource.IDS_ActivationNotDone;
            if (LanreLixGlobals.isActivationDone)
            {
                text = LanreLixGlobals.isActivationSuccessful ? LanreLixResourceManager.SiEStringResource.IDS_ActivationSuccessful : LanreLixResourceManager.SiEStringResource.IDS_ActivationFailed;
            }
            ActivationText = LanreLixResourceManager.GetResourceString(text);
        }

        public void WarnFirmwareUpdate()
        {
            WarningVisibility = Visibility.Visible;
        }

        /// <summary>Asks whether the outdated dongle is to be updated, and updates it.</summary>
        public void StartFirmwareUpdate()
        {
            // Only Yes starts the update; No or closing the box updates nothing, and the warning
            // stays hidden.
            if (MessageBox.Show(LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_FirmwareUpdateQuestion),
                                LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_FirmwareUpdateCaption),
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DoFirmwareUpdate();
            }
        }

        /// <summary>Updates the outdated dongle with every step locked, then detects the dongles again.</summary>
        public void DoFirmwareUpdate()
        {
            // The flags are set and the tabs locked before any dongle is touched, so other code
            // can see that an update is running.
            LanreLixGlobals.isFirmwareUpdateProcessing = true;
            DongleDetectionManager.IsFirmwareUpdateComplete = false;
            DisableTabs?.Invoke();

            // Version compares component by component: 6.80 against 7.0 is older and updated, but
            // 6.80 against 6.9 is newer, because 80 > 9. When firmwareToCheck is null,
            // CompareTo(null) reports every dongle as newer, so none is updated.
            foreach (SiCASDongle dongle in DongleDetectionManager.Dongles.Where(d => d.FirmwareVersion < LanreLixGlobals.firmwareToCheck))
            {
                // Runs synchronously on the calling thread, one dongle after another.
                dongle.doUpdateFirmware(LanreLixGlobals.firmwareToCheck);
            }

            // Reset only after every outdated dongle has been handled.
            LanreLixGlobals.isFirmwareUpdateProcessing = false;
            DongleDetectionManager.IsFirmwareUpdateComplete = true;
            WarningVisibility = Visibility.Collapsed;
            TextAutoUpdateVisibility = Visibility.Collapsed;
            EnableTabs?.Invoke();
            // Detects again so the list shows the new firmware versions.
            DongleDetectionManager.StartDongleDetection(false);
        }

        private void OnContinueFirmwareUpdate(object sender)
        {
            // Hidden before the question, so declining does not bring the warning back.
            WarningVisibility = Visibility.Collapsed;
            StartFirmwareUpdate();
        }
    }
}
