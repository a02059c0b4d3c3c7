/*
 * Parses a manual-test report line that starts with "P," and names Average Pressure or Deviation
 * Index with an operator, a number and a unit. The value is stored in ManualReportData. The
 * inherited Parse first tries the data-point and end patterns, and ParsePlainText runs only when
 * neither verified the line. A recognised line is marked RX_TYPE_TEXT, and PlainTextLine keeps the
 * text after the prefix so the caller can append it to the report.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DallaVel.Model
{
    public class ManualTypeParser : ReceivedPlainTextParser
    {
        //**********************************************************************
        //  Fields
        //**********************************************************************

        protected override Regex PlainTextMessage { get; } = new Regex(@"^P\,\s*((?<tag>(Average Pressure|Deviation Index))\s*(?<operator>(=|<|>))\s*(?<value>[0-9?]+\.?[0-9?]*)\s*(?<unit>\S+)\s*)*",
                                                                        RegexOptions.None);

        //**********************************************************************
        //  Properties
        //**********************************************************************

        public ManualReportData ManualReportData { get; set; } = new ManualReportData();

        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public ManualTypeParser(string msg) : base(msg)
        {
        }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        //input: ex. P,Average Pressure  =  17.20 mmHg ...
        protected override void ParsePlainText(string msg)
        {
            // Two characters are removed, so a space after the comma stays. A message of two
            // characters or fewer leaves PlainTextLine empty; "^\s+$" does not match an empty
            // string, so such a message still goes on to the full pattern.
            if (msg.Length > 2)
                this.PlainTextLine = msg.Substring(2);

            // A line that is only whitespace after the prefix is skipped without logging, leaving
            // DataVerified false.
            Match m = BlankMessage.Match(this.PlainTextLine);

            if (!m.Success)
            {
                // Matched against the full message because the pattern is anchored on "P,". The
                // pair group repeats with '*', so any line starting "P," matches even with no
                // known pair, and the tag then comes out empty. When a line holds several pairs,
                // only the last pair captured is used.
                m = PlainTextMessage.Match(msg);

                if (m.Success)
                {
                    this.ReceiveType = ReceiveType.RX_TYPE_TEXT;

                    string value = m.Groups["value"].ToString();

                    double d;
                    // The device writes a decimal point whatever the culture. A value containing '?'
                    // fails to parse. It is then kept invalid, with the raw text in Original.
                    bool isDouble = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);

                    string tag = m.Groups["tag"].ToString();

                    string unit = m.Groups["unit"].ToString();

                    ParsedDataTypes.ComparisonOperator op = GetOperator(m);
                    // When parsing fails, d is 0 and Data stays 0, and the unit is normalised
                    // inside the constructor.
                    ParsedDataDouble parsedData = new ParsedDataDouble(isDouble, d, unit, value, op);

                    bool checksOut = true;

                    if (tag.CompareTo("Average Pressure") == 0)
                        this.ManualReportData.AveragePressure = parsedData;

                    else if (tag.CompareTo("Deviation Index") == 0)
                        this.ManualReportData.DeviationIndex = parsedData;

                    else
                    {
                        checksOut = false;
                    }

                    // For example, "P,Average Pressure = 17.20 mmHg" gives tag Average Pressure,
                    // OPERATOR_EQUAL, 17.2 and "mmHg", and is verified. "P, foo" matches with an
                    // empty tag and ends unverified.
                    this.DataVerified = checksOut;
                }
                else
                {
                    // Reached only for lines that do not start with "P,".
                    DataLogger.WriteLine("ManualTypeParser::ParsePlainText(), unmatched line: " + msg, true);
                }
            }
        }
    }
}
