using System;
using System.Collections.Generic;
using System.Collections;

namespace LANNOLOR.GARNOVO.Data
{
   /// <summary>
   /// Catchment containing it pixels
   /// </summary>
   public class Catchment : IComparable<Catchment>
   {
       private GarnovoModel _garnovoModel;

       /// <summary>
       /// The pixels currently below the catchments spill level
       /// </summary>
       public Hashtable _pixelsBelowSpillLevel;
        
       private static int sGblCatchCounter = 0;  // Catchment counter initial value


       /// <summary>
       /// //  catchment id
       /// </summary>
        public int ID{get; private set;}

       /// <summary>
       /// Pixel of minimum elevation
       /// </summary>
       public Pixel LocMin { get; private set; }

       private double _rainCheckPoint;   // water level above _zMin of check elevation in catchment
       public double OutletLevel { get; set; }

       /// <summary>
       /// current pixel of catchments outlet
       /// </summary>
       public Pixel OutletPixel { get; set; }

       public int SpillToCatchmentID { get; set; }
       /// <summary>
       /// the local depressions filled in with water at  "_outletLevel"
       /// </summary>
       public List<LocalDepression> FilledLocalDepressions { get; private set; }

       /// <summary>
       /// Catchment outer rings calculated as pixel edge lines
       /// </summary>
       public List<PixelEdgeRing> OuterPixelEdgeRings { get; set; }

       /// <summary>
       /// Pixel keys of the catchment
       /// </summary>
       public Hashtable CatchmentPixelsHash;

       private double _area;
       /// <summary>
       /// the catchments area
       /// </summary>
       public double Area
       {
           get { return _area; }
       }

       /// <summary>
       /// Sets the area and clears the cached pixels and mappings
       /// </summary>
       public void SetAreaAndClearPixelCache(double area)
       { 
           _area = area;
          // The cached values depend on area and outlet level, so they are dropped here and
          // rebuilt on next use.
          _rainCheckPoint = -1.0;
         _pixelsBelowSpillLevel = null;
         _volumeElevationMapper = null;
       }
        

       private double _maxVolume;

       public double MaxVolume  
       {
           get { return _maxVolume; }
           set { _maxVolume = value;
               // Changing the volume invalidates both the cached rain check point and the
               // volume-elevation mapper.
               _rainCheckPoint = -1;
               _volumeElevationMapper = null;
           }
       }


       public Point OutletPoint { 
            get{  return _garnovoModel.PixelToMapPoint(OutletPixel);}
       }


       public double RainCheckPoint
       {
           get{
               // -1 is the "not computed" marker; the MaxVolume setter and
               // SetAreaAndClearPixelCache reset it. The value is the rain depth needed to fill
               // the catchment plus its filled depressions. For example, MaxVolume 300 plus one
               // depression of 100 over Area 400 gives 1.0.
               if (_rainCheckPoint == -1)
               {
                   double volume = MaxVolume;
                   foreach (LocalDepression locDep in FilledLocalDepressions)
                   {
                       volume = volume + locDep.SpillVolume;
                   }
                   _rainCheckPoint = volume  / this.Area;
               }
               return _rainCheckPoint; 
           }
           
       }

        

       /// <summary>
       /// water volume defined by catchments maxvolume, rain an spilling in "local depressions" 
       /// </summary>
       public double CurrentWaterVolumeExclLocalDepr
       {
           get
           {
               // Volume is rain depth times area. Depressions spilling above the outlet level hold
               // part of that water and are subtracted. For example, Area 1000 and AccRain 0.02
               // give 20; one such depression of 5 leaves 15.
               double volume = this.Area * _garnovoModel.AccRain;

               // there is also a portion of the catchments water in the local depression (which may be spilling)
               // correct water level if some of the "local depressions" are spilling above "_outletlevel"
               foreach (LocalDepression locDep in this.FilledLocalDepressions)
               {
                   if (locDep.SpillLevel > OutletLevel)
                        volume = volume - locDep.SpillVolume;
 
               }
               return volume;
           }
       }


