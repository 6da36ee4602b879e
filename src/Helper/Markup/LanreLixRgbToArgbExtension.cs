/*
 * Builds a new ARGB Color or SolidColorBrush in XAML from a color or solid brush plus an opacity.
 * ProvideValue picks the input color, replaces its alpha with the scaled opacity, and returns the
 * kind chosen by OutputType.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace TalveTor.Helper.Markup
{
    public class LanreLixRgbToArgbExtension : MarkupExtension
    {
        [ConstructorArgument("inputColor")]
        public Color? InputColor { get; set; }

        [ConstructorArgument("inputBrush")]
        public SolidColorBrush InputBrush { get; set; }

        public double Opacity { get; set; } = 1;

        /// <summary>
        /// Defaults to Color, even though Brush is the enum's zero value.
        /// </summary>
        public SiEColorOutputType OutputType {get; set;} = SiEColorOutputType.Color;


        #region constructors

        public LanreLixRgbToArgbExtension()
        {
        }

        public LanreLixRgbToArgbExtension(Color inputColor)
        {
            this.InputColor = inputColor;
        }

        public LanreLixRgbToArgbExtension(SolidColorBrush inputBrush)
        {
            this.InputBrush = inputBrush;
        }

        #endregion constructors

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Falls back to white when neither input is set; InputColor wins when both are set.
            Color col = Colors.White;
            if (InputColor.HasValue)
            {
                col = InputColor.Value;
            }
            else if (InputBrush != null)
            {
                col = InputBrush.Color;
            }

            // Create new ARGB color -> Opacity value [0..1]
            var colorWithOpacity = Color.FromArgb(Convert.ToByte(Math.Min(1, Math.Max(0, this.Opacity))*255), col.R, col.G, col.B);

            // The alpha replaces any alpha the input had and is rounded by Convert.ToByte. An
            // Opacity of 0.5 gives 127.5, which rounds to 128, and 1.5 clamps to 1 and gives 255.
            if (this.OutputType == SiEColorOutputType.Color)
            {
                return colorWithOpacity;
            }
            else
            {
                return new SolidColorBrush(colorWithOpacity);
            }
        }
    }

    public enum SiEColorOutputType
    {
        Brush = 0,
        Color = 1
    }
}
