/*
 * Drives the dongle tab. Whenever the tab is built, loaded or tested, it asks LanreLixGlobals
 * whether maintenance is active and updates the bound DongleText and IsMaintenanceStatus. In
 * maintenance it marks the proof dongle unsuccessful and stops. Otherwise it shows the activation
 * description and starts dongle detection with a plug-in prompt. Detection state is shared with
 * the rest of the program through the LanreLixDongleDetectionManager singleton, not through this
 * view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NASCommonResources;

namespace TalveTor.ViewModels
{
    public class LanreLixDongleViewModel : DependencyObject
    {
        private ICommand _testDongleCommand;
        private ICommand _dongleTabLoadedCommand;

        public LanreLixDongleViewModel()
        {
            // Clears the shared success flag so a result from an earlier detection does not carry
            // into this view.
            LanreLixDongleDetectionManager.Instance.IsProofDongleSuccessful = false;

            // With autoConnect set, the plug-in prompt is placed on the singleton before the
            // status check runs; CheckDongles sets the same prompt again when maintenance is off.
            if (LanreLixGlobals.autoConnect)
            {
                LanreLixDongleDetectionManager.Instance.DongleMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_PlugInLanreLixDevice);

            }

            // Running the check here gives DongleText and IsMaintenanceStatus values before the
            // tab is first shown.
            CheckMaintenanceDonglesStatus();
        }


        public LanreLixDongleDetectionManager DongleDetectionManager
        {
            get { return (LanreLixDongleDetectionManager)GetValue(DongleDetectionManagerProperty); }
            set { SetValue(DongleDetectionManagerProperty, value); }
        }

        public string DongleText
        {
            get
            {
                return (string)GetValue(DongleTextProperty);
            }
            set
            {
                SetValue(DongleTextProperty, value);
            }
        }

        public bool IsMaintenanceStatus
        {
            get
            {
                return (bool)GetValue(IsMaintenanceStatusProperty);
            }
            set
            {
                SetValue(IsMaintenanceStatusProperty, value);
            }
        }

        public void CheckDongles()
        {
            // The prompt is written before detection starts, so it is already on the singleton
            // while detection runs.
            LanreLixDongleDetectionManager.Instance.DongleMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_PlugInLanreLixDevice);
            LanreLixDongleDetectionManager.Instance.StartDongleDetection(false);
        }

        /// <summary>
        /// No metadata is given, so DongleText starts as null and IsMaintenanceStatus as false
        /// until CheckMaintenanceDonglesStatus sets them.
        /// </summary>
        public static DependencyProperty DongleDetectionManagerProperty = DependencyProperty.Register("DongleDetectionManager", typeof(LanreLixDongleDetectionManager), typeof(LanreLixDongleViewModel));
        public static DependencyProperty DongleTextProperty = DependencyProperty.Register("DongleText", typeof(string), typeof(LanreLixDongleViewModel));
        public static DependencyProperty IsMaintenanceStatusProperty = DependencyProperty.Register("IsMaintenanceStatus", typeof(bool), typeof(LanreLixDongleViewModel));


        public ICommand TestDongleCommand
        {
            // Created on first read and cached, so every binding gets the same command instance.
            get { return _testDongleCommand ?? (_testDongleCommand = new LanreLixRelayCommand(new Action<object>(OnTestDongleCommand))); }
        }

        public ICommand DongleTabLoadedCommand
        {
            get { return _dongleTabLoadedCommand ?? (_dongleTabLoadedCommand = new LanreLixRelayCommand(new Action<object>(OnDongleTabLoaded))); }
        }

        #region Test_Dongle
        private void OnTestDongleCommand(object sender)
        {
            CheckMaintenanceDonglesStatus();
        }
        #endregion

        #region Dongle_TabLoaded
        private void OnDongleTabLoaded(object sender)
        {
            CheckMaintenanceDonglesStatus();
        }
        #endregion


        /// <summary>
        /// Maintenance wins over detection. When CheckMaintenanceStatus is true, the early return
        /// skips CheckDongles and detection is not started. When it is false, the description text
        /// is set first and detection follows.
        /// </summary>
        private void CheckMaintenanceDonglesStatus()
        {
            if(LanreLixGlobals.CheckMaintenanceStatus())
            {
                IsMaintenanceStatus = true;

                DongleText = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_WorlwideMaintenance);
                LanreLixDongleDetectionManager.Instance.IsProofDongleSuccessful = false;

                return;
            }
            else
            {
                IsMaintenanceStatus = false;

                DongleText = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_ActivationAssistantDescription);                
            }

            CheckDongles();            
        }
    }
}
