/*
 * Keeps the current exam's test data per eye (OD and OS) and routes each received device line to a
 * parser. ProcessReceivedData first tries DataTypeParser for a T or R header. A test header resets
 * the exam when the test family changes, then creates a data object for the named eye and type,
 * which also sets CurrentEye and CurrentTestType. Any other line is parsed with the parser class
 * that matches CurrentTestType, and deviceState decides its use: data points update LatestTick and
 * LatestIop, and report lines are appended to the current eye and merged through
 * ITestData.SetReport. The export methods write one eye's data to a PDF or CSV file named by
 * CreateFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;

using SciChart.Charting.Model.DataSeries;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

using DallaVel.Model.AutoTest;
using DallaVel.Model.TonoTest;
using DallaVel.Model.ManualTest;
using DallaVel.Settings;
using DallaVel.ViewModel;


namespace DallaVel.Model
{
    public class TestDataManager
    {
        /// <summary>
        /// Set by InstantiateNewTestData; it picks which eye's data object receives report lines.
        /// </summary>
        public EyeSide CurrentEye;
        /// <summary>
        /// Picks the parser class for every line that is not a T or R header.
        /// </summary>
        public TestType CurrentTestType;


        //**********************************************************************
        //  Properties
        //**********************************************************************

        public TestDataBase CurrentTestData_OD { get; private set; }
        public TestDataBase CurrentTestData_OS { get; private set; }
        /// <summary>
        /// Updated only from verified data points while a test is in progress.
        /// </summary>
        public double LatestIop { get; set; }
        public int LatestTick { get; set; }

        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public TestDataManager()
        {
            CurrentTestData_OD = null;
            CurrentTestData_OS = null;
        }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        public void ClearExam()
        {
            // Drops both eyes' data, so a later report header for the current eye gets a fresh
            // object.
            CurrentTestData_OD = null;
            CurrentTestData_OS = null;
            CurrentEye = EyeSide.NONE;
            CurrentTestType = TestType.NONE;
        }


        /// <summary>
        /// Any eye other than OD or OS, including NONE, gives null.
        /// </summary>
        public TestDataBase GetTestData(EyeSide eye)
        {
            if (eye == EyeSide.OD)
                return CurrentTestData_OD;
            else if (eye == EyeSide.OS)
                return CurrentTestData_OS;
            else
                return null;
        }


        /// <summary>
        /// Maps the stored class back to a test family. TONO_SEATED and TONO_SUPINE are stored as
        /// ManualTestData and therefore report MANUAL. TONO_2MIN and TONO_4MIN report TONO. An
        /// empty slot gives NONE.
        /// </summary>
        public TestType GetTestDataType(EyeSide eye)
        {
            TestType result = TestType.NONE;
            TestDataBase tdb;

            tdb = GetTestData(eye);
            
            if (tdb is ManualTestData)
                result = TestType.MANUAL;
            else if (tdb is AutoTestData)
                result = TestType.AUTO;
            else if (tdb is TonoTestData)
                result = TestType.TONO;

            return result;
        }


        /// <summary>
        /// CurrentEye and CurrentTestType are updated even when nothing is stored.
        /// </summary>
        public void InstantiateNewTestData(EyeSide eye, TestType type)
        {
            CurrentEye = eye;
            CurrentTestType = type;

            TestDataBase newTestData = null;

            // A type not listed here, such as NONE, leaves newTestData null, which then clears the
            // eye's slot. TonoTestData keeps the exact tono variant.
            switch (type)
            {
                case TestType.MANUAL:
                case TestType.TONO_SEATED:
                case TestType.TONO_SUPINE:
                    newTestData = new ManualTestData();
                    break;

                case TestType.AUTO:
                    newTestData = new AutoTestData();
                    break;

                case TestType.TONO:
                case TestType.TONO_2MIN:
                case TestType.TONO_4MIN:
                    newTestData = new TonoTestData(type);
                    break;

            }

            // An eye of NONE stores nothing.
            if (eye == EyeSide.OD)
                CurrentTestData_OD = newTestData;
            else if (eye == EyeSide.OS)
                CurrentTestData_OS = newTestData;
        }


        public bool TestDataExists()
        {
            // True if either eye has a non-empty series or any report line.
            if ((CurrentTestData_OD != null) && (CurrentTestData_OD.DataExists() || CurrentTestData_OD.ReportExists()))
                return true;

            if ((CurrentTestData_OS != null) && (CurrentTestData_OS.DataExists() || CurrentTestData_OS.ReportExists()))
                return true;

            return false;
        }


        public bool DataExists(EyeSide eye)
        {
            bool result = false;
            TestDataBase tdb = GetTestData(eye);

            if (tdb != null)
                result = (tdb.DataExists() || tdb.ReportExists());

            return result;
        }


        /// <summary>
        /// patientId must not be null, since Trim is called on it. The trimmed copy is used only to
        /// test for emptiness, and the replacement runs on the untrimmed id. Each run of characters
        /// outside letters, digits, '_' and '-' becomes one space, so "A.B 7" gives "A B 7". The
        /// full name is then, for example, "A B 7_OD_" plus the timestamp, an underscore and
        /// "ManualIOP". A type without a case here, such as NONE, adds no suffix after the final
        /// underscore.
        /// </summary>
        public string CreateFileName(TestType testType, string patientId, EyeSide side)
        {
            string result = String.Empty;
            string strippedPatientId = patientId.Trim();

            //patient id
            if (strippedPatientId != String.Empty)
            {
                strippedPatientId = Regex.Replace(patientId, @"[^a-zA-Z0-9_-]+", " ");
                result += strippedPatientId;
                result += "_";
            }


            //eye side
            result += side.ToString();
            result += "_";

            //date & time
            result += DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            result += "_";

            //test type
            switch (testType)
            {
                case TestType.MANUAL:   result += "ManualIOP";   break;
                case TestType.AUTO:   result += "PulsedIOP";    break;

                case TestType.TONO_SEATED:      result += "Tono_Seated"; break;
                case TestType.TONO_SUPINE:      result += "Tono_Supine"; break;

                case TestType.TONO_2MIN:        result += "Tono_2m"; break;
                case TestType.TONO_4MIN:        result += "Tono_4m"; break;

                case TestType.TONO: result += "Tono"; break;
            }


            return result;
        }


        /// <summary>
        /// Writes the eye's report lines to one PDF page, one line per 16 points from the top, in
        /// 12-point Verdana. A side without data writes nothing.
        /// </summary>
        public void ExportData_PDF(SettingsManager settingsManager, TestType testType, string patientId, EyeSide side)
        {
            TestDataBase tdb = GetTestData(side);
            if(tdb == null)
                return;

            List<string> rs = tdb.ReportStrings;

            PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
            PdfPage page = document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);

            int offset = 20;
            double x = 20.0;


            foreach (string s in rs)
            {
                string t = s;

                // Measure the size of the string
                XFont font = new XFont("Verdana", 12, XFontStyle.Regular);
                XSize xs = gfx.MeasureString(t, font);

                // A line containing "Pneumatonometer" is replaced by a fixed bold heading and
                // moved 2 points lower.
                if (t.Contains("Pneumatonometer"))
                {
                    t = "  Garvanor Model 30 Pneumatonometer";
                    font = new XFont("Verdana", 12, XFontStyle.Bold);
                    xs = gfx.MeasureString(t, font);
                    offset += 2;
                }
                else if (t.Contains("Patient Name:"))
                {
                    // The stored name line is replaced by the given patientId, with commas turned
                    // into spaces.
                    t = "Patient Name: " + patientId.Replace(",", " ");
                }

                // This might exceed the width of the page if height is small.
                while (xs.Width > page.Width - x && t.Length > 0)
                {
                    // Shorten the text sample until it fits in page.
                    t = t.Remove(t.Length - 1, 1);
                    xs = gfx.MeasureString(t, font);
                }

                // The text is drawn 20 points from the left edge, and the rectangle's height comes
                // from the measured (possibly shortened) text.
                XRect xr = new XRect(x, offset, page.Width, xs.Height);
                gfx.DrawString(t, font, XBrushes.Black, xr, XStringFormats.TopLeft);

                offset += 16;
            }
            

            // The file goes into UserSettings.DataFolder. Unlike the CSV export, no exception from
            // Save is caught here.
            string fileName = settingsManager.UserSettings.DataFolder + "\\" + CreateFileName(testType, patientId, side) + ".pdf";
            document.Save(fileName);
        }


        /// <summary>
        /// Writes one row per series point: time, IOP, and the report line with the same index.
        /// Data that has only report lines is not exported.
        /// </summary>
        public void ExportData_CSV(SettingsManager settingsManager, TestType testType, string patientId, EyeSide side)
        {
            TestDataBase tdb = GetTestData(side);

            if (tdb == null)
            {
                DataLogger.WriteLine("TestDataManager::ExportData(), no data to export.", true);
                return;
            }

            if (!tdb.DataExists())
            {
                DataLogger.WriteLine("TestDataManager::ExportData(), no data exists to export. Side = " + side.ToString() + ", testType = " + testType.ToString(), true);
                return;
            }

            // The side is OD or OS here, because GetTestData returned non-null.
            string sideString = "OD";
            if (side == EyeSide.OS)
                sideString = "OS";

            string fileName = CreateFileName(testType,patientId,side) + ".csv";

            try
            {
                // FileMode.Create replaces an existing file of the same name. Errors while opening
                // or writing are logged and shown in a message box.
                using (StreamWriter sw = new StreamWriter(new FileStream(settingsManager.UserSettings.DataFolder + "/" + fileName, FileMode.Create, FileAccess.Write)))
                {
                    string line = string.Empty;
                    line += sideString + " Time (s)," + sideString + " IOP (mmHg)";

                    IList<double> times = tdb.GetElapsedTimeValues();
                    IList<double> iops = tdb.GetIopValues();

                    if (times == null || iops == null)
                    {
                        DataLogger.WriteLine("TestDataManager::ExportData(), missing "+sideString+" data.", true);
                        return;
                    }

                    int dataCount = tdb.GetDataCount();

                    line += ",Report (" + sideString + ")";

                    sw.WriteLine(line);

                    for (int i = 0; i < dataCount; ++i)
                    {
                        line = times[i].ToString() + "," + iops[i].ToString();

                        if (i < tdb.ReportStrings.Count)
                        {
                            string reportLine = tdb.ReportStrings[i];

                            if (reportLine.Contains("Patient Name:"))
                            {
                                reportLine = "Patient Name:  " + patientId.Replace(",", " ");
                            }

                            line += "," + reportLine;
                        }

                        sw.WriteLine(line);
                    }
                }
            }
            catch(Exception e)
            {
                DataLogger.WriteLine("TestDataManager::ExportData(), Cannot open file: " + fileName + ". Exception Message: " + e.Message, true);

                MessageBox.Show("Cannot open file: " + fileName + ". Exception Message: " + e.Message, "File Error", MessageBoxButton.OK);
            }
        }


        public DataLimits GetTestDataLimits(EyeSide side)
        {
            // The eye must have a data object, since a null from GetTestData is dereferenced here.
            return GetTestData(side).GetDataLimits();
        }


        public IDataSeries<double, double> GetTestDataSeries(EyeSide side)
        {
            // The eye must have a data object with a series, since GetChartData returns null when
            // there is no series and its result is cloned.
            return GetTestData(side).GetChartData().Clone();
        }


        /// <summary>
        /// Returns the ReceiveType of a recognised line, or RX_TYPE_UNK when nothing matched.
        /// </summary>
        public ReceiveType ProcessReceivedData(string msg, DeviceState deviceState)
        {
            ReceiveType result = ReceiveType.RX_TYPE_UNK;
            DataTypeParser dtp = new DataTypeParser(msg);

            if (dtp.DataVerified)
            {
                result = dtp.ReceiveType;

                if (result == ReceiveType.RX_TYPE_TEST)
                {
                    // For example, a current AUTO followed by a TONO header clears both eyes. A
                    // current TONO_SEATED followed by TONO_4MIN does not clear them, so the other
                    // eye's tono data stays.
                    if (ExamRequiresFullReset(CurrentTestType, dtp.TestType))
                    {
                        this.ClearExam();
                    }

                    // Replaces the named eye's slot even if it already held data.
                    this.InstantiateNewTestData(dtp.EyeSide, dtp.TestType);
                }
                else if (result == ReceiveType.RX_TYPE_REPORT)
                {
                    if (ExamRequiresFullReset(this.CurrentTestType, dtp.TestType))
                    {
                        this.ClearExam();
                    }

                    // Uses CurrentEye from the last test header, not the report header's side. A
                    // new object is made only if none exists or it already holds report lines, so
                    // a report that follows its test is attached to that test's series.
                    TestDataBase tdb = this.GetTestData(CurrentEye);

                    if (tdb == null || tdb.ReportExists())
                        this.InstantiateNewTestData(dtp.EyeSide, dtp.TestType);
                }
            }
            else
            {
                ReceivedDataParserBase rdpb;

                // This mapping follows the data class chosen in InstantiateNewTestData.
                // TonoTestData.SetReport casts to TonoTypeParser, so TONO and the 2-minute and
                // 4-minute tests must get that parser.
                if (CurrentTestType == TestType.MANUAL || CurrentTestType == TestType.TONO_SEATED || CurrentTestType == TestType.TONO_SUPINE)
                    rdpb = new ManualTypeParser(msg);

                else if (CurrentTestType == TestType.AUTO)
                    rdpb = new AutoTypeParser(msg);

                else if (CurrentTestType == TestType.TONO || CurrentTestType == TestType.TONO_2MIN || CurrentTestType == TestType.TONO_4MIN)
                    rdpb = new TonoTypeParser(msg);

                else
                {
                    rdpb = null;

                    // With no test selected and the device idle, a line that is neither a data
                    // point nor an end marker is logged.
                    if (CurrentTestType == TestType.NONE)
                    {
                        if (deviceState == DeviceState.Idle)
                        {
                            ReceivedDataParser rdp = new ReceivedDataParser(msg);

                            if (!rdp.DataVerified)
                            {
                                DataLogger.WriteLine("TestDataManager::ProcessReceivedData, Expecting test(T) message; received line = " + msg, true);
                            }
                        }
                    }
                }


                // Only verified lines count. A verified report line returns RX_TYPE_TEXT here
                // without being stored.
                if (deviceState == DeviceState.Test_In_Progress)
                {
                    if ((rdpb != null) && rdpb.DataVerified)
                    {
                        result = rdpb.ReceiveType;

                        if (result == ReceiveType.RX_TYPE_DATA)
                        {
                            ReceivedDataParser rdp = (ReceivedDataParser)rdpb;

                            LatestTick = rdp.Ticks;

                            LatestIop = rdp.IOP;
                        }
                    }
                }
                else if (deviceState == DeviceState.Report_In_Progress)
                {
                    // A null rdpb casts to null and is checked next.
                    ReceivedPlainTextParser rptp = (ReceivedPlainTextParser)rdpb;

                    if (rptp != null)
                    {
                        // Blank lines never get RX_TYPE_TEXT, so they are not appended.
                        if (rptp.ReceiveType == ReceiveType.RX_TYPE_TEXT)
                        {
                            if (GetTestData(CurrentEye) != null)
                                GetTestData(CurrentEye).AddToReport(rptp.PlainTextLine);

                            if (rptp.DataVerified)
                            {
                                result = rptp.ReceiveType;

                                // For TonoTestData, SetReport merges only the non-null values this
                                // line carried into the existing ones.
                                if (GetTestData(CurrentEye) is ITestData)
                                    (GetTestData(CurrentEye) as ITestData).SetReport(rdpb);
                            }
                        }
                        else if (rptp.ReceiveType == ReceiveType.RX_TYPE_END)
                        {
                            // In report state, the end marker is passed back as RX_TYPE_END.
                            result = rptp.ReceiveType;
                        }
                    }
                }
            }

            return result;
        }


        public void SaveChartData(IDataSeries<double,double> chartData, EyeSide eye)
        {
            // Does nothing when the eye has no data object, including for NONE.
            TestDataBase tdb = GetTestData(eye);

            if (tdb != null)
                tdb.SetChartData(chartData);
        }


        /// <summary>
        /// MANUAL and AUTO reset on any change of type. Every tono variant resets only when the new
        /// type is MANUAL or AUTO, and NONE never resets. For example, MANUAL to MANUAL gives
        /// false, MANUAL to TONO gives true, and TONO_2MIN to TONO gives false.
        /// </summary>
        public bool ExamRequiresFullReset(TestType oldType, TestType newType)
        {
            bool result = false;

            switch(oldType)
            {
                case TestType.NONE:             result = false; break;

                case TestType.MANUAL:           result = (oldType != newType);  break;
                case TestType.AUTO:             result = (oldType != newType);  break;

                case TestType.TONO_SEATED:      result = ((newType == TestType.MANUAL) || (newType == TestType.AUTO)); break;
                case TestType.TONO_SUPINE:      result = ((newType == TestType.MANUAL) || (newType == TestType.AUTO)); break;

                case TestType.TONO_2MIN:        result = ((newType == TestType.MANUAL) || (newType == TestType.AUTO)); break;
                case TestType.TONO_4MIN:        result = ((newType == TestType.MANUAL) || (newType == TestType.AUTO)); break;

                case TestType.TONO:             result = ((newType == TestType.MANUAL) || (newType == TestType.AUTO)); break;

                default:                        result = false;     break;
            }

            return result;
        }
    }
}
