using System;

namespace MultitrackPlayer.Helpers
{
    public static class VuMeterHelper
    {
        /// <summary>
        /// The largest change allowed per update, in meter units.
        /// </summary>
        public static int SmoothRange = 1;

        public static float GetGraphicVolume(float oldValue, float newValue)
        {
            // Convert the average of spectrum data into a graphic volume between 0 and 150
            float temp = 10.0f * (float)Math.Log10(newValue) * 2 / 100;
            
            // Threshold - anything below -100 decibels will not hit the meter. 
            if (temp < -1)
            {
                temp = -1;
            }
            if (temp > 0)
            {
                temp = 0;
            }
            // Maps the range -1..0 onto 0..150.
            temp = (1 + temp) * 150;
            temp = (float)Math.Round(temp, 0);

            temp = AdjustVuMeter(oldValue, (float)temp); ;


            return (float)temp;
        }

        private static float AdjustVuMeter(float oldValue, float newValue)
        {
            // Don't let the vumeter values grow too fast
            if (newValue > oldValue && (newValue - oldValue) > SmoothRange)
            {
                newValue = oldValue + SmoothRange;
            }

            // Don't let the vumeter values fall too fast
            if (newValue < oldValue && (oldValue - newValue) > SmoothRange)
            {
                newValue = oldValue - SmoothRange;
            }
            return newValue;
        }
    }
}
