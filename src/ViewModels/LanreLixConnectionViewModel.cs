/*
 * Both commands run the same synchronous check of the licence service. The check sets
 * IsProofConnectionSuccessful and the localized ConnectionMessage, then raises exactly one of
 * ConnectionCheckSucc or ConnectionCheckFail. Because the values are dependency properties,
 * CheckConnection must run on the thread that created the view model, and the web call blocks that
 * thread until it replies or fails.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NASCommonResources;
using TalveTor.NASWSLicense;

namespace TalveTor.ViewModels
{
    /// <summary>
    /// View model for the connection step: asks the licence web service whether it is up. Touches
    /// neither PresentationCore nor PresentationFramework.
    /// </summary>
    public class LanreLixConnectionViewModel : DependencyObject
    {
        /// <summary>
        /// Created lazily on first get and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        private ICommand _checkConnectionCommand;
        private ICommand _connectionTabLoadedCommand;

        /// <summary>
        /// Registered without metadata, so the values stay false and null until the first check.
        /// </summary>
        public static DependencyProperty IsProofConnectionSuccessfulProperty = DependencyProperty.Register("IsProofConnectionSuccessful", typeof(bool), typeof(LanreLixConnectionViewModel));
        public static DependencyProperty ConnectionMessageProperty = DependencyProperty.Register("ConnectionMessage", typeof(string), typeof(LanreLixConnectionViewModel));

        public bool IsProofConnectionSuccessful
        {
            get { return (bool)GetValue(IsProofConnectionSuccessfulProperty); }
            set { SetValue(IsProofConnectionSuccessfulProperty, value); }
        }

        public string ConnectionMessage
        {
            get { return (string)GetValue(ConnectionMessageProperty); }
            set { SetValue(ConnectionMessageProperty, value); }
        }

        public event Action ConnectionCheckSucc;
        public event Action ConnectionCheckFail;

        public ICommand CheckConnectionCommand
        {
            get { return _checkConnectionCommand ?? (_checkConnectionCommand = new LanreLixRelayCommand(new Action<object>(CheckConnection))); }
        }

        public ICommand ConnectionTabLoadedCommand
        {
            // Loading the tab runs the same check as the button.
            get { return _connectionTabLoadedCommand ?? (_connectionTabLoadedCommand = new LanreLixRelayCommand(new Action<object>(CheckConnection))); }
        }

        /// <summary>
        /// Asks the licence web service synchronously; a service that can't be reached counts as failed.
        /// </summary>
        public void CheckConnection(object sender)
        {
            // A new client for each check: it is closed after a reply and aborted after any
            // exception, since closing a faulted channel would throw again.
            var license = new SiASWSILicenseClient();
            try
            {
                IsProofConnectionSuccessful = license.IsLicenseServiceActivated();
                license.Close();
            }
            catch
            {
                license.Abort();
                // A false reply and any exception end the same way.
                IsProofConnectionSuccessful = false;
            }

            if (IsProofConnectionSuccessful)
            {
                // The message is set before the event is raised, so handlers already see the new
                // text.
                ConnectionMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_ConnectionSuccessful);
                ConnectionCheckSucc?.Invoke();
            }
            else
            {
                ConnectionMessage = LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_ConnectionFailed);
                ConnectionCheckFail?.Invoke();
            }
        }
    }
}
