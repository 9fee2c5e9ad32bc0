/*
 * Holds a node's position and ID, fixed by the constructor, plus catchment fields that start as
 * null or 0 and that any caller can set.
 */
namespace LANNOLOR.GARNOVO.Data
{
    public class DrainageNode
    {
        public GarnovoMultiPolygon CatchmentShape;
        public Point OutletPoint;
        public int CatchmentID;

        public double X
        {
            get;
            private set;
        }

        public double Y
        {
            get;
            private set;
        }

        public int ID
        {
            get;
            private set;
        }

        public DrainageNode(double x, double y, int id)
        {
            X = x;
            Y = y;
            ID = id;
            CatchmentShape = null;
            OutletPoint = null;
        }
    }
}
