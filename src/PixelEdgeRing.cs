/*
 * A boundary made of reaches, plus a set of the outer ids its reaches carry. Edges are appended
 * one at a time and a new reach starts whenever the outer id changes. CombineRings merges two
 * touching rings, trying one shared corner after another until the result runs anticlockwise.
 * Other members test closure, orientation and identity, cut out loops that revisit a corner, and
 * find the easternmost cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LANNOLOR.GARNOVO.Data
{
    public class PixelEdgeRing
    {
        public List<PixelEdgeReach> Reaches { get; private set; }

        /// <summary>
        /// Used as a set: the keys are outer ids and the values are null. AddPixelEdge and
        /// ChangeReachesOuterId keep it in step, but reaches added to Reaches directly, as in
        /// CombineRings, need UpdateOuterIdHashtable.
        /// </summary>
        private Hashtable _outerIdHash = new Hashtable();
        private PixelEdgeReach _currentReach;

        public PixelEdgeRing()
        {
            Reaches = new List<PixelEdgeReach>();
        }

        /// <summary>
        /// Only the outer id decides grouping: an edge whose outer id matches the current reach
        /// joins it even if its inner id differs, and that inner id is dropped. Returning to an
        /// earlier outer id starts a new reach, so one outer id can own several reaches.
        /// </summary>
        public void AddPixelEdge(PixelEdge pixelEdge, int innerId, int outerId)
        {
            if (_currentReach != null)
            {
                if (_currentReach.OuterId == outerId)
                {
                    _currentReach.AddPixelEdge(pixelEdge);
                    return;
                }
            }
            _currentReach = new PixelEdgeReach(innerId, outerId);

            if (!_outerIdHash.ContainsKey(outerId))
            {
                _outerIdHash.Add(outerId, null);
            }

            Reaches.Add(_currentReach);
            _currentReach.AddPixelEdge(pixelEdge);
        }

        /// <summary>
        /// Keeps ring order; the list is empty when no reach matches.
        /// </summary>
        public List<PixelEdgeReach> GetPixelEdgeReachesFilteredByOuterId(int outerId)
        {
            var pers = new List<PixelEdgeReach>();
            foreach (var r in Reaches)
            {
                if (r.OuterId == outerId)
                {
                    pers.Add(r);
                }
            }
            return pers;
        }

        public bool HasAnyReachOuterId(int id)
        {
            return _outerIdHash.ContainsKey(id);
        }

        /// <summary>
        /// fromId leaves the hash and toId enters it, so HasAnyReachOuterId stays correct after
        /// renaming.
        /// </summary>
        public void ChangeReachesOuterId(int fromId, int toId)
        {
            // An id missing from the set is taken as absent from every reach, so nothing is
            // scanned.
            if (!_outerIdHash.ContainsKey(fromId))
            {
                return;
            }
            _outerIdHash.Remove(fromId);
            foreach (var r in Reaches)
            {
                if (r.OuterId == fromId)
                {
                    r.SetOuterId(toId);
                    // toId enters the set only when at least one reach carried fromId.
                    if (!_outerIdHash.ContainsKey(toId))
                    {
                        _outerIdHash.Add(toId, null);
                    }
                }
            }
        }

        /// <summary>
        /// connectionCounter picks which connected pair of reaches a merge starts from: 1 for the
        /// first pair found, 2 for the second, and so on. Each result that is not anticlockwise
        /// moves on to the next pair, and null comes back once the pairs run out.
        /// </summary>
        public static PixelEdgeRing CombineRings(PixelEdgeRing ring1, PixelEdgeRing ring2)
        {
            int connectionCounter = 0;
            var combinedRing = CombineRings(ring1, ring2, ref connectionCounter);
            if (combinedRing == null)
            {
                return null;
            }

            while (!combinedRing.IsRingAntiClockWise())
            {
                combinedRing = CombineRings(ring1, ring2, ref connectionCounter);
                if (combinedRing == null)
                {
                    return null;
                }
            }
            return combinedRing;
        }


        /// <summary>
        /// Counts connected, non-mirrored pairs with ring1 in the outer loop and stops at pair
        /// number connectionCounter. From rg2 it follows ring2 forward until the next ring2 reach
        /// has rg1's inner id as its outer id. If the ring is not yet closed, it turns ring1 until
        /// its current reach starts where ring2's current reach ends, then follows ring1 until the
        /// ring closes. The result reuses the input reach objects.
        /// </summary>
        private static PixelEdgeRing CombineRings(PixelEdgeRing ring1, PixelEdgeRing ring2, ref int connectionCounter)
        {
            PixelEdgeReach rg1 = null;
            PixelEdgeReach rg2 = null;
            connectionCounter++;
            int failureCounter = 0;
            foreach (var pixelEdgeReach1 in ring1.Reaches)
            {
                foreach (var pixelEdgeReach2 in ring2.Reaches)
                {
                    bool areConnected = PixelEdgeReach.AreReachesConnectedButNotOverlapping(pixelEdgeReach1, pixelEdgeReach2);
                    if (areConnected)
                    {
                        failureCounter++;
                        if (failureCounter == connectionCounter)
                        {
                            rg1 = pixelEdgeReach1;
                            rg2 = pixelEdgeReach2;
                            break;
                        }
                    }
                }
                if (rg1 != null)
                {
                    break;
                }
            }
            if (rg1 == null)
            {
                return null;
            }
            // The new ring opens with rg1 followed by rg2, whose corners were just shown to meet.
            var combinedRing = new PixelEdgeRing();
            combinedRing.Reaches.Add(rg1);
            combinedRing.Reaches.Add(rg2);
            var ring1Cycle = new PixelEdgeReachCycle(ring1.Reaches);
            ring1Cycle.SetCurrentReach(rg1);
            var ring2Cycle = new PixelEdgeReachCycle(ring2.Reaches);
            ring2Cycle.SetCurrentReach(rg2);
            while (ring2Cycle.GetNextReach().OuterId != rg1.InnerId)
            {
                ring2Cycle.NextReach();
                combinedRing.Reaches.Add(ring2Cycle.GetCurrentReach());
            }
            if (combinedRing.IsRingClosed())
            {
                return combinedRing;
            }
            while (!PixelEdgeReach.AreReachesConnected(ring2Cycle.GetCurrentReach(), ring1Cycle.GetCurrentReach()))
            {
                ring1Cycle.NextReach();
            }
            combinedRing.Reaches.Add(ring1Cycle.GetCurrentReach());
            while (!combinedRing.IsRingClosed())
            {
                ring1Cycle.NextReach();
                combinedRing.Reaches.Add(ring1Cycle.GetCurrentReach());
            }
            return combinedRing;
        }

        /// <summary>
        /// Compares only the first reach of each ring. When ring1's inner id equals ring2's outer
        /// id, ring1 is returned as the enclosing ring; when only the reverse holds, ring2 is
        /// returned; when neither holds, it throws.
        /// </summary>
        private static PixelEdgeRing CombineRings_RingInRing(PixelEdgeRing ring1, PixelEdgeRing ring2)
        {
            bool ring2InsideRing1 = (ring1.Reaches[0].InnerId == ring2.Reaches[0].OuterId);
            bool ring1InsideRing2 = (ring2.Reaches[0].InnerId == ring1.Reaches[0].OuterId);
            if (!ring1InsideRing2 && !ring2InsideRing1)
            {
                throw new Exception("Failure in CombineRings_RingInRing");
            }
            if (!ring2InsideRing1)
            {
                return ring2;
            }
            else
            {
                return ring1;
            }
        }

        /// <summary>
        /// Only adds ids that are missing; ids no longer carried by any reach stay in the set.
        /// </summary>
        public void UpdateOuterIdHashtable()
        {
            foreach (var reach in Reaches)
            {
                if (!_outerIdHash.ContainsKey(reach.OuterId))
                {
                    _outerIdHash.Add(reach.OuterId, null);
                }
            }
        }

        /// <summary>
        /// The list indexer throws ArgumentOutOfRangeException when the ring or its first reach is
        /// empty.
        /// </summary>
        public PixelEdge GetFirstPixelEdge()
        {
            return Reaches[0].Edges[0];
        }

        public Pixel FindEasternmostPixel()
        {
            // Find easternmost pixelEdge. Then its ix denotes easternmost pixels index.
            Pixel p = null;
            // Starting at -1 lets a cell at ix 0 win. Ties keep the first edge met, and an empty
            // ring, or one where no edge has ix of 0 or more, throws.
            int easternmostIx = -1;
            foreach (var reach in Reaches)
            {
                foreach (var edge in reach.Edges)
                {
                    if (edge.Pixel.ix > easternmostIx)
                    {
                        easternmostIx = edge.Pixel.ix;
                        p = edge.Pixel;
                    }
                }
            }
            if (easternmostIx == -1)
            {
                throw new Exception("Failure in FindEasternmostPixel");
            }
            return p;
        }

        /// <summary>
        /// Compares edge sets through PixelEdgeToKey, ignoring edge order and grouping into
        /// reaches. Hashtable.Add throws ArgumentException if ring1 holds the same edge twice. A
        /// duplicate in ring2 still raises key2Count, so the counts then differ and the result is
        /// false.
        /// </summary>
        public static bool AreRingsIdentical(BaseRaster raster, PixelEdgeRing ring1, PixelEdgeRing ring2)
        {
            Hashtable hash = new Hashtable();
            foreach (var reach in ring1.Reaches)
            {
                foreach (var edge in reach.Edges)
                {
                    hash.Add(raster.PixelEdgeToKey(edge), null);
                }
            }
            var key1Count = hash.Keys.Count;
            int key2Count = 0;
            foreach (var reach in ring2.Reaches)
            {
                foreach (var edge in reach.Edges)
                {
                    key2Count++;
                    int key = raster.PixelEdgeToKey(edge);
                    if (!hash.ContainsKey(key))
                    {
                        return (false);
                    }
                }
            }
            return (key1Count == key2Count);
        }


        // A using of the TURN version is a equivalent to a Area-calculation.
        // Negative values are turn right in clockwise orientation and 
        // equals the calculation of a ring with an outer area (Negative Area) 
        // that has a outer ring identical to the a inner ring of a pixel

        // positive values are turning left in clockwise orientation and
        // equals the calculation of a ring with an inner area (Positive Area)     
        public bool IsRingAntiClockWise()
        {
            // An empty ring, an empty first reach or an empty last reach returns false before any
            // counting.
            if (Reaches.Count == 0)
            {
                return false;
            }
            if (Reaches[0].Edges.Count == 0)
            {
                return false;
            }
            var lastReach = Reaches.Count - 1;
            var reach = Reaches[lastReach];
            if (reach.Edges.Count == 0)
            {
                return false;
            }
            var lastEdgeIndex = reach.Edges.Count - 1;
            var pixelEdge = reach.Edges[lastEdgeIndex];
            // Seeding with the last edge makes the turn from the ring's last edge to its first
            // edge count as well, so each transition between consecutive edges is scored once.
            DirectionRaster.directionEnum prevDir = pixelEdge.EdgeDirection;
            int counterClockWiseCounter = 0;

            foreach (var reach1 in Reaches)
            {
                foreach (var edge in reach1.Edges)
                {
                    var direction = edge.EdgeDirection;
                    // A left turn adds 1 and a right turn subtracts 1, as judged by
                    // DirectionRaster.TurnLeft and TurnRight; any other change adds nothing.
                    if (DirectionRaster.TurnLeft(prevDir) == direction)
                    {
                        counterClockWiseCounter++;
                    }
                    else if (DirectionRaster.TurnRight(prevDir) == direction)
                    {
                        counterClockWiseCounter--;
                    }
                    prevDir = direction;
                }
            }
            // Only a total of exactly 4 gives true; -4 and every other total give false.
            if (counterClockWiseCounter == 4)
            {
                return true;
            }
            if (counterClockWiseCounter == -4)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// A ring of one reach is closed when that reach ends at its own start corner.
        /// </summary>
        public bool IsRingClosed()
        {
            if (Reaches.Count < 1)
            {
                return false;
            }
            var lastIdx = Reaches.Count - 1;
            return PixelEdgeReach.AreReachesConnected(Reaches[lastIdx], Reaches[0]);
        }

        /// <summary>
        /// Scans reach start corners, keyed as "icx icy" strings, and repeats the scan until no
        /// corner occurs twice. At the first repeat, the reaches from the earlier occurrence up to,
        /// but not including, the later one form a loop and are removed, and the scan starts again.
        /// Example: start corners A, B, C, B, D lose indices 1 and 2, leaving A, B, D.
        /// </summary>
        public void RemoveInternalRings()
        {
            bool foundMatches;
            do
            {
                foundMatches = false;
                string s;
                var hash = new Hashtable();
                int start = -1;
                int end = -1;
                int idx = 0;
                foreach (var reach in Reaches)
                {
                    int icx, icy;
                    reach.GetPixelCornerStartReach(out icx, out icy);
                    s = string.Format("{0} {1}", icx, icy);
                    if (!hash.Contains(s))
                    {
                        hash.Add(s, idx);
                    }
                    else
                    {
                        foundMatches = true;
                        start = (int)hash[s];
                        end = idx;
                        Reaches.RemoveRange(start, end - start);
                        break;
                    }
                    idx++;
                }
            } while (foundMatches);
        }
    }
}
