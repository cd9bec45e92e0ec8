/*
 * Turns a string into vector outlines so that the base Shape can paint them with its own Fill and
 * Stroke. Text and the three font properties are dependency properties whose changes invalidate
 * both measure and render. DefiningGeometry rebuilds a fresh outline from their current values
 * each time it is read.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalculMental.Custom_Object
{
    /// <summary>
    /// Draws its Text as outlined letters, filled and stroked through the Shape's Fill, Stroke and
    /// StrokeThickness (the "SUJET A" headers of the slideshow).
    /// </summary>
    public class TextPath : Shape
    {
        /// <summary>
        /// Both flags are needed because the shape's measured size comes from this geometry: with
        /// AffectsRender alone, a longer text would be redrawn within the old size.
        /// </summary>
        private const FrameworkPropertyMetadataOptions Affects = FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextPath),
            new FrameworkPropertyMetadata("", Affects));

        public static readonly DependencyProperty FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner(typeof(TextPath),
            new FrameworkPropertyMetadata(SystemFonts.MessageFontFamily, Affects));

        public static readonly DependencyProperty FontSizeProperty = TextElement.FontSizeProperty.AddOwner(typeof(TextPath),
            new FrameworkPropertyMetadata(SystemFonts.MessageFontSize, Affects));

        public static readonly DependencyProperty FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(TextPath),
            new FrameworkPropertyMetadata(FontWeights.Normal, Affects));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // The brush passed to FormattedText is never drawn, since only the outline is
                // kept. A null Text gives an empty geometry instead of the exception FormattedText
                // raises for a null string.
                FormattedText texte = new FormattedText(Text ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface(FontFamily, FontStyles.Normal, FontWeight, FontStretches.Normal), FontSize, Brushes.Black, 1.0);
                // The origin (0, 0) puts the top-left corner of the text's layout box at the
                // shape's own origin.
                return texte.BuildGeometry(new Point(0, 0));
            }
        }
    }
}
