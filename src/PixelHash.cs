/*
 * Pixel is a grid cell position. PixelHash is a dictionary of pixels keyed by the linear index ix
 * + iy * nx, the same index ElevationRaster uses, so a set built with the raster's nx can be
 * probed with raster keys.
 */
using System.Collections.Generic;

namespace LANNOLOR.GARNOVO.Data
{
    [System.Serializable]
    public class Pixel
    {
        public int ix, iy;

        public Pixel(int iix, int iiy)
        {
            ix = iix;
            iy = iiy;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", ix, iy);
        }
    }

    public class PixelHash : Dictionary<int, Pixel>
    {
        private int _nx, _ny;

        public PixelHash(int nx, int ny)
        {
            _nx = nx;
            _ny = ny;
        }

        public Pixel this[int ix, int iy]
        {
            get { return base[_GetIndex(ix, iy)]; }
            set { base[_GetIndex(ix, iy)] = value; }
        }


        public void Add(Pixel pixel)
        {
            this[pixel.ix, pixel.iy] = pixel;
        }

        /// <summary>
        /// Returns the pixel already stored at that position instead of adding a duplicate, whereas
        /// Add(Pixel) overwrites any entry with the same key.
        /// </summary>
        public Pixel Add(int ix, int iy)
        {
            int index = _GetIndex(ix, iy);
            if (!ContainsKey(index))
            {
                Pixel px = new Pixel(ix, iy);
                Add(px);
                return px;
            }
            return base[index];
        }

        private int _GetIndex(int ix, int iy)
        {
            return ix + (iy * _nx);
        }


    }
}
