/*
 * Holds the six values of an automatic test report as wrapped parsed values that the view can bind
 * to. SetData accepts either a live parser or stored test data. It casts that input to its
 * automatic-test type and copies the AutoReportData into new wrappers. Reset swaps every value for
 * an empty wrapper. A null argument at either level leaves the values already shown in place.
 */
using DallaVel.Model;
using DallaVel.Model.AutoTest;

namespace DallaVel.ViewModel
{
    public class AutoViewModel : GalaSoft.MvvmLight.ViewModelBase, IParsedDataViewModel
    {
        /// <summary>
        /// Every field starts as an empty wrapper, so bindings have an object to read before any
        /// report arrives or after Reset.
        /// </summary>
        private ParsedDataDouble averagePressure = new ParsedDataDouble();
        private ParsedDataDouble deviationIndex = new ParsedDataDouble();
        private ParsedDataInt pulsesDetected = new ParsedDataInt();
        private ParsedDataDouble opa = new ParsedDataDouble();
        private ParsedDataDouble pulseRate = new ParsedDataDouble();
        private ParsedDataDouble testDuration = new ParsedDataDouble();

        /// <summary>
        /// Full Constructor
        /// </summary>
        public AutoViewModel() { }

        public ParsedDataDouble AveragePressure
        {
            get { return averagePressure; }
            set { Set(ref averagePressure, value); }
        }

        public ParsedDataDouble DeviationIndex
        {
            get { return deviationIndex; }
            set { Set(ref deviationIndex, value); }
        }

        public ParsedDataInt PulsesDetected
        {
            get { return pulsesDetected; }
            set { Set(ref pulsesDetected, value); }
        }

        public ParsedDataDouble OPA
        {
            get { return opa; }
            set { Set(ref opa, value); }
        }

        public ParsedDataDouble PulseRate
        {
            get { return pulseRate; }
            set { Set(ref pulseRate, value); }
        }

        public ParsedDataDouble TestDuration
        {
            get { return testDuration; }
            set { Set(ref testDuration, value); }
        }

        /// <summary>
        /// The argument must be an AutoTypeParser at runtime. Any other parser type makes the cast
        /// throw InvalidCastException, and null is ignored.
        /// </summary>
        public void SetData(ReceivedDataParserBase rdp)
        {
            if (rdp != null)
            {
                SetData(((AutoTypeParser)rdp).AutoReportData);
            }
        }

        /// <summary>
        /// Same contract as the parser overload: the stored data must be an AutoTestData, and null
        /// changes nothing.
        /// </summary>
        public void SetData(TestDataBase tdb)
        {
            if (tdb != null)
            {
                SetData(((AutoTestData)tdb).AutoReportData);
            }
        }

        /// <summary>
        /// A new wrapper is built for each value, so Set always sees a different reference and
        /// raises PropertyChanged for all six properties. A null report skips every assignment.
        /// </summary>
        private void SetData(AutoReportData ard)
        {
            if (ard != null)
            {
                AveragePressure = new ParsedDataDouble(ard.AveragePressure);
                DeviationIndex = new ParsedDataDouble(ard.DeviationIndex);
                PulsesDetected = new ParsedDataInt(ard.PulsesDetected);
                OPA = new ParsedDataDouble(ard.OPA);
                PulseRate = new ParsedDataDouble(ard.PulseRate);
                TestDuration = new ParsedDataDouble(ard.TestDuration);
            }
        }

        public void Reset()
        {
            AveragePressure = new ParsedDataDouble();
            DeviationIndex = new ParsedDataDouble();
            PulsesDetected = new ParsedDataInt();
            OPA = new ParsedDataDouble();
            PulseRate = new ParsedDataDouble();
            TestDuration = new ParsedDataDouble();
        }
    }
}
