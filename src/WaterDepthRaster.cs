/*
 * Builds an ElevationRaster of the given geometry whose cells all start at the no-data value,
 * ready for values written later with SetValue.
 */
namespace LANNOLOR.GARNOVO.Data
{
    public class WaterDepthRaster : ElevationRaster
    {
        public WaterDepthRaster(Point lowerLeftPoint, int nx, int ny, double dx, double dy, double rotation, float delval)
        {
            m_nx = nx;
            m_ny = ny;
            m_dx = dx;
            m_dy = dy;
            m_lowerLeftPoint = lowerLeftPoint;
            Rotation = rotation;
            m_fDelVal = delval;
            int arrLength = m_nx*m_ny;
            m_Arr = new float[arrLength];

            for (int i = 0; i < arrLength; i++)
            {
                m_Arr[i] = m_fDelVal;
            }
        }
     
    }
}
