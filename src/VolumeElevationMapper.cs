/*
 * Turns a stored volume into an elevation by linear interpolation in a table of elevations spaced
 * evenly over volumes from 0 to the maximum volume; the table array is kept by reference.
 */
using System;

namespace LANNOLOR.GARNOVO.Data
{
    public class VolumeElevationMapper
    {
        private double _Volmax;
        private double[] _elevationArray;
        private readonly int _arrSize;

        public VolumeElevationMapper(double volmax, double[] elevationArray)
        {
            _Volmax = volmax;
            _elevationArray = elevationArray;
            _arrSize = _elevationArray.GetLength(0);
        }

        /// <summary>
        /// Implementation based on pseudo code in the paper: Lindsay & Creed (2006) 
        /// Removal of spurious depressions from digital elevation models.
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        public double GetElevation(double volume)
        {
            // A non-positive maximum returns the first entry, negative volumes act as 0, and
            // volumes at or above the maximum return the last entry.
            if (_Volmax <= 0)
            {
                return _elevationArray[0];
            }
            if (volume < 0)
            {
                volume = 0;
            }
            // Example: maximum 100 and elevations 10, 11, 12, 13, 14; volume 30 gives idx 1.2, so
            // r = 0.2 and z = 11 * 0.8 + 12 * 0.2 = 11.2.
            double idx = volume / _Volmax * (_arrSize - 1);
            int i = Convert.ToInt32(Math.Floor(idx));
            int ii = i + 1;
            if (i >= _arrSize - 1)
            {
                return _elevationArray[_arrSize - 1];
            }
            double r = idx - i;
            double z = _elevationArray[ii] * r + _elevationArray[i] * (1 - r);
            return z;
        }
    }
}
