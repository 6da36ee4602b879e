/*
 * Builds the main window's view model. It creates the tab control view model and copies that
 * model's LicensekeyActivateHasText event into the bindable HasTextLicensekeyActivate. It also
 * picks a visual style from the "controlStyle" app setting. That setting decides which resource
 * dictionary is merged into the application resources, and which window size and border style are
 * exposed for binding.
 */
using System.Configuration;
using System.Windows;
using System.Windows.Threading;

namespace TalveTor.ViewModels
{
    public class LanreLixMainViewModel : DependencyObject
    {
        /// <summary>
        /// The string == comparison is ordinal and case-sensitive. A missing setting (null) or a
        /// value such as "Fluent" therefore falls to the default style.
        /// </summary>
        private const string _fluentControlStyle = "fluent";
        private LanreLixTabControlViewModel _tabControlViewModel;

        public LanreLixTabControlViewModel TabControlViewModel
        {
            get { return (LanreLixTabControlViewModel)GetValue(TabControlViewModelProperty); }
            set { SetValue(TabControlViewModelProperty, value); }
        }

        public static DependencyProperty TabControlViewModelProperty =
            DependencyProperty.Register("TabControlViewModel", typeof(LanreLixTabControlViewModel), typeof(LanreLixMainViewModel));



        public double WindowWidth
        {
            get { return (double)GetValue(WindowWidthProperty); }
            set { SetValue(WindowWidthProperty, value); }
        }

        public static DependencyProperty WindowWidthProperty =
            DependencyProperty.Register("WindowWidth", typeof(double), typeof(LanreLixMainViewModel));


        public double WindowHeight
        {
            get { return (double)GetValue(WindowHeightProperty); }
            set { SetValue(WindowHeightProperty, value); }
        }

        public static DependencyProperty WindowHeightProperty =
            DependencyProperty.Register("WindowHeight", typeof(double), typeof(LanreLixMainViewModel));

        public bool HasTextLicensekeyActivate
        {
            get { return (bool)GetValue(HasTextLicensekeyActivateProperty); }
            set { SetValue(HasTextLicensekeyActivateProperty, value); }
        }

        public static DependencyProperty HasTextLicensekeyActivateProperty =
            DependencyProperty.Register("HasTextLicensekeyActivate", typeof(bool), typeof(LanreLixMainViewModel));

        public WindowStyle WindowStyle
        {
            get { return (WindowStyle)GetValue(WindowStyleProperty); }
            set { SetValue(WindowStyleProperty, value); }
        }

        public static DependencyProperty WindowStyleProperty =
            DependencyProperty.Register("WindowStyle", typeof(WindowStyle), typeof(LanreLixMainViewModel));


        public LanreLixMainViewModel()
        {
            // The field keeps the instance the handler is attached to; the property below exposes
            // that same instance for binding.
            _tabControlViewModel = new LanreLixTabControlViewModel();
            _tabControlViewModel.LicensekeyActivateHasText += new System.Action<bool>(TabControl_LicensekeyActivateHasText);

            TabControlViewModel = _tabControlViewModel;

            if (ConfigurationManager.AppSettings["controlStyle"] == _fluentControlStyle)
            {
                // Fluent style gives a 1000 by 650 window with no window chrome. Every
                // construction adds another dictionary to the application-wide merged list.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("..\\Resources\\SiRFluentStyleDictionary.xaml", System.UriKind.Relative) });
                WindowWidth = 1000;
                WindowHeight = 650;
                this.WindowStyle = WindowStyle.None;
            }
            else
            {
                // The default style gives an 860 by 460 window with a single border.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri("..\\Resources\\SiRDefaultStyleDictionary.xaml", System.UriKind.Relative) });
                WindowWidth = 860;
                WindowHeight = 460;
                this.WindowStyle = WindowStyle.SingleBorderWindow;

            }
        }

        /// <summary>
        /// Relays the tab control's flag into a dependency property, so bindings on the main window
        /// see each change.
        /// </summary>
        private void TabControl_LicensekeyActivateHasText(bool hasText)
        {
            HasTextLicensekeyActivate = hasText;
        }
    }
}