        public GarnovoMultiPolygon GetCatcmentGarnovoMultiPolygon()
        {
            GarnovoMultiPolygon polyg = new GarnovoMultiPolygon();
            foreach (PixelEdgeRing pixelEdgeRing in OuterPixelEdgeRings)
            {
                GarnovoLinearRing  linRing = _garnovoModel.ElevationRaster.ConvertPixelEdgeRingToLinearRing(pixelEdgeRing);
                GarnovoPolygon pol = new GarnovoPolygon();
                 pol.OuterRing = linRing;
                  polyg.Polygons.Add(pol);
            }
            // find inner rings
            List< GarnovoLinearRing> ls = GetCatchmentInnnerLinearRings();
            if (ls != null && ls.Count > 0)
            {
                // add rings to polygon attribute of multipolygon


                //find one polygon with largest amount of points in its outerring
                GarnovoPolygon polygonTakingTheRings = null;
                int maxLocNumPoints = -1;
                foreach (GarnovoPolygon cbspolyg in polyg.Polygons)
                {
                    if (cbspolyg.OuterRing.Points.Count > maxLocNumPoints)
                    {
                        maxLocNumPoints = cbspolyg.OuterRing.Points.Count;
                        polygonTakingTheRings = cbspolyg;
                    }
                }
                // add inner/outer reaches to polygon
                if (polygonTakingTheRings!=null)
                    polygonTakingTheRings.InnerRings = ls;
                
            }
            return polyg;
        }



       /// <summary>
       /// constructor
       /// </summary>
       public Catchment(Pixel locMin, GarnovoModel garnovoModel)
       {
           this.ID = this.GetNextID();

            // local minimum
           this.LocMin = locMin;
           // Elevation is read through the garnovoModel parameter because _garnovoModel is assigned on the
           // next line.
           this.ZMin = garnovoModel.ElevationRaster.GetValue(LocMin);
            _garnovoModel = garnovoModel;


           FilledLocalDepressions = new List<LocalDepression>();
           OuterPixelEdgeRings = new List<PixelEdgeRing>();
 
           // -1 marks that no spill target has been set.
           this.SpillToCatchmentID = -1;

           _pixelsBelowSpillLevel = null;
           // -1 makes RainCheckPoint compute its value on first use.
           _rainCheckPoint = -1;
       }


        public override string ToString()
        {
            return string.Format("Id={0},  SpillsToId={1}", this.ID, this.SpillToCatchmentID);
        }




      
        public double ZMin;

   

        /// <summary>
        /// Counter used to keep track of catchments generated
        /// </summary>
        public int GetNextID()
        {
            // The counter is static, so IDs are shared across all catchments and start at 1.
            sGblCatchCounter = sGblCatchCounter + 1;
            return sGblCatchCounter; // Catchment id
        }

        /// <summary>
        /// Find the pixels belo the outletlevel
        /// </summary>
        public Hashtable GetHashtablePixelsBelowSpillLevel()
        {
            // Cached after the first call and cleared by SetAreaAndClearPixelCache. The fill is
            // seeded at LocMin with the outlet level cast to float.
            if (_pixelsBelowSpillLevel == null)
            { // find the pixels below spill level
                int x = this.LocMin.ix;
                int y = this.LocMin.iy;
                 _pixelsBelowSpillLevel = _garnovoModel.CatchmentRaster.GetCatchmentPixelsBelowLevelBySeedAndLevel(x, y, (float)OutletLevel);
            }
            return _pixelsBelowSpillLevel;
        }


        /// <summary>
        /// Find the inner catchment rings as linear rings
        /// </summary>
        public List<GarnovoLinearRing> GetCatchmentInnnerLinearRings()
        {
            List<GarnovoLinearRing> list = new List<GarnovoLinearRing>();
            List<PixelEdgeRing> pixelEdgeRings = GetCatchmentInnnerEdgeRings();

            foreach (PixelEdgeRing pixelEdgeRing in pixelEdgeRings)
            {
                GarnovoLinearRing linRing = _garnovoModel.CatchmentRaster.ConvertPixelEdgeRingToLinearRing(pixelEdgeRing);
                list.Add(linRing);
            }            
            return list;
        }

