/*
 * Holds the font, color and box size for scale labels, which CreateTick reads for each labeled
 * major tick. Font size and box size are dependency properties, and changing the box size also
 * sets ScaleLabelRadius, the distance each label is moved from the dial center. GetService returns
 * the instance when asked for this type or a subtype.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace CircularGauge
{
   public class ScaleLabelStyle : DependencyObject, IServiceProvider
    {

        public static readonly DependencyProperty ScaleLabelForegroundProperty;
        public static readonly DependencyProperty ScaleLabelFontProperty = DependencyProperty.Register("ScaleLabelFont", typeof(FontFamily), typeof(ScaleLabelStyle),new PropertyMetadata(new FontFamily("Tahoma")));
        public static readonly DependencyProperty ScaleLabelFontSizeProperty = DependencyProperty.Register("ScaleLabelFontSize", typeof(double), typeof(ScaleLabelStyle), new PropertyMetadata(10.0));
        public static readonly DependencyProperty ScaleLabelSizeProperty = DependencyProperty.Register("ScaleLabelSize", typeof(Size), typeof(ScaleLabelStyle), new PropertyMetadata(new Size(20,20), OnLabelSizeChanged));

        public Color ScaleLabelForeground { get; set; }
        /// <summary>
        /// CreateTick reads this property; when it is null the TextBlock keeps its inherited font.
        /// </summary>
        public FontFamily ScaleLabelFont { get; set; }
        public double ScaleLabelFontSize
        {
            get { return (double)GetValue(ScaleLabelFontSizeProperty); }
            set { SetValue(ScaleLabelFontSizeProperty, value); }
        }
        public FontStyle ScaleLabelFontStyle { get; set; }
        public FontWeight ScaleLabelFontWeight { get; set; }
        public Size ScaleLabelSize
        {
            get { return (Size)GetValue(ScaleLabelSizeProperty); }
            set { SetValue(ScaleLabelSizeProperty, value); }
        }

        public virtual object GetService(Type serviceType)
        {
            if (typeof(ScaleLabelStyle).IsAssignableFrom(serviceType))
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets ScaleLabelRadius to half the box's diagonal, so 30 × 40 gives 50 / 2 = 25. It runs
        /// only when the size changes, so a style left at the 20 × 20 default keeps
        /// ScaleLabelRadius at 0 unless that is set directly.
        /// </summary>
        private static void OnLabelSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScaleLabelStyle labelStyle = d as ScaleLabelStyle;

            labelStyle.ScaleLabelRadius = GetLength(labelStyle.ScaleLabelSize) / 2;
        }

        private static double GetLength(Size size)
        {
            return Math.Sqrt(size.Width * size.Width + size.Height * size.Height);
        }

        public double ScaleLabelRadius { get; set; }

    }
}
