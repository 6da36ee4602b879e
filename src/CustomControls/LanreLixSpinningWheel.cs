/*
 * A WPF control with no logic of its own, drawn from a default theme style keyed to its type.
 */
using System.Windows.Controls;

namespace TalveTor.CustomControls
{
    public class LanreLixSpinningWheel: Control
    {
        static LanreLixSpinningWheel()
        {
            // Without this override, WPF would apply the base Control's style instead of this
            // type's theme style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LanreLixSpinningWheel), new System.Windows.FrameworkPropertyMetadata(typeof(LanreLixSpinningWheel)));
        }
    }
}
