/*
 * Supplies the introduction page text, chosen once in the constructor from application resources,
 * and a Next command that raises IntroductionNext for whoever moves to the next page.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TalveTor.ViewModels
{
    public class LanreLixIntroductionViewModel
    {
        private ICommand _nextCommand;

        public String IntroductionText { get; set; }
        
        public LanreLixIntroductionViewModel()
        {
            // Each later check overwrites the earlier one. The Mint colour scheme beats the filter
            // flag, which beats the default text; with the filter enabled and Mint active, the
            // result is IDS_IntroductionMCDText. The as cast gives null if a resource is not a
            // string.
            IntroductionText = Application.Current.FindResource("IDS_IntroductionText") as String;

            if (LanreLixGlobals.ProductMngr.IsFilterEnabled == true)
            {
                IntroductionText = Application.Current.FindResource("IDS_IntroductionOEMText") as String;
            }

            if (CustomControls.LanreLixControlsColorSchemeSelector.CurrentColorScheme == CustomControls.LanreLixControlsColorSchemeSelector.EColorSchemes.Mint)
            {
                IntroductionText = Application.Current.FindResource("IDS_IntroductionMCDText") as String;
            }
                                     
        }

        #region commands
        public ICommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new LanreLixRelayCommand(new Action<object>(OnNextCommand), new Predicate<Object>(CanNextCommand))); }
        }

        public event Action IntroductionNext;

        private void OnNextCommand(Object obj)
        {
            // The event is invoked directly, so a handler must be attached before the command
            // executes.
            IntroductionNext();
        }

        private bool CanNextCommand(Object obj)
        {
            // The command is always enabled.
            return true;
        }
        #endregion
    }
}
