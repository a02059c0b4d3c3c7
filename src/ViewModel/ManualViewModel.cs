/*
 * Holds the average pressure and deviation index of a manual test report as wrapped values for
 * binding. Either SetData overload casts its input to the manual-test type and copies the
 * ManualReportData into new wrappers. Reset replaces both values with empty wrappers.
 */
using GalaSoft.MvvmLight;
using DallaVel.Model;
using DallaVel.Model.ManualTest;

namespace DallaVel.ViewModel
{
    public class ManualViewModel : ViewModelBase, IParsedDataViewModel
    {
        private ParsedDataDouble averagePressure = new ParsedDataDouble();
        private ParsedDataDouble deviationIndex = new ParsedDataDouble();

        /// <summary>
        /// Full Constructor
        /// </summary>
        public ManualViewModel() { }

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

        /// <summary>
        /// The argument must be a ManualTypeParser at runtime, or the cast throws; null is ignored.
        /// </summary>
        public void SetData(ReceivedDataParserBase rdp)
        {
            if (rdp != null)
            {
                SetData(((ManualTypeParser)rdp).ManualReportData);
            }
        }

        public void SetData(TestDataBase tdb)
        {
            if (tdb != null)
            {
                SetData(((ManualTestData)tdb).ManualReportData);
            }
        }

        /// <summary>
        /// A null report leaves the values shown before; new wrappers make Set raise change
        /// notices.
        /// </summary>
        private void SetData(ManualReportData mrd)
        {
            if (mrd != null)
            {
                AveragePressure = new ParsedDataDouble(mrd.AveragePressure);
                DeviationIndex = new ParsedDataDouble(mrd.DeviationIndex);
            }
        }

        public void Reset()
        {
            AveragePressure = new ParsedDataDouble();
            DeviationIndex = new ParsedDataDouble();
        }
    }
}
