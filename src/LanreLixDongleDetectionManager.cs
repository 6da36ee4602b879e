/*
 * Lists the attached dongles on a background worker and turns the result into bindable state and
 * events for the wizard's steps. StartDongleDetection aborts any earlier worker, raises
 * DongleCheckStart and runs the listing. DongleDetectionCompleted stores the list in Dongles, sets
 * IsProofDongleSuccessful and DongleMessage, then raises either DongleCheckFail alone, or a
 * firmware event followed by DongleCheckSucc, or DongleCheckSucc alone. The firmware decision
 * reads firmwareToCheck, isFirmwareUpdateProcessing and doAutoStartFirmwareUpdate from
 * LanreLixGlobals when the detection completes, not when it starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using NASCommonResources;
using NASDongle;
using TalveTor.ProductFilter;

namespace TalveTor
{
    /// <summary>
    /// Detects the attached dongles for all steps. The listing runs on a background worker; a new start
    /// drops the result of the one still running. Touches neither PresentationCore nor PresentationFramework.
    /// </summary>
    public class LanreLixDongleDetectionManager : DependencyObject
    {
        /// <summary>Time given to a device that was just plugged in or pulled before the dongles are listed.</summary>
        private const int DeviceChangeDelay = 500;

        /// <summary>
        /// Created during type initialization, so the thread that first touches this type owns the
        /// DependencyObject, and its dependency properties can be set only on that thread.
        /// </summary>
        private static readonly LanreLixDongleDetectionManager _instance = new LanreLixDongleDetectionManager();
        private AbortableBackgroundWorker _worker;

        /// <summary>
        /// Registered without metadata, so DongleMessage reads null and the two flags read false
        /// until a detection completes.
        /// </summary>
        public static DependencyProperty DongleMessageProperty = DependencyProperty.Register("DongleMessage", typeof(string), typeof(LanreLixDongleDetectionManager));
        public static DependencyProperty IsProofDongleSuccessfulProperty = DependencyProperty.Register("IsProofDongleSuccessful", typeof(bool), typeof(LanreLixDongleDetectionManager));
        public static DependencyProperty IsFirmwareUpdateCompleteProperty = DependencyProperty.Register("IsFirmwareUpdateComplete", typeof(bool), typeof(LanreLixDongleDetectionManager));

        public static LanreLixDongleDetectionManager Instance
        {
            get { return _instance; }
        }

        public string DongleMessage
        {
            get { return (string)GetValue(DongleMessageProperty); }
            set { SetValue(DongleMessageProperty, value); }
        }

        /// <summary>True when a dongle is attached and none needs a firmware update.</summary>
        public bool IsProofDongleSuccessful
        {
            get { return (bool)GetValue(IsProofDongleSuccessfulProperty); }
            set { SetValue(IsProofDongleSuccessfulProperty, value); }
        }

        public bool IsFirmwareUpdateComplete
        {
            get { return (bool)GetValue(IsFirmwareUpdateCompleteProperty); }
            set { SetValue(IsFirmwareUpdateCompleteProperty, value); }
        }

        /// <summary>
        /// Set true just before the worker starts and false at the top of the completion handler;
        /// nothing else in this class changes it.
        /// </summary>
        public bool isCheckDonglesInProgress { get; set; }

        /// <summary>The dongles found by the last detection; null before the first one.</summary>
        public List<SiCASDongle> Dongles { get; private set; }

        public event Action DongleCheckStart;
        public event Action DongleCheckSucc;
        public event Action DongleCheckFail;
        public event Action doFirmwareUpdate;
        public event Action doAskFirmwareUpdate;
        public event Action doFirmwareWarning;

        /// <summary>Lists the attached dongles in the background.</summary>
        /// <param name="isDeviceChange">true when a device was plugged in or pulled</param>
        public void StartDongleDetection(bool isDeviceChange)
        {
            // A new start while a listing runs aborts the older worker, and the field then refers
            // only to the new one.
            if (_worker != null)
            {
                _worker.Abort();
            }
            _worker = new AbortableBackgroundWorker();
            _worker.DoWork += (sender, e) =>
            {
                if (isDeviceChange)
                {
                    Thread.Sleep(DeviceChangeDelay);
                }
                e.Result = SiCASDongle.GetAttachedDongles();
            };
            // The handler is attached to each new worker, so every run carries its own
            // subscription.
            _worker.RunWorkerCompleted += DongleDetectionCompleted;
            isCheckDonglesInProgress = true;
            DongleCheckStart?.Invoke();
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs from BackgroundWorker's completion event, which is raised on the synchronization
        /// context captured by RunWorkerAsync, so StartDongleDetection should be called on the
        /// thread that owns this instance.
        /// </summary>
        private void DongleDetectionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            isCheckDonglesInProgress = false;
            // A listing that threw is treated as no dongles at all, so it ends in the fail path
            // below.
            Dongles = e.Error == null ? (List<SiCASDongle>)e.Result : new List<SiCASDongle>();

            // This is the only path that raises DongleCheckFail, and it returns without raising
            // DongleCheckSucc.
            if (Dongles.Count == 0)
            {
                IsProofDongleSuccessful = false;
                DongleMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_PlugInLanreLixDevice);
                DongleCheckFail?.Invoke();
                return;
            }

            // Example: with firmwareToCheck 6.90 and dongles at 6.80 and 6.90, the 6.80 dongle is
            // older and two are attached, so doFirmwareWarning is raised and then DongleCheckSucc.
            // While isFirmwareUpdateProcessing is true, outdated dongles take the success branch
            // instead.
            if (Dongles.Any(d => d.FirmwareVersion < LanreLixGlobals.firmwareToCheck) && !LanreLixGlobals.isFirmwareUpdateProcessing)
            {
                // DongleMessage keeps its earlier value in this branch.
                IsProofDongleSuccessful = false;
                if (Dongles.Count > 1)
                {
                    doFirmwareWarning?.Invoke();
                }
                else if (LanreLixGlobals.doAutoStartFirmwareUpdate)
                {
                    doFirmwareUpdate?.Invoke();
                }
                else
                {
                    doAskFirmwareUpdate?.Invoke();
                }
            }
            else
            {
                IsProofDongleSuccessful = true;
                DongleMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_DongleDetected);
            }
            // Raised after both the firmware branch and the success branch, so listeners must read
            // IsProofDongleSuccessful to tell them apart.
            DongleCheckSucc?.Invoke();
        }
    }
}