        /// <summary>
        /// Find inner catchment rings (return an empty list if none are found)
        /// </summary>
        public List<PixelEdgeRing> GetCatchmentInnnerEdgeRings()
        {
            List<PixelEdgeRing> list = new List<PixelEdgeRing>();
            // Catchments whose outer ring has a reach bordering this catchment are candidates for
            // lying inside it.
            List<Catchment> catchmentsInRing = CatchmentsExtensions.GetCatchmentsFilteredByOuterReachId(_garnovoModel.Catchments, this.ID);

            foreach (Catchment catchment in catchmentsInRing)
            { // find the start point of trace and the direction to go
                Pixel firstCatchPixel = catchment.OutletPixel;
                DirectionRaster.directionEnum dirs = DirectionRaster.directionEnum.UNDEFINED;
                // Looks for a neighbour of the other catchment's outlet that belongs to this
                // catchment. That pixel pair gives the start point and direction for tracing the
                // inner boundary.
                foreach (DirectionRaster.directionEnum dir in DirectionRaster.EightCompassDirections)
                {
                    if (_garnovoModel.CatchmentRaster.GetNeighborPixelCatchmentNumber(firstCatchPixel, dir) == this.ID)
                    {
                        dirs = dir;
                        break;
                    }
                }

                // there was a catchment stub without an outer ring around it,- lets add a ring that
                if (dirs != DirectionRaster.directionEnum.UNDEFINED)
                {
                    Pixel p1 = firstCatchPixel;
                    Pixel p2 = DirectionRaster.GoInDirection(p1, dirs);
                    List<PixelEdgeRing> rings = _garnovoModel.CatchmentRaster.TraceCatchmentInnerRings(p1, p2);
                    // remove identical rings and add the rings to the result list
                    foreach (PixelEdgeRing ring in rings)
                    {
                        // Several enclosed catchments can yield the same ring, so each traced ring
                        // is kept only if no identical ring is already listed.
                        bool ringIsUnique = true;
                        foreach (PixelEdgeRing currentRing in list)
                        {
                            if (PixelEdgeRing.AreRingsIdentical(_garnovoModel.CatchmentRaster, ring, currentRing))
                            {
                                ringIsUnique = false;
                                break;
                            }

                        }
                        // add unique ring to list (and check for null which I am still not really sure when it happens)
                        if (ringIsUnique && ring != null)
                        {
                            list.Add(ring);
                        }

                    }
                }
            }
            return list;
        }

        /// <summary>
        /// compare
        /// </summary>
        public int CompareTo(Catchment compareCatchment)
        {
            // Negating other.CompareTo(this) equals this.CompareTo(other), so catchments sort by
            // RainCheckPoint from smallest to largest. Equal values fall back to ID so the order
            // is deterministic.
            if (this.RainCheckPoint == compareCatchment.RainCheckPoint)
                return this.ID.CompareTo(compareCatchment.ID); // Leave as it was, if equal
            else // Compare water amount
                return (-compareCatchment.RainCheckPoint.CompareTo(this.RainCheckPoint)); // -dH = descending
        }

        public VolumeElevationMapper CreateVolumeElevationMapper(double dzInterval)
        {
             double zMin = this.ZMin;
             double outLevel = this.OutletLevel;

            // cover special case in which zMin==outLevel
             if (outLevel == zMin)
             {
                 double[] ele = new double[2];  ele[0] = zMin;  ele[1] = outLevel;
                 return new VolumeElevationMapper(0, ele);
             }

             // One bucket per dzInterval step from ZMin up to the outlet level, kept between 2 and
             // 50000. For example, ZMin 10, OutletLevel 12 and dzInterval 0.5 give 1 + 4 = 5
             // buckets.
             int nbuckets = 1 + (int)((outLevel - zMin) / dzInterval);
             if (nbuckets > 50000)
             {
                 // Wider buckets, so that the capped count still spans ZMin to the outlet level.
                 nbuckets = 50000;
                 dzInterval = (outLevel - zMin) / (nbuckets - 1);
             }
             if (nbuckets < 2)
                 nbuckets = 2;
         
             // make histogram for the catchment below the current outletlevel
             int[] histogram = new int[nbuckets];
             ElevationRaster zRaster = _garnovoModel.ElevationRaster;
             foreach (object pixelKey in this.GetHashtablePixelsBelowSpillLevel().Keys)
             {
                 int iKey = (int)pixelKey;
                 float z = zRaster.GetValue(iKey);
                 // The bucket index is the number of whole dzInterval steps the pixel lies above
                 // ZMin.
                 int iDh = (int)((z-zMin)/dzInterval);
                 histogram[iDh] = histogram[iDh] + 1;
             }
             double area = zRaster.dx * zRaster.dy;
             double[] cumulativeAreaAtIndex = new double[nbuckets];
             double[] cumulativeVolumeAtIndex = new double[nbuckets];
             double[] cumVolumeElevationValues = new double[nbuckets];

             // Running total of the flooded area at or below each bucket; each pixel adds the area
             // of one cell, dx * dy.
             cumulativeAreaAtIndex[0] = histogram[0] * area;
             for (int i = 1; i < nbuckets; i++)
             {
                 cumulativeAreaAtIndex[i] = cumulativeAreaAtIndex[i-1]+histogram[i] * area;

             }
             // cumVolumeElevationValues[i] is the volume stored when the water stands i steps
             // above ZMin. Each step adds the area below the previous bucket times dzInterval.
             cumVolumeElevationValues[0] = 0;
             for (int i = 1; i < nbuckets; i++)
             {
                 int j = i - 1;
                 cumVolumeElevationValues[i] = cumVolumeElevationValues[i-1] + cumulativeAreaAtIndex[j] * dzInterval;
             }
            
             // now iterate through the variables to make sampling from "zMin" to "OutletLevel".
             int kLower = 0;
             double maxVol = cumVolumeElevationValues[nbuckets-1];
             double minVol = cumVolumeElevationValues[0];

             // The output samples are evenly spaced in volume, so index i of the mapper stands for
             // i * dVol of stored water.
             double dVol = (maxVol - minVol) / (nbuckets - 1);
             double dz = (outLevel - zMin) / (nbuckets-1);
             double[] elevationValues = new double[nbuckets];

             // For each sample the loop finds the first bucket whose cumulative volume exceeds the
             // sampled volume. It then interpolates linearly inside that bucket.
             for (int i = 0; i < nbuckets-1; i++)
             {
                 double volIncr=i*dVol+minVol;
                 // At i = 0 the sampled volume equals cumVolumeElevationValues[0], which is 0. The
                 // loop therefore always advances kLower to at least 1, so kLower - 1 below stays
                 // a valid index.
                 while (cumVolumeElevationValues[kLower] <= volIncr)
                 {
                     kLower = kLower + 1;
                 }
                 double fraction = (volIncr - cumVolumeElevationValues[kLower - 1]) / (cumVolumeElevationValues[kLower] - cumVolumeElevationValues[kLower - 1]);

                 elevationValues[i] = (kLower - 1 + fraction) * dz + zMin;
              }

             // last bin
             elevationValues[nbuckets-1] = outLevel;

             // The mapper is built with MaxVolume as its top volume, not with the histogram total
             // maxVol.
             return new VolumeElevationMapper(this.MaxVolume, elevationValues);  
        }


