/*
 * Colors for one band of the scale: RangeColor paints the band's arc, while the tick and label
 * colors replace the control's own only when the matching Enable flag is set.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace CircularGauge
{
    public class RangeStyle : IServiceProvider
    {
        public Color LabelColor { get; set; }
        public Color MajorTickColor { get; set; }
        public Color MinorTickColor { get; set; }
        public Color RangeColor { get; set; }
        public bool EnableLabelColor { get; set; }
        public bool EnableMajorColor { get; set; }
        public bool EnableMinorColor { get; set; }
        public object GetService(Type serviceType)
        {
            if (typeof(RangeStyle).IsAssignableFrom(serviceType))
            {
                return this;
            }
            else
            {
                return null;
            }
        }
    }
}
