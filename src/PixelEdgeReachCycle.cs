/*
 * Walks a list of reaches as a ring: an index marks the current reach, and stepping past the end
 * wraps to the start, or past the start to the end. The index is 0 until SetCurrentReach is
 * called. The list is held by reference, so changes made to it elsewhere show through.
 */
using System;
using System.Collections.Generic;

namespace LANNOLOR.GARNOVO.Data
{
    public class PixelEdgeReachCycle
    {
        private readonly List<PixelEdgeReach> _reaches;
        private int _currentReachIndex;

        public PixelEdgeReachCycle(List<PixelEdgeReach> reaches)
        {
            _reaches = reaches;
        }

        /// <summary>
        /// IndexOf compares with Equals, which PixelEdgeReach does not override, so the same reach
        /// object must be passed.
        /// </summary>
        public void SetCurrentReach(PixelEdgeReach reach)
        {
            _currentReachIndex = _reaches.IndexOf(reach);
            if (_currentReachIndex == -1)
            {
                throw new Exception("Failure. Cannot find reach");
            }
        }

        /// <summary>
        /// Peeks without moving; only NextReach and SetCurrentReach change the index. With 3
        /// reaches and the index at 0, this returns index 2.
        /// </summary>
        public PixelEdgeReach GetPrevReach()
        {
            int prevIdx = _currentReachIndex - 1;
            if (prevIdx < 0)
            {
                prevIdx = _reaches.Count - 1;
            }
            return _reaches[prevIdx];
        }

        public PixelEdgeReach GetNextReach()
        {
            var nextIdx = _currentReachIndex + 1;
            if (nextIdx == _reaches.Count)
            {
                nextIdx = 0;
            }
            return _reaches[nextIdx];
        }

        public PixelEdgeReach GetCurrentReach()
        {
            return _reaches[_currentReachIndex];
        }

        public PixelEdgeReach NextReach()
        {
            _currentReachIndex++;
            if (_currentReachIndex == _reaches.Count)
            {
                _currentReachIndex = 0;
            }
            return _reaches[_currentReachIndex];
        }
    }
}
