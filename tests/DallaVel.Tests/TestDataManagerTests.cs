/*
 * Checks how TestDataManager classifies each received line by its type letter and the device
 * state, and what it keeps for each eye. RunTestAndReport feeds a full test and report and returns
 * the stored data. The theories cast that data to the manual, pulsed or tonography class the test
 * code selects. Other tests cover parsing under a comma culture, lines sent in the wrong state,
 * replacing and clearing stored data, the full-reset rule between test types, and export file
 * names.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using DallaVel.Model;
using DallaVel.Model.AutoTest;
using DallaVel.Model.ManualTest;
using DallaVel.Model.TonoTest;
using DallaVel.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DallaVel.Tests
{
    public class TestDataManagerTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts with an empty
        /// TestDataManager.
        /// </summary>
        private readonly TestDataManager tdm = new TestDataManager();

        /// <summary>
        /// Feeds a test (header, two points, end) and then its report, in the states that
        /// MainViewModel is in for each line, and checks what each line is taken for.
        /// </summary>
        private TestDataBase RunTestAndReport(string code, string eye, params string[] reportLines)
        {
            Assert.Equal(ReceiveType.RX_TYPE_TEST, tdm.ProcessReceivedData("T,1000,12/15/26," + code + "," + eye + "\r", DeviceState.Idle));
            Assert.Equal(ReceiveType.RX_TYPE_DATA, tdm.ProcessReceivedData("M,2000,15.5\r", DeviceState.Test_In_Progress));
            Assert.Equal(2000, tdm.LatestTick);
            Assert.Equal(15.5, tdm.LatestIop);
            Assert.Equal(ReceiveType.RX_TYPE_DATA, tdm.ProcessReceivedData("M,3000,16.0\r", DeviceState.Test_In_Progress));
            Assert.Equal(ReceiveType.RX_TYPE_END, tdm.ProcessReceivedData(".,4000,12/15/26\r", DeviceState.Test_In_Progress));

            // The R header repeats the T header's test code and eye. Report lines count as text
            // only in Report_In_Progress.
            Assert.Equal(ReceiveType.RX_TYPE_REPORT, tdm.ProcessReceivedData("R,5000,12/15/26," + code + "," + eye + "\r", DeviceState.Test_Complete));
            foreach (string line in reportLines)
                Assert.Equal(ReceiveType.RX_TYPE_TEXT, tdm.ProcessReceivedData(line + "\r", DeviceState.Report_In_Progress));
            // A P line that matches no report field is reported as unknown yet still stored.
            // ReportStrings ends with it, with the P, prefix and carriage return removed but its
            // leading spaces kept.
            Assert.Equal(ReceiveType.RX_TYPE_UNK, tdm.ProcessReceivedData("P,  Pneumatonometer\r", DeviceState.Report_In_Progress));
            Assert.Equal(ReceiveType.RX_TYPE_END, tdm.ProcessReceivedData(".,6000,12/15/26\r", DeviceState.Report_In_Progress));

            TestDataBase tdb = tdm.GetTestData(eye == "OD" ? EyeSide.OD : EyeSide.OS);
            Assert.Equal(reportLines.Length + 1, tdb.ReportStrings.Count);
            Assert.Equal("  Pneumatonometer", tdb.ReportStrings[reportLines.Length]);
            return tdb;
        }

        [Theory]
        [InlineData("MAN", TestType.MANUAL)]
        [InlineData("TSE", TestType.TONO_SEATED)]
        [InlineData("TSU", TestType.TONO_SUPINE)]
        public void ManualSeatedAndSupineReportsFillManualData(string code, TestType type)
        {
            // The double spaces around = still parse, and ReportStrings keeps the line as it was
            // received.
            var mtd = (ManualTestData)RunTestAndReport(code, "OD", "P,Average Pressure  =  17.20 mmHg", "P,Deviation Index = 1.5 %");

            // The exam keeps its own test type, such as TSE or TSU, while the stored data is
            // manual for all three codes.
            Assert.Equal(type, tdm.CurrentTestType);
            Assert.Equal(EyeSide.OD, tdm.CurrentEye);
            Assert.Equal(TestType.MANUAL, tdm.GetTestDataType(EyeSide.OD));
            Assert.Equal(17.2, mtd.ManualReportData.AveragePressure.Data);
            Assert.Equal("mmHg", mtd.ManualReportData.AveragePressure.Unit);
            Assert.Equal(1.5, mtd.ManualReportData.DeviationIndex.Data);
            Assert.Equal("Average Pressure  =  17.20 mmHg", mtd.ReportStrings[0]);
        }

        [Fact]
        public void PulsedReportFillsAutoData()
        {
            // The OPA line's < becomes OPERATOR_LESS_THAN. The ??.? duration is not valid but
            // keeps its text in Original. Only OS was tested, so OD has no data object at all.
            var atd = (AutoTestData)RunTestAndReport("AUT", "OS", "P,Average Pressure = 18.0 mmHg", "P,Pulses Detected = 12",
                "P,OPA < 2.5 mmHg", "P,Pulse Rate = 70 bpm", "P,Test Duration = ??.? s");

            Assert.Equal(EyeSide.OS, tdm.CurrentEye);
            Assert.Equal(TestType.AUTO, tdm.GetTestDataType(EyeSide.OS));
            Assert.Null(tdm.GetTestData(EyeSide.OD));
            Assert.Equal(18.0, atd.AutoReportData.AveragePressure.Data);
            Assert.Equal(12, atd.AutoReportData.PulsesDetected.Data);
            Assert.Equal(ParsedDataTypes.ComparisonOperator.OPERATOR_LESS_THAN, atd.AutoReportData.OPA.Operator);
            Assert.Equal(70, atd.AutoReportData.PulseRate.Data);
            Assert.False(atd.AutoReportData.TestDuration.Valid);
            Assert.Equal("??.?", atd.AutoReportData.TestDuration.Original);
        }

        [Theory]
        [InlineData("T2M", "P, P i = 10.3 mmHg--", "P, P f = 15.6 mmHg", "P, Vt i = 711 ul", "P, delta Vc = 0.2 ul", "P, P - 0 C = 13.0 mmHg", "P,Outflow Coeff =  7.0 ul/min/mmHg", "P, P f - P i = -8.8 mmHg")]
        [InlineData("TON", "P,Initial IOP = 10.3 mmHg", "P,Final IOP = 15.6 mmHg", "P,Initial Vt = 711 ul", "P,Delta Vc = 0.2 ul", "P,P - 0 C = 13.0 mmHg", "P,Outflow Coeff = 7.0 ul/min/mmHg", "P,Delta P = -8.8 mmHg")]
        [InlineData("T4M", "P, Initial IOP = 10.3 mmHg", "P, Final IOP = 15.6 mmHg", "P, Initial Vt = 711 ul", "P, Delta Vc = 0.2 ul", "P, P0 / C = 13.0", "P,Outflow coeff. =  7.0 ul/min/mmHg", "P, Delta P = -8.8 mmHg")]
        public void TonographyReportsFillTonoDataInEitherSpelling(string code, params string[] lines)
        {
            // Every spelling yields the same values, including a trailing --, a missing unit on P0
            // / C, and ul for μL. No Final Vc line arrives, so FinalVc stays null.
            var ttd = (TonoTestData)RunTestAndReport(code, "OD", lines);

            // All three codes store their data under TestType.TONO.
            Assert.Equal(TestType.TONO, tdm.GetTestDataType(EyeSide.OD));
            Assert.Equal(10.3, ttd.TonoReportData.InitialIOP.Data);
            Assert.Equal(15.6, ttd.TonoReportData.FinalIOP.Data);
            Assert.Equal(711, ttd.TonoReportData.InitialVt.Data);
            Assert.Equal("μL", ttd.TonoReportData.InitialVt.Unit);
            Assert.Equal(0.2, ttd.TonoReportData.DeltaVc.Data);
            Assert.Equal(13.0, ttd.TonoReportData.P0C.Data);
            Assert.Equal("μL/min/mmHg", ttd.TonoReportData.OutflowCoeff.Unit);
            Assert.Equal(-8.8, ttd.TonoReportData.DeltaP.Data);
            Assert.Null(ttd.TonoReportData.FinalVc);
        }

        [Fact]
        public void DottedValuesReadTheSameUnderACommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so dotted values must not be read with
            // the current culture. The parsers are also built directly to check each one on its
            // own.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var mtd = (ManualTestData)RunTestAndReport("MAN", "OD", "P,Average Pressure = 17.20 mmHg");
                Assert.Equal(17.2, mtd.ManualReportData.AveragePressure.Data);
                Assert.Equal(2.5, new AutoTypeParser("P,OPA = 2.5 mmHg").AutoReportData.OPA.Data);
                Assert.Equal(-8.8, new TonoTypeParser("P,Delta P = -8.8 mmHg").TonoReportData.DeltaP.Data);
            }
            finally
            {
                // CurrentCulture is restored even when an assertion fails, so later tests on this
                // thread are unaffected.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PointsCountOnlyDuringATestAndReportTextOnlyDuringAReport()
        {
            // No R header is sent; the T header alone makes OD the eye that report text goes to.
            tdm.ProcessReceivedData("T,1000,12/15/26,MAN,OD", DeviceState.Idle);

            // Outside Test_In_Progress an M line is unknown, and LatestTick stays at its initial
            // 0.
            Assert.Equal(ReceiveType.RX_TYPE_UNK, tdm.ProcessReceivedData("M,2000,15.5", DeviceState.Test_Complete));
            Assert.Equal(ReceiveType.RX_TYPE_UNK, tdm.ProcessReceivedData("M,2000,15.5", DeviceState.Report_In_Progress));
            Assert.Equal(0, tdm.LatestTick);

            // During a test, a P line is not stored as report data.
            tdm.ProcessReceivedData("P,Average Pressure = 17.20 mmHg", DeviceState.Test_In_Progress);
            Assert.False(tdm.DataExists(EyeSide.OD));
            Assert.Equal(ReceiveType.RX_TYPE_TEXT, tdm.ProcessReceivedData("P,Average Pressure = 17.20 mmHg", DeviceState.Report_In_Progress));
            Assert.True(tdm.DataExists(EyeSide.OD));
        }

        [Fact]
        public void ASecondReportForAnEyeReplacesItsData()
        {
            tdm.ProcessReceivedData("R,1000,12/15/26,MAN,OD", DeviceState.Idle);
            tdm.ProcessReceivedData("P,Average Pressure = 17.20 mmHg", DeviceState.Report_In_Progress);
            TestDataBase first = tdm.GetTestData(EyeSide.OD);

            // A new R header for the same eye builds a fresh data object, which stays empty until
            // its report text arrives.
            tdm.ProcessReceivedData("R,2000,12/15/26,MAN,OD", DeviceState.Report_Complete);

            Assert.NotSame(first, tdm.GetTestData(EyeSide.OD));
            Assert.False(tdm.DataExists(EyeSide.OD));
        }

        [Fact]
        public void ChangingBetweenManualAndPulsedClearsBothEyes()
        {
            RunTestAndReport("MAN", "OD", "P,Average Pressure = 17.20 mmHg");

            // Moving from MAN to AUT drops OD's data and creates OS's pulsed data as soon as the T
            // header arrives.
            tdm.ProcessReceivedData("T,1000,12/15/26,AUT,OS", DeviceState.Report_Complete);

            Assert.Null(tdm.GetTestData(EyeSide.OD));
            Assert.IsType<AutoTestData>(tdm.GetTestData(EyeSide.OS));
        }

        /// <summary>
        /// From NONE, or within the same type, no reset is needed. MANUAL to TONO_SEATED needs one,
        /// even though a TSE report fills manual data, while the moves among tonography types
        /// listed here do not.
        /// </summary>
        [Theory]
        [InlineData(TestType.NONE, TestType.AUTO, false)]
        [InlineData(TestType.MANUAL, TestType.MANUAL, false)]
        [InlineData(TestType.MANUAL, TestType.TONO_SEATED, true)]
        [InlineData(TestType.AUTO, TestType.MANUAL, true)]
        [InlineData(TestType.TONO_SEATED, TestType.TONO_2MIN, false)]
        [InlineData(TestType.TONO_4MIN, TestType.AUTO, true)]
        [InlineData(TestType.TONO, TestType.TONO_SUPINE, false)]
        public void ExamRequiresFullReset(TestType oldType, TestType newType, bool expected)
        {
            Assert.Equal(expected, tdm.ExamRequiresFullReset(oldType, newType));
        }

        [Fact]
        public void CreateFileNameJoinsIdSideTimeAndTest()
        {
            // Commas and the dot run in A,B..C become single spaces. A blank id is left out, so
            // the name starts with the eye. The middle holds a date and a six-digit time, and the
            // end is a tag for the test type.
            Assert.Matches(new Regex(@"^A B C_OD_\d{4}-\d\d-\d\d_\d{6}_ManualIOP$"), tdm.CreateFileName(TestType.MANUAL, "A,B..C", EyeSide.OD));
            Assert.Matches(new Regex(@"^OS_\d{4}-\d\d-\d\d_\d{6}_Tono_2m$"), tdm.CreateFileName(TestType.TONO_2MIN, "  ", EyeSide.OS));
        }
    }
}
