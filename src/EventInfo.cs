/*
 * Carries a progress message, an optional maximum, a current value and an increment for a progress
 * display, plus a cancelOperation flag.
 */
namespace LANNOLOR.GARNOVO.Data
{
    public class EventInfo
    {
        public string ProgressBar_Message { get; set; }
        public int? ProgressBar_MaxValue { get; set; }
        public int? ProgressBar_Value { get; set; }
        public int? ProgressBar_IncrementValue { get; set; }

        public bool cancelOperation = false;

    }
}
