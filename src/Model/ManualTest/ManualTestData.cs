/*
 * Holds a manual test's report. ClearReport runs the base reset and then swaps in an empty
 * ManualReportData, and SetReport merges a ManualTypeParser's parsed fields into the report.
 */
namespace DallaVel.Model.ManualTest
{
    public class ManualTestData : TestDataBase, ITestData
    {
        public override void ClearReport()
        {
            base.ClearReport();
            ManualReportData = new ManualReportData();
        }

        public void SetReport(ReceivedDataParserBase rdpb)
        {
            if(rdpb == null)
            {
                return;
            }

            // Any other parser type fails the cast; that exception and any raised by the merge are
            // caught and only logged.
            try
            {
                ManualTypeParser mtp = (ManualTypeParser)rdpb;
                ManualReportData.CopyValidData(mtp.ManualReportData);
            }
            catch
            {
                DataLogger.WriteLine("Exception: class ManualTestData::SetReport(), possible ManualReportData cast error.", true);
            }
        }

        public ManualReportData ManualReportData { get; set; } = new ManualReportData();
    }
}