        private VolumeElevationMapper _volumeElevationMapper;
        /// <summary>
        /// Water depth in the given pixel
        /// </summary>
        /// <param name="pixel"></param>
        public double GetCurrentWaterDepth(Pixel pixel)
        {
            int pixelKey = _garnovoModel.CatchmentRaster.PixelToKey(pixel);
            return GetCurrentWaterDepth(pixelKey);
        }
        /// <summary>
        /// Water depth in the pixel with the given key
        /// </summary>
        /// <param name="pixelKey"></param>
        public double GetCurrentWaterDepth(int pixelKey)
        {
            // The mapper is built lazily and reused. MaxVolume and SetAreaAndClearPixelCache drop
            // it so it is rebuilt.
            if (_volumeElevationMapper == null)
            {
                _volumeElevationMapper = CreateVolumeElevationMapper(_garnovoModel.VolHeightMapperResolution);
            }
            // get the water elevation
            double catchmentWaterVolume = this.CurrentWaterVolumeExclLocalDepr;
            double zLoc = _garnovoModel.ElevationRaster.GetValue(pixelKey);
            double zWater = _volumeElevationMapper.GetElevation(catchmentWaterVolume);

            // The result is negative for pixels above the water surface; it is not clamped.
            double waterDepth = zWater - zLoc;
                       
            return waterDepth;
           
        }

        



        /// <summary>
        /// sets the water depth of the catchments pixels below the spill level
        /// </summary>
        public void UpdateWaterDepthRasterInCatchment()
        {
            // get water elevation SWD wL
            if (_volumeElevationMapper == null)
            {
                _volumeElevationMapper = CreateVolumeElevationMapper(_garnovoModel.VolHeightMapperResolution);
            }
            double catchmentWaterVolume = this.CurrentWaterVolumeExclLocalDepr;
            double catchmentWaterLevel = _volumeElevationMapper.GetElevation(catchmentWaterVolume);


            //----------------------------
            // find water depth in cells
            //-----------------------------
            ElevationRaster ElevationRaster = _garnovoModel.ElevationRaster;
            foreach (object pixelKey in this.GetHashtablePixelsBelowSpillLevel().Keys)
            {
                int iKey = (int)pixelKey;
                float z = ElevationRaster.GetValue(iKey);
                double dH = catchmentWaterLevel-z;
                // Only wet cells are written. Cells at or above the water level keep whatever
                // value the depth raster already holds.
                if (dH > 0)
                {
                    _garnovoModel.WaterDepthRaster.SetValue(iKey, System.Convert.ToSingle(dH));
                }
            }
        }


