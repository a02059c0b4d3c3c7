/*
 * Holds one eye's tono test: the series and report lines from TestDataBase plus the structured
 * TonoReportData values, with the exact tono variant kept in TestType. SetReport is called for
 * each verified report line and merges that line's values, so the values build up over the whole
 * report.
 */
using System;

namespace DallaVel.Model.TonoTest
{
    public class TonoTestData : TestDataBase, ITestData
    {
        //**********************************************************************
        //  Properties
        //**********************************************************************

        public TonoReportData TonoReportData { get; set; } = new TonoReportData();
        public TestType TestType { get; set; }


        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public TonoTestData(TestType t)
        {
            // Keeps the exact variant, for example TONO_2MIN, whereas GetTestDataType reports any
            // TonoTestData as TONO.
            this.TestType = t;
        }


        //**********************************************************************
        //  Methods
        //**********************************************************************

        public void SetReport(ReceivedDataParserBase rdpb)
        {
            if (rdpb == null)
                return;

            try
            {
                // A parser of another type makes the cast throw. The catch logs it and leaves the
                // stored values unchanged.
                this.TonoReportData.CopyValidData(((TonoTypeParser)rdpb).TonoReportData);
            }
            catch
            {
                DataLogger.WriteLine("Exception: class TonoTestData::SetReport(), possible TonoReportData cast error.", true);
            }
        }


    }
}
