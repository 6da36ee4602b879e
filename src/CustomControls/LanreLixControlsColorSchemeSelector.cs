using System;
using System.Configuration;
using System.Text.RegularExpressions;


using System.Windows;
using System.Windows.Markup;

namespace TalveTor.CustomControls
{
    /// <summary>
    /// Markup extension that provides the URI of the resource dictionary for the selected color scheme.
    /// </summary>
    public class LanreLixControlsColorSchemeSelector : MarkupExtension
    {

        //-------------------------------------------------------------------------------
        // Constants
        //-------------------------------------------------------------------------------
        private const string _darkTheme = "pack://application:,,,/Resources/SiRDarkBaseResources.xaml";
        private const string _mintTheme = "pack://application:,,,/Resources/SiRMintBaseResources.xaml";
        private const string _defaultTheme = "pack://application:,,,/Resources/SiRDefaultBaseResources.xaml";

        // the pattern for a command line argument
        private const string _commandLinePattern = @"^[-/](?<argname>\w+)[:=]\x22?(?<argvalue>.+)\x22?";

        // the name of the command line argument
        private const string _colorSchemeCmdLineArg = "colorscheme";

        // the color scheme command line argument
        private const string _darkColorSchemeCmdLineArg = "dark";
        private const string _mintColorSchemeCmdLineArg = "mint";
        private const string _defaultColorSchemeCmdLineArg = "default";
        //-------------------------------------------------------------------------------
        // Constants
        //-------------------------------------------------------------------------------

        /// <summary>
        /// Initializes the class
        /// </summary>
        static LanreLixControlsColorSchemeSelector()
        {
            // Stays None until SelectColorScheme runs. ProvideValue maps None to the default
            // theme.
            CurrentColorScheme = EColorSchemes.None;
        }

        /// <summary>
        /// The currently selected color scheme
        /// </summary>
        public static EColorSchemes CurrentColorScheme;


        /// <summary>
        /// Colors-classes for xaml-resources
        /// </summary>
        public enum EColorSchemes
        {
            /// <summary>
            /// No color scheme found
            /// </summary>
            None = 0,
            /// <summary>
            /// The Default color scheme
            /// </summary>
            Default = 1,
            /// <summary>
            /// The color scheme for the dark color scheme
            /// </summary>
            Dark = 2,
            /// <summary>
            /// The color scheme for the Mint color scheme
            /// </summary>
            Mint = 3
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LanreLixControlsColorSchemeSelector"/> class.
        /// </summary>
        public LanreLixControlsColorSchemeSelector()
        {
        }

        /// <summary>
        /// Selects the color scheme.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <param name="defaultScheme">The color scheme used if none is given.</param>
        public static void SelectColorScheme(string[] args, EColorSchemes defaultScheme)
        {
            // Set first so that unrecognized arguments or configuration values leave the caller's
            // default in place.
            CurrentColorScheme = defaultScheme;

            foreach (string arg in args)
            {
                Match match = Regex.Match(arg, _commandLinePattern);
                // Accepts forms such as "-colorscheme:dark" or "/colorscheme=mint". The argument
                // name is compared ignoring case, and the value is lower-cased before matching.
                if (match.Groups.Count > 2 &&
                    _colorSchemeCmdLineArg.Equals(match.Groups[1].Value, StringComparison.OrdinalIgnoreCase) &&
                    ChooseColorScheme(match.Groups[2].Value.ToLower()))
                {
                    // The first valid argument wins, and the configuration file is then not
                    // consulted.
                    return;
                }
            }

            // The application setting uses the same key as the command-line argument. Its value is
            // not lower-cased, so it must be "dark", "mint" or "default" exactly.
            string color = ConfigurationManager.AppSettings[_colorSchemeCmdLineArg];
            if (!String.IsNullOrEmpty(color))
            {
                ChooseColorScheme(color);
            }
        }

        /// <summary>
        /// Chooses the color scheme.
        /// </summary>
        /// <param name="colorScheme">The name of the color scheme.</param>
        /// <returns></returns>
        private static bool ChooseColorScheme(string colorScheme)
        {
            // Returns false for any other name and leaves CurrentColorScheme unchanged.
            bool result = false;

            switch (colorScheme)
            {
                // if dark color scheme was chosen
                case _darkColorSchemeCmdLineArg:
                    CurrentColorScheme = EColorSchemes.Dark;
                    result = true;
                    break;

                // if mint color scheme was chosen
                case _mintColorSchemeCmdLineArg:
                    CurrentColorScheme = EColorSchemes.Mint;
                    result = true;
                    break;

                // if default color scheme was chosen
                case _defaultColorSchemeCmdLineArg:
                    CurrentColorScheme = EColorSchemes.Default;
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Provides the ValueType of the property on which the markup extension is applied, given IXamlTypeResolver, IUriContext, and IProvideValueTarget in the IServiceProvider.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Uri source;

            // Read when the XAML is loaded, so SelectColorScheme must run before resources using
            // this extension are parsed. Later changes do not affect dictionaries already loaded.
            switch (CurrentColorScheme)
            {
                case EColorSchemes.Dark:
                    source = new Uri(_darkTheme);
                    break;

                case EColorSchemes.Mint:
                    source = new Uri(_mintTheme);
                    break;

                case EColorSchemes.Default:
                // None and any unexpected value also fall back to the default theme.
                default:
                    source = new Uri(_defaultTheme);
                    break;
            }

            return source;
        }

    }
}
