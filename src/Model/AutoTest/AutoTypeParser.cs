/*
 * Parses one plain-text line from an automatic test, in the form "P, tag operator value unit", and
 * stores the value in the matching AutoReportData field. Blank lines are ignored and lines the
 * pattern rejects are logged. A recognised tag sets DataVerified to true and any other tag sets it
 * false. Results stay in AutoReportData until AutoTestData.SetReport merges them.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace DallaVel.Model.AutoTest
{
    public class AutoTypeParser : ReceivedPlainTextParser 
    {
        public AutoReportData AutoReportData { get; set; } = new AutoReportData();
        public AutoTypeParser(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Example: "P, OPA = 2.5 mmHg" gives tag "OPA", operator "=", value "2.5" and unit "mmHg".
        /// Because the tag group may repeat zero times, any line starting with "P," matches, with
        /// an empty tag. A new Regex is built on every access.
        /// </summary>
        protected override Regex PlainTextMessage => new Regex(@"^P\,\s*((?<tag>(Average Pressure|Deviation Index|Pulses Detected|OPA|Pulse Rate|Test Duration))\s*(?<operator>(=|<|>))\s*(?<value>[0-9?]+\.?[0-9?]*)\s*(?<unit>\S+)?)*");

        protected override void ParsePlainText(string msg)
        {
            //Strip leading "P, "
            if (msg.Length > 2)
            {
                // The blank check uses this stripped text, but the pattern below is matched
                // against the full msg because it requires the leading "P,".
                PlainTextLine = msg.Substring(2);
            }

            Match blankMatch = BlankMessage.Match(PlainTextLine);
            if (!blankMatch.Success)
            {
                Match match = PlainTextMessage.Match(msg);
                if (match.Success)
                {
                    ReceiveType = ReceiveType.RX_TYPE_TEXT;

                    string valueAsString = match.Groups["value"].ToString();
                    // A non-numeric value such as "??.?" leaves isDouble false and valueAsDouble
                    // 0; the raw text is still passed to the double fields.
                    bool isDouble = double.TryParse(valueAsString, NumberStyles.Float, CultureInfo.InvariantCulture, out double valueAsDouble);
                    string tag = match.Groups["tag"].ToString();
                    string unit = match.Groups["unit"].ToString();
                    var comparisonOperator = GetOperator(match);

                    bool checksOut = true;
                    if(tag.CompareTo("Average Pressure") == 0)
                    {
                        AutoReportData.AveragePressure = new ParsedDataDouble(isDouble, valueAsDouble, unit, valueAsString, comparisonOperator);
                    }
                    else if(tag.CompareTo("Deviation Index") == 0)
                    {
                        AutoReportData.DeviationIndex = new ParsedDataDouble(isDouble, valueAsDouble, unit, valueAsString, comparisonOperator);
                    }
                    else if (tag.CompareTo("Pulses Detected") == 0)
                    {
                        // Convert.ToInt32 rounds to the nearest integer with halves to even, so
                        // 72.5 becomes 72, and the raw text is not passed on.
                        AutoReportData.PulsesDetected = new ParsedDataInt(isDouble, System.Convert.ToInt32(valueAsDouble), unit, comparisonOperator);
                    }
                    else if (tag.CompareTo("OPA") == 0)
                    {
                        AutoReportData.OPA = new ParsedDataDouble(isDouble, valueAsDouble, unit, valueAsString, comparisonOperator);
                    }
                    else if (tag.CompareTo("Pulse Rate") == 0)
                    {
                        AutoReportData.PulseRate = new ParsedDataDouble(isDouble, valueAsDouble, unit, valueAsString, comparisonOperator);
                    }
                    else if (tag.CompareTo("Test Duration") == 0)
                    {
                        AutoReportData.TestDuration = new ParsedDataDouble(isDouble, valueAsDouble, unit, valueAsString, comparisonOperator);
                    }
                    else
                    {
                        // Also reached by a zero-repetition match with an empty tag, so that line
                        // is marked unverified even though ReceiveType is already TEXT.
                        checksOut = false;
                    }

                    DataVerified = checksOut;

                }
                else
                {
                    DataLogger.WriteLine($"AutoTypeParser::ParsePlainText(), unmatched line: {msg}", true);
                }
            }
        }

    }
}
