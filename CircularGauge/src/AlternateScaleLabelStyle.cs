/*
 * A ScaleLabelStyle with an Enabled flag; when it is set, RefreshScale applies this style to every
 * other labeled major tick, starting with the first.
 */
using System;

namespace CircularGauge
{
   public class AlternateScaleLabelStyle : ScaleLabelStyle
    {
        public override object GetService(Type serviceType)
        {
            if (typeof(AlternateScaleLabelStyle).IsAssignableFrom(serviceType))
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        public bool Enabled { get; set; }
    }
}
