/*
 * A reach is an ordered run of cell edges labelled with one inner id and one outer id, kept in the
 * order they were added. Its start corner is its first edge's start and its end corner its last
 * edge's end. Two reaches connect when one's end corner is the other's start.
 */
using System.Collections.Generic;
using System.Linq;

namespace LANNOLOR.GARNOVO.Data
{
    public class PixelEdgeReach
    {
        public float SpillLevel;

        public int OuterId { get; private set; }
        public int InnerId { get; private set; }
        public List<PixelEdge> Edges { get; private set; }

        /// <summary>
        /// Prints the inner id first, then the outer id.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}, {1}]", InnerId, OuterId);
        }

        public PixelEdgeReach(int innerId, int outerId)
        {
            InnerId = innerId;
            OuterId = outerId;
            Edges = new List<PixelEdge>();
        }

        public void AddPixelEdge(PixelEdge pixelEdge)
        {
            Edges.Add(pixelEdge);
        }

        /// <summary>
        /// Edges.First() throws InvalidOperationException on a reach with no edges, as Last() does
        /// in GetPixelCornerEndReach.
        /// </summary>
        public void GetPixelCornerStartReach(out int icx, out int icy)
        {
            var first = Edges.First();
            first.GetPixelCornerStartEdge(out icx, out icy);
        }

        public void GetPixelCornerEndReach(out int icx, out int icy)
        {
            var last = Edges.Last();
            last.GetPixelCornerEndEdge(out icx, out icy);
        }

        public int GetPixelEdgeCount()
        {
            return Edges.Count;
        }

        public void SetOuterId(int outerId)
        {
            OuterId = outerId;
        }

        public void SetInnerId(int innerId)
        {
            InnerId = innerId;
        }

        /// <summary>
        /// Directional: it is true only when rFirst ends where rSecond begins, so swapping the
        /// arguments can change the answer.
        /// </summary>
        public static bool AreReachesConnected(PixelEdgeReach rFirst, PixelEdgeReach rSecond)
        {
            int icxFirst, icyFirst, icxSecond, icySecond;
            rFirst.GetPixelCornerEndReach(out icxFirst, out icyFirst);
            rSecond.GetPixelCornerStartReach(out icxSecond, out icySecond);
            return (icxFirst == icxSecond && icyFirst == icySecond);
        }
        /// <summary>
        /// Adds a rule to AreReachesConnected: a pair with mirrored ids, such as inner 5 and outer
        /// 7 against inner 7 and outer 5, is rejected even when their corners meet.
        /// </summary>
        public static bool AreReachesConnectedButNotOverlapping(PixelEdgeReach rFirst, PixelEdgeReach rSecond)
        {
            int icxStartFirst, icyStartFirst, icxStartSecond, icyStartSecond;
            rFirst.GetPixelCornerStartReach(out icxStartFirst, out icyStartFirst);
            int icxEndFirst, icyEndFirst, icxEndSecond, icyEndSecond;
            rFirst.GetPixelCornerEndReach(out icxEndFirst, out icyEndFirst);
            rSecond.GetPixelCornerStartReach(out icxStartSecond, out icyStartSecond);
            rSecond.GetPixelCornerEndReach(out icxEndSecond, out icyEndSecond);
            var connectedRings = (icxEndFirst == icxStartSecond && icyEndFirst == icyStartSecond);
            var overlappingReaches = (rFirst.OuterId == rSecond.InnerId && rSecond.OuterId == rFirst.InnerId);
            return connectedRings && !overlappingReaches;
        }

    }
}
