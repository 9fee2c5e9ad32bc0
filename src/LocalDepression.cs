/*
 * Stores a depression's id, spill level and spill volume, all fixed by the constructor.
 */
namespace LANNOLOR.GARNOVO.Data
{
    public class LocalDepression
    {
        public double SpillLevel { get; private set; }
        public double SpillVolume { get; private set; }
        public int Id { get; private set; }

        public LocalDepression(int id, double spillLevel, double spillVolume)
        {
            Id = id;
            SpillLevel = spillLevel;
            SpillVolume = spillVolume;
        }
    }
}