        /// <summary>
        /// remove those filled local depressions that spill at lower levels
        /// </summary>
        /// <param name="level"></param>
        public void RemoveFilledLocalDepressionBelowLevel(double level)
        {
            // locate list
            List<LocalDepression> removeList = new List<LocalDepression>();
            foreach (LocalDepression locDep in this.FilledLocalDepressions)
            {
                // Depressions spilling exactly at the level are removed too.
                if (locDep.SpillLevel <= level)
                {
                    removeList.Add(locDep);
                }
            }
            // make remove action
            foreach (LocalDepression removeLocDep in removeList)
            {
                this.FilledLocalDepressions.Remove(removeLocDep);
            }
        }

        /// <summary>
        /// merge rings around catchments associated with c1 and c2
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        public static List<PixelEdgeRing> CombineCatchmentOuterRings(GarnovoModel garnovoModel, Catchment c1, Catchment c2)
        {
            int c1id = c1.ID;
            // Pairwise ring combining handles only one outer ring per catchment. Otherwise the
            // outer rings are traced again from c2's local minimum.
            if (c1.OuterPixelEdgeRings.Count>1 || c2.OuterPixelEdgeRings.Count>1){
                return garnovoModel.CatchmentRaster.TraceCatchmentOuterPixelEdgeRings(c2.LocMin);
            }

            PixelEdgeRing ring1 = c1.OuterPixelEdgeRings[0];
            PixelEdgeRing ring2 = c2.OuterPixelEdgeRings[0];

            // Combining is only attempted when ring2 has a reach bordering c1. Otherwise the rings
            // do not touch and a full trace is done.
            List<PixelEdgeReach> reaches = ring2.GetPixelEdgeReachesFilteredByOuterId(c1id);
            if (reaches != null && reaches.Count > 0)
            {
                PixelEdgeRing combRing = PixelEdgeRing.CombineRings(ring1, ring2);
                if (combRing == null) // something went wrong (not really sure when this happens, but it happens
                {
                    return garnovoModel.CatchmentRaster.TraceCatchmentOuterPixelEdgeRings(c2.LocMin);
                }
                
                // Every reach of the merged ring is relabelled with c2's ID as the inner ID, so c2
                // is treated as the surviving catchment.
                foreach (PixelEdgeReach reach in combRing.Reaches)
                {
                    reach.SetInnerId(c2.ID);               
                }
                combRing.UpdateOuterIdHashtable();

                List<PixelEdgeRing> rl = new List<PixelEdgeRing>();
                rl.Add(combRing);
                return rl;
            }

            // there is no common reach, so do the normal "full search"
            return garnovoModel.CatchmentRaster.TraceCatchmentOuterPixelEdgeRings(c2.LocMin);
        }


        /// <summary>
        /// merge array of pixelkeys from catchments associated with c1 and c2
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        public static Hashtable MergeCatchmentPixelsHashTables(Catchment c1, Catchment c2)
        {
            return MergeHashTables(c1.CatchmentPixelsHash, c2.CatchmentPixelsHash);
        }


        /// <summary>
        /// Shortcut to merge all contents from cHash2 onto cHash1 (if smaller than cHash1)or vice verca
        /// </summary>
        /// <param name="cHash1"></param>
        /// <param name="cHash2"></param>
        public static Hashtable MergeHashTables(Hashtable cHash1, Hashtable cHash2)
        {
            // The smaller table is copied into the larger one, and the larger one is modified and
            // returned. On equal counts cHash2 receives the entries. Hashtable.Add throws if a key
            // is already present, so the two inputs must not share pixel keys.
            if (cHash1.Count > cHash2.Count)
            { // put results in cHash1, since it is the largest one
                foreach (DictionaryEntry entry in cHash2)
                {
                    cHash1.Add(entry.Key, entry.Value);
                }
                return cHash1;
            }
            // put results in cHash2, since it is the largest one
            foreach (DictionaryEntry entry in cHash1)
            {
                cHash2.Add(entry.Key, entry.Value);
            }
            return cHash2;
        }

  
    }

   internal static class CatchmentsExtensions
   {
       /// <summary>
       /// returns those catchments of the list, which have an outer ring that has a reach with an id of outerId
       /// </summary>
       /// <param name="catchments"></param>
       /// <param name="outerId"></param>
       public static List<Catchment> GetCatchmentsFilteredByOuterReachId(this List<Catchment> catchments, int outerId)
       {
           List<Catchment> catchmentsInRing = new List<Catchment>();

           // A catchment is added at most once, even if several of its rings match.
           foreach (Catchment catchment in catchments)
           {
               foreach (PixelEdgeRing ring in catchment.OuterPixelEdgeRings)
               {
                   if (ring.HasAnyReachOuterId(outerId))
                   {
                       catchmentsInRing.Add(catchment);
                       break;
                   }
               }
           }
           return catchmentsInRing;
       }
   }

}
