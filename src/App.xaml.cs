namespace TalveTor
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using CustomControls;
    using NASCommonResources;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region Attributes

        /// <summary>
        /// Single Application / Multiple Application
        /// </summary>
        private bool _isSingleInstance = true;

        /// <summary>
        /// Mutex used to keep a single running instance
        /// </summary>
        private Mutex activationMutex;

        /// <summary>
        /// List of all novaProduct config names
        /// </summary>
        private readonly List<string> _novaProductConfigNames = new List<string>() { "Evvovik Connect.exe.config", "Evvovik ConnectWin10.exe.config", "MyCrown Design.exe.config", "MyCrown DesignWin10.exe.config", "inLab.exe.config", "inLabWin10.exe.config", "inLab CAM.exe.config", "inLab CAMWin10.exe.config", "CEREC.exe.config", "CERECWin10.exe.config", "CEREC Premium CAM.exe.config", "CEREC Premium CAMWin10.exe.config", "CEREC Ortho.exe.config", "CEREC OrthoWin10.exe.config" };
        #endregion Attributes

        #region Constants

        /// <summary>Culture string</summary>
        private const string culture = "culture";

        /// <summary>_autoconnect string</summary>
        private const string _autoconnect = "autoconnect";

        /// <summary>OEM string</summary>
        private const string _oem = "/oem";

        /// <summary>SingleInstance string</summary>
        private const string _singleInstance = "singleinstance";
        #endregion Constants

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// New business requirement 
        /// Originally SiLicenceManager is supposed to multiple instance program
        /// Since the SLM 3.5.0.1 release in which SLM isFreedomEdition, 
        /// activationMutex is used to support single instance focuse many restrictions 
        /// now SiLicenceManager is single instance program
        /// </summary>
        public App()
        {
            try
            {
                string[] theArgs = Environment.GetCommandLineArgs();
                for (int i = 0; i <= theArgs.Length - 1; i++)
                {
                    string arg = theArgs[i];
                    if (arg.Contains(culture) && arg.Length > arg.IndexOf(culture) + culture.Length)
                    {
                       // Takes everything after "culture" plus one separator character, so
                       // "culture=de-DE" gives start 0+7+1=8 and length 13-7-1-0=5, which is
                       // "de-DE"; a bare "culture" is skipped. Unlike the other switches, this
                       // match is case-sensitive.
                       this.Properties[culture] = arg.Substring(arg.IndexOf(culture) + culture.Length + 1, arg.Length - culture.Length - 1 - arg.IndexOf(culture));
                    }

                    if (arg.ToLower().Contains(_autoconnect))
                    {
                        // Only the last character of the trimmed argument counts. "autoconnect=0"
                        // turns it off, and any other final character, such as "autoconnect=1" or
                        // a bare "autoconnect", turns it on.
                        LanreLixGlobals.autoConnect = (arg.ToLower().Trim().Substring(arg.Trim().Length - 1, 1) != "0");
                    }

                    if (arg.ToLower().Contains(_oem))
                    {
                        // forces the OEM mode of the product.
                        LanreLixGlobals.ProductMngr = ProductFilter.ProductManager.CreateInstance(true, false);
                    }

                    if (arg.ToLower().Contains(_singleInstance))
                    {
                        // Uses the same last-character rule as autoconnect. "singleinstance=0"
                        // skips the mutex in OnStartup and the release in Application_Exit.
                        _isSingleInstance = (arg.ToLower().Trim().Substring(arg.Trim().Length - 1, 1) != "0");
                    }
                }
            }
            catch
            {
            }

            // Holds null when no culture argument was given, or when the loop above stopped early
            // on an exception.
            var argCult = this.Properties[culture] as string;
            if(!string.IsNullOrEmpty(argCult))
            {
                OnInitUICulture(argCult);
            }
            else
            {
                // Init the Application Culture from the clientsettings section in the App.config
                OnInitUICulture(GetAppCulture());
            }
            
            // Show message box to user in case something fails.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Called when OnStartup
        /// </summary>
        /// <param name="theArgs">Content</param>
        protected override void OnStartup(StartupEventArgs theArgs)
        {
            base.OnStartup(theArgs);

            ///SiLicenseManager crashes when doube click SilicenceManager.exe repeatly
            ///whatever the preset colorscheme is SiLicenseManager shall be started in the colorscheme by default
            if (_isSingleInstance)
            {
                // The colour scheme is chosen before the instance check, and only when
                // single-instance mode is on.
                LanreLixControlsColorSchemeSelector.SelectColorScheme(theArgs.Args, LanreLixControlsColorSchemeSelector.EColorSchemes.Default);
                var newInstance = false;
                // Creating the mutex with initial ownership means a false newInstance tells us
                // another copy already holds this name.
                this.activationMutex = new Mutex(true, LanreLixSingleApplicationInstance.applicationHash, out newInstance);
                if (!newInstance)
                {
                    // Cleared so that Application_Exit does not release a mutex this process never
                    // acquired, since ReleaseMutex would throw in that case.
                    _isSingleInstance = false;
                    this.activationMutex.Close();
                    Current.Shutdown();
                    // Shutdown only queues the exit, so this call still runs and brings the
                    // already running copy forward before this one ends.
                    LanreLixSingleApplicationInstance.BringToFront();
                    return;
                }
            }

            MainWindow = new Views.LanreLixMainView(new ViewModels.LanreLixMainViewModel());
            MainWindow.Show();
        }

        /// <summary>
        /// Init the Current Culture for a specific ci string or if needed for default
        /// </summary>
        /// <param name="argCulture">Culture name</param>
        protected virtual void OnInitUICulture(string argCulture)
        {
            string defaultCulture = "en-US";
            CultureInfo theCItoSet = null;

            try
            {
                // Unknown names throw CultureNotFoundException and a null name throws
                // ArgumentNullException. Both are turned into null so the settings lookup below is
                // tried next.
                theCItoSet = CultureInfo.GetCultureInfo(argCulture);
            }
            catch (Exception)
            {
                theCItoSet = null;
            }

            if (theCItoSet == null)
            {
                var cult = GetAppCulture();
                try
                {
                    // If neither the product's settings nor SLM's appSettings hold a "Culture"
                    // value, cult is null, the call throws, and en-US is used instead.
                    theCItoSet = CultureInfo.GetCultureInfo(cult);
                }
                catch (Exception)
                {
                    // set the default	CI
                    theCItoSet = new CultureInfo(defaultCulture);
                }
            }
            try
            {
                // this only changes the UI CI
                Thread.CurrentThread.CurrentUICulture = theCItoSet;
            }
            catch
            {
            }

            Console.WriteLine("Current culture is: {0}", Thread.CurrentThread.CurrentUICulture);
        }
        #endregion Events

        #region Methods
        /// <summary>
        /// We expect that the app culture is stored within a product client setting section.
        /// </summary>
        /// <returns>The App culture</returns>
        private string GetAppCulture()
        {
            // Try to obtain the culture from product first, if not stored, use the one from SLM config file.
            string cultureFromProduct = GetAppCultureFromParentApplication();

            return !string.IsNullOrWhiteSpace(cultureFromProduct)
                    ? cultureFromProduct
                    : ConfigurationManager.AppSettings["Culture"];
        }

        /// <summary>
        /// We expect that the app culture is stored within a product client setting section.
        /// </summary>
        /// <returns>Returns the app's stored settings or an empty string, if not found. </returns>
        private string GetAppCultureFromParentApplication()
        {
            var culture = string.Empty;

            try
            {
                // The configuration of ZenroMex is in the same directory as a product application task.
                // Get all files contained in the current directory and filter them via the product names from above to ensure we access the correct configuration.
                var productConfigFile = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).GetFiles("*.exe.config").FirstOrDefault(file => _novaProductConfigNames.Contains(file.Name));

                // The search runs one directory above this executable's folder, and the first
                // listed product config found there wins. If none is found, productConfigFile is
                // null, the exception is caught below, and an empty string is returned, so
                // GetAppCulture falls back to SLM's own appSettings.
                ConfigurationSectionGroup configGroup = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap() { ExeConfigFilename = productConfigFile.FullName }, ConfigurationUserLevel.None).SectionGroups["applicationSettings"];
                if (configGroup != null)
                {
                    // Only the first section of applicationSettings is read, so the product's
                    // Culture setting must live there.
                    var settings = configGroup.Sections[0] as ClientSettingsSection;
                    if (settings != null)
                    {
                        var cult = settings.Settings.Get("Culture");
                        if (cult != null && cult.ElementInformation.IsPresent)
                        {
                            // Returns the raw inner text of the setting's value element, which is
                            // not checked here. OnInitUICulture validates it later.
                            culture = ((SettingValueElement)cult.ElementInformation.Properties["value"].Value).ValueXml.InnerText;
                        }
                    }
                }
            }
            catch (Exception)
            {
                ////Do nothing, problem accessing product settings. Use default culture.
            }

            return culture;
        }

        /// <summary>
        /// Unhandled dispatcher exception handler.
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">Exception args on this event</param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Show a debug message box to user. It is better to fail visually that silently cause unknown visual behaviors.
            MessageBox.Show(e.Exception.Message, LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.ERROR), MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the dialog closes,
            // instead of ending the process.
            e.Handled = true;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_isSingleInstance)
            {
                // ReleaseMutex must be called from the thread that took ownership. Exit runs on
                // the same dispatcher thread as OnStartup, which satisfies that.
                activationMutex.ReleaseMutex();
                activationMutex.Close();
            }
        }
        #endregion Methods
    }
}
