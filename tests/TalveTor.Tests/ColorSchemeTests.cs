/*
 * Checks how SelectColorScheme picks a colour scheme from the command-line arguments, the
 * colorscheme setting in App.config and the caller's default, and that a new selector then
 * provides the pack URI of that scheme's base resource dictionary. Each test sets the static
 * CurrentColorScheme, so the class runs in the Program collection, one test at a time.
 */
using System;
using TalveTor.CustomControls;
using Xunit;
using Selector = TalveTor.CustomControls.LanreLixControlsColorSchemeSelector;

namespace TalveTor.Tests
{
    [Collection("Program")]
    public class ColorSchemeTests
    {
        static ColorSchemeTests()
        {
            // WPF registers the pack scheme of its resource URIs when it starts.
            _ = System.IO.Packaging.PackUriHelper.UriSchemePack;
        }

        [Fact]
        public void TheArgumentPicksTheSchemeWhoseDictionaryTheSelectorProvides()
        {
            Selector.SelectColorScheme(new[] { "TalveTor.exe", "-colorscheme:dark" }, Selector.EColorSchemes.Default);

            Assert.Equal(Selector.EColorSchemes.Dark, Selector.CurrentColorScheme);
            // ProvideValue gets a null service provider, so the URI can only follow from the
            // selected scheme.
            Assert.Equal(new Uri("pack://application:,,,/Resources/SiRDarkBaseResources.xaml"), new Selector().ProvideValue(null));
        }

        [Fact]
        public void TheFirstKnownSchemeArgumentWinsWhateverItsCase()
        {
            // blue is not a scheme, so the MINT argument wins, even though its prefix, separator
            // and case differ from the other two.
            Selector.SelectColorScheme(new[] { "-colorscheme:blue", "/ColorScheme=MINT", "-colorscheme:dark" }, Selector.EColorSchemes.Default);

            Assert.Equal(Selector.EColorSchemes.Mint, Selector.CurrentColorScheme);
            Assert.Equal(new Uri("pack://application:,,,/Resources/SiRMintBaseResources.xaml"), new Selector().ProvideValue(null));
        }

        [Fact]
        public void WithoutAKnownArgumentTheSettingOverridesTheCallersDefault()
        {
            // App.config colorscheme is "default"
            Selector.SelectColorScheme(new[] { "-colorscheme:blue", "-culture=de-DE" }, Selector.EColorSchemes.Dark);

            Assert.Equal(Selector.EColorSchemes.Default, Selector.CurrentColorScheme);
            Assert.Equal(new Uri("pack://application:,,,/Resources/SiRDefaultBaseResources.xaml"), new Selector().ProvideValue(null));
        }
    }
}
