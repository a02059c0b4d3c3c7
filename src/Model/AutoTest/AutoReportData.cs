/*
 * Extends the manual report fields with the values an automatic test reports: pulse count, OPA,
 * pulse rate and test duration.
 */
using DallaVel.Model.ManualTest;

namespace DallaVel.Model.AutoTest
{
    public class AutoReportData : ManualReportData
    {
        public ParsedDataInt PulsesDetected { get; set; }
        public ParsedDataDouble OPA { get; set; }
        public ParsedDataDouble PulseRate { get; set; }
        public ParsedDataDouble TestDuration { get; set; }

        /// <summary>
        /// Merges another report into this one. Each non-null field of ard replaces the matching
        /// field here with a new object built from it, and null fields leave the current values
        /// alone, so reports parsed one line at a time accumulate. A null ard changes nothing.
        /// </summary>
        public void CopyValidData(AutoReportData ard)
        {
            if (ard == null)
            {
                return;
            }

            base.CopyValidData(ard);
            
            if(ard.PulsesDetected != null)
            {
                PulsesDetected = new ParsedDataInt(ard.PulsesDetected);
            }

            if(ard.OPA != null)
            {
                OPA = new ParsedDataDouble(ard.OPA);
            }

            if (ard.PulseRate != null)
            {
                PulseRate = new ParsedDataDouble(ard.PulseRate);
            }

            if (ard.TestDuration != null)
            {
                TestDuration = new ParsedDataDouble(ard.TestDuration);
            }
        }
    }
}
