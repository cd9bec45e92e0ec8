// Plain stand-in for the WpfMath LaTeX renderer, which no registry serves: a formula is shown as
// its source text at the given scale, with no TeX layout. Only the members the program calls.
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WpfMath
{
    public enum TexStyle
    {
        Display,
    }

    public class TexFormulaParser
    {
        /// <summary>
        /// This stub accepts any text and ignores textStyle. WpfMath's parser throws a
        /// TexParseException on malformed LaTeX, which this stub never does.
        /// </summary>
        public TexFormula Parse(string value, string textStyle = null)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            return new TexFormula() { Source = value };
        }
    }

    public class TexFormula
    {
        public string Source = "";

        /// <summary>
        /// The style argument is ignored here, whereas WpfMath lays the formula out in the given
        /// TexStyle.
        /// </summary>
        public TexRenderer GetRenderer(TexStyle style, double scale, string systemTextFontName)
        {
            return new TexRenderer(Source, scale, systemTextFontName);
        }
    }

    public class TexRenderer
    {
        private readonly FormattedText text;

        internal TexRenderer(string source, double scale, string fontName)
        {
            text = new FormattedText(source, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(fontName), scale, Brushes.Black, 1.0);
        }

        public Size RenderSize
        {
            get { return new Size(text.WidthIncludingTrailingWhitespace, text.Height); }
        }

        public Geometry RenderToGeometry(double x, double y)
        {
            return text.BuildGeometry(new Point(x, y));
        }

        public BitmapSource RenderToBitmap(double x, double y)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
                context.DrawText(text, new Point(x, y));
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(x + RenderSize.Width) + 1,
                (int)Math.Ceiling(y + RenderSize.Height) + 1, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }
    }

    public class SVGConverter
    {
        /// <summary>
        /// Returns the geometry, flattened to straight lines, as one SVG path element.
        /// </summary>
        public string ConvertGeometry(Geometry geometry)
        {
            StringBuilder data = new StringBuilder();
            foreach (PathFigure figure in geometry.GetFlattenedPathGeometry().Figures)
            {
                AppendPoint(data, "M", figure.StartPoint);
                foreach (PathSegment segment in figure.Segments)
                {
                    if (segment is LineSegment)
                        AppendPoint(data, "L", ((LineSegment)segment).Point);
                    else if (segment is PolyLineSegment)
                        foreach (Point point in ((PolyLineSegment)segment).Points)
                            AppendPoint(data, "L", point);
                }
                if (figure.IsClosed)
                    data.Append("Z ");
            }
            return "<path d=\"" + data.ToString().TrimEnd() + "\" />";
        }

        private static void AppendPoint(StringBuilder data, string command, Point point)
        {
            data.AppendFormat(CultureInfo.InvariantCulture, "{0}{1:0.###},{2:0.###} ", command, point.X, point.Y);
        }
    }
}

namespace WpfMath.Controls
{
    public class FormulaControl : TextBlock
    {
        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register("Formula", typeof(string), typeof(FormulaControl),
            new FrameworkPropertyMetadata("", (d, e) => ((FormulaControl)d).Text = (string)e.NewValue));

        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(FormulaControl),
            new FrameworkPropertyMetadata(20d, (d, e) => ((FormulaControl)d).FontSize = Math.Max((double)e.NewValue, 1)));

        public FormulaControl()
        {
            FontSize = Scale;
        }

        public string Formula
        {
            get { return (string)GetValue(FormulaProperty); }
            set { SetValue(FormulaProperty, value); }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
    }
}
