using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DallaVel.Model.TonoTest
{
    /// <summary>
    /// Parses posture and outflow report lines: "P," followed by one of the listed tags, an
    /// operator, a value and a unit.
    /// </summary>
    public class TonoTypeParser : ReceivedPlainTextParser
    {
        //**********************************************************************
        //  Fields
        //**********************************************************************

        /// <summary>
        /// The device has written the tags in two spellings, e.g. "P i" and "Initial IOP"; both
        /// are listed, and the unit is optional. The tag group repeats with '*', so any line
        /// starting "P," matches, even one with no known tag. In that case the tag is empty and the
        /// line is not verified. '?' is allowed in the value, e.g. "??.?", which TryParse rejects
        /// but the raw string keeps. A leading '-' is allowed, since the differences such as
        /// "P f - P i" can be negative.
        /// </summary>
        protected override Regex PlainTextMessage { get; } = new Regex(@"^P\,\s*((?<tag>(Seated IOP|Supine IOP|Posture Response|Posture response|Outflow Coeff|Outflow coeff.|P - 0 C|P0 / C|P i|Initial IOP|P f|Final IOP|Vt i|Initial Vt|Vt f|Final Vt|Vc i|Initial Vc|Vc f|Final Vc|delta Vt|Delta Vt|delta Vc|Delta Vc|P f - P i|Delta P))\s*(?<operator>(=|<|>))\s*(?<value>-?[0-9?]+\.?[0-9?]*)\s*(?<unit>\S+)?\s*)*",
                                                                        RegexOptions.None);  //*NOTE* FORM: #/# can cause parsing to fail in the plain text string

        //**********************************************************************
        //  Properties
        //**********************************************************************

        public TonoReportData TonoReportData { get; set; } = new TonoReportData();

        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public TonoTypeParser(string msg) : base(msg)
        {
        }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        //input: ex. P,Seated IOP = 12.8 mmHg Supine IOP = 13.2 mmHg Posture Response = --.- mmHg/min Outflow Coeff =  7.0 μL/mmHg/min
        //input: ex. P, P - 0 C = 13.0 mmHg
        //           P, P i = 10.3 mmHg--  *NOTE* space btwn.'mmHg' and '--' intentionally missing; this is from prototype data
        //           P, P f = 15.6 mmHg
        //           P, Vt i = 711 μL
        //           P, Vt f = 712 μL
        //           P, Vc i = 15.1 μL
        //           P, Vc f = 15.3 μL
        //           P, delta Vt = 1.0 μL
        //           P, delta Vc = 0.2 μL
        //           P, P f - P i = -8.8 mmHg
        //input: ex. P, Initial IOP = 10.3 mmHg, P, Delta P = -8.8 mmHg, P, P0 / C = 13.0 mmHg (the other spelling)
        protected override void ParsePlainText(string msg)
        {
            // Drops the "P," prefix for the stored report line; only two characters are removed, so
            // a space after the comma stays. Two characters or fewer leave PlainTextLine empty.
            if (msg.Length > 2)
                this.PlainTextLine = msg.Substring(2);

            Match m = BlankMessage.Match(this.PlainTextLine);

            if (!m.Success)
            {
                // Matched against the full message, not PlainTextLine, because the pattern is
                // anchored on the leading "P,". "P f" is listed before "P f - P i". On
                // "P f - P i = …" the short tag fails at the operator and the match backtracks to
                // the long one. If several pairs share a line, only the last pair matched is stored.
                m = PlainTextMessage.Match(msg);

                if (m.Success)
                {
                    this.ReceiveType = ReceiveType.RX_TYPE_TEXT;

                    string value = m.Groups["value"].ToString();

                    double d;
                    // '?' placeholders fail to parse, leaving the value invalid (d is 0) with the raw
                    // text kept in Original.
                    bool isDouble = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);

                    string tag = m.Groups["tag"].ToString();

                    string unit = m.Groups["unit"].ToString();

                    ParsedDataTypes.ComparisonOperator op = GetOperator(m);
                    // The constructor converts the unit, e.g. "ul" becomes "μL".
                    ParsedDataDouble parsedData = new ParsedDataDouble(isDouble, d, unit, value, op);

                    bool checksOut = true;

                    // Tags must match the regex alternatives exactly. A tag added to the pattern
                    // without a branch here leaves DataVerified false.
                    if (tag.CompareTo("Seated IOP") == 0)
                        this.TonoReportData.SeatedIOP = parsedData;

                    else if (tag.CompareTo("Supine IOP") == 0)
                        this.TonoReportData.SupineIOP = parsedData;

                    else if (tag.CompareTo("Posture Response") == 0 || tag.CompareTo("Posture response") == 0)
                        this.TonoReportData.PostureResponse = parsedData;

                    else if (tag.CompareTo("Outflow Coeff") == 0 || tag.CompareTo("Outflow coeff.") == 0)
                        this.TonoReportData.OutflowCoeff = parsedData;

                    else if (tag.CompareTo("P - 0 C") == 0 || tag.CompareTo("P0 / C") == 0)
                        this.TonoReportData.P0C = parsedData;

                    else if (tag.CompareTo("P i") == 0 || tag.CompareTo("Initial IOP") == 0)
                        this.TonoReportData.InitialIOP = parsedData;

                    else if (tag.CompareTo("P f") == 0 || tag.CompareTo("Final IOP") == 0)
                        this.TonoReportData.FinalIOP = parsedData;

                    else if (tag.CompareTo("Vt i") == 0 || tag.CompareTo("Initial Vt") == 0)
                        this.TonoReportData.InitialVt = parsedData;

                    else if (tag.CompareTo("Vt f") == 0 || tag.CompareTo("Final Vt") == 0)
                        this.TonoReportData.FinalVt = parsedData;

                    else if (tag.CompareTo("Vc i") == 0 || tag.CompareTo("Initial Vc") == 0)
                        this.TonoReportData.InitialVc = parsedData;

                    else if (tag.CompareTo("Vc f") == 0 || tag.CompareTo("Final Vc") == 0)
                        this.TonoReportData.FinalVc = parsedData;

                    else if (tag.CompareTo("delta Vt") == 0 || tag.CompareTo("Delta Vt") == 0)
                        this.TonoReportData.DeltaVt = parsedData;

                    else if (tag.CompareTo("delta Vc") == 0 || tag.CompareTo("Delta Vc") == 0)
                        this.TonoReportData.DeltaVc = parsedData;

                    else if (tag.CompareTo("P f - P i") == 0 || tag.CompareTo("Delta P") == 0)
                        this.TonoReportData.DeltaP = parsedData;

                    else
                    {
                        // A bare "P," line ends up here with an empty tag. It stays unverified, so
                        // it is shown in the report but not stored.
                        checksOut = false;
                    }

                    this.DataVerified = checksOut;
                }
                else
                {
                    // Reached only when the line does not start with "P,". Blank lines are skipped
                    // without logging, and DataVerified stays false.
                    DataLogger.WriteLine("TonoTypeParser::ParsePlainText(), unmatched line: " + msg, true);
                }
            }
        }
    }
}
