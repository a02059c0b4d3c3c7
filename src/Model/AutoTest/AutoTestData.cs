/*
 * Holds the accumulated report of an automatic test and merges each parser's results into it.
 */
namespace DallaVel.Model.AutoTest
{
    public class AutoTestData : TestDataBase, ITestData
    {
        public AutoReportData AutoReportData { get; set; } = new AutoReportData();

        public void SetReport(ReceivedDataParserBase rdpb)
        {
            if (rdpb == null)
            {
                return;
            }

            // A parser that is not an AutoTypeParser throws on the cast; that exception, like any
            // from the merge, is caught and only logged.
            try
            {
                AutoTypeParser atp = (AutoTypeParser)rdpb;
                AutoReportData.CopyValidData(atp.AutoReportData);
            }
            catch
            {
                DataLogger.WriteLine("Exception: class AutoTestData::SetReport(), possible AutoReportData cast error.", true);
            }
        }
    }
}
