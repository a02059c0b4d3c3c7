/*
 * Holds the Average Pressure and Deviation Index values read from a manual report; each stays null
 * until a line carrying it has been parsed.
 */
namespace DallaVel.Model
{
    public class ManualReportData
    {
        public ManualReportData()
        {
        }

        //**********************************************************************
        //  Properties
        //**********************************************************************

        public ParsedDataDouble AveragePressure { get; set; }
        public ParsedDataDouble DeviationIndex { get; set; }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        public void CopyValidData(ManualReportData mrd)
        {
            // Merges field by field. Only non-null values are copied, each as a new
            // ParsedDataDouble, so a value that mrd lacks keeps what is already here. A null mrd
            // changes nothing.
            if (mrd != null)
            {
                if (mrd.AveragePressure != null)
                    this.AveragePressure = new ParsedDataDouble(mrd.AveragePressure);
                if (mrd.DeviationIndex != null)
                    this.DeviationIndex = new ParsedDataDouble(mrd.DeviationIndex);
            }
        }
    }
}
