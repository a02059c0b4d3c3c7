using System.Text.RegularExpressions;

namespace DallaVel.Model.TonoTest
{
    /// <summary>
    /// Parses one "P," line of a tonography report and stores its value in TonoReportData, in the
    /// field named by the line's tag.
    /// </summary>
    public class TonoTypeParser : ReceivedPlainTextParser
    {
        public TonoReportData TonoReportData { get; set; } = new TonoReportData();

        /// <summary>
        /// The tag group repeats with '*', so any line starting "P," matches, even one with no
        /// known tag. In that case the tag is empty and the line is not verified. '?' is allowed in
        /// the value, e.g. "??.?", which TryParse rejects but the raw string keeps.
        /// </summary>
        protected override Regex PlainTextMessage => new Regex(@"^P\,\s*((?<tag>(Seated IOP|Supine IOP|Posture response|Outflow coeff.|P0 \/ C|Initial IOP|Final IOP|Initial Vt|Final Vt|Initial Vc|Final Vc|Delta Vt|Delta Vc|Delta P))\s*(?<operator>(=|<|>))\s*(?<value>[0-9?]+\.?[0-9?]*)\s*(?<unit>\S+)?)*");

        public TonoTypeParser(string msg) : base(msg)
        {
        }

        protected override void ParsePlainText(string msg)
        {
            //Strip leading "P, "
            if (msg.Length > 2)
            {
                // Only two characters are removed, so a space after the comma stays in
                // PlainTextLine. Lines of two characters or fewer leave it unchanged.
                PlainTextLine = msg.Substring(2);
            }

            Match blankMatch = BlankMessage.Match(PlainTextLine);
            if (!blankMatch.Success)
            {
                // Matched against the full message, not PlainTextLine, because the pattern is
                // anchored on the leading "P,".
                Match myMatch = PlainTextMessage.Match(msg);
                if (myMatch.Success)
                {
                    ReceiveType = ReceiveType.RX_TYPE_TEXT;

                    string valueAsString = myMatch.Groups["value"].ToString();
                    // When the value holds '?' or cannot be parsed, the flag is false and
                    // valueAsDouble is 0. The text is still passed on in pd.
                    bool valueAsDoubleOK = double.TryParse(valueAsString.ToString(), out double valueAsDouble);
                    string tag = myMatch.Groups["tag"].ToString();
                    string unit = myMatch.Groups["unit"].ToString();
                    var illuminationComparisonOperator = GetOperator(myMatch);

                    ParsedDataDouble pd = new ParsedDataDouble(valueAsDoubleOK, valueAsDouble, unit, valueAsString, illuminationComparisonOperator);
                    bool myOk = true;
                    // Tags must match the regex alternatives exactly. A tag added to the pattern
                    // without a branch here leaves DataVerified false.
                    if(tag.CompareTo("Seated IOP") == 0)
                    {
                        TonoReportData.SeatedIOP = pd;
                    }
                    else if(tag.CompareTo("Supine IOP") == 0)
                    {
                        TonoReportData.SupineIOP = pd;
                    }
                    else if (tag.CompareTo("Posture response") == 0)
                    {
                        TonoReportData.PostureResponse = pd;
                    }
                    else if (tag.CompareTo("Outflow coeff.") == 0)
                    {
                        TonoReportData.OutflowCoeff = pd;
                    }
                    else if (tag.CompareTo("P0 / C") == 0)
                    {
                        TonoReportData.P0C = pd;
                    }
                    else if (tag.CompareTo("Initial IOP") == 0)
                    {
                        TonoReportData.InitialIOP = pd;
                    }
                    else if (tag.CompareTo("Final IOP") == 0)
                    {
                        TonoReportData.FinalIOP = pd;
                    }
                    else if (tag.CompareTo("Initial Vt") == 0)
                    {
                        TonoReportData.InitialVt  = pd;
                    }
                    else if (tag.CompareTo("Final Vt") == 0)
                    {
                        TonoReportData.FinalVt = pd;
                    }
                    else if (tag.CompareTo("Initial Vc") == 0)
                    {
                        TonoReportData.InitialVc = pd;
                    }
                    else if (tag.CompareTo("Final Vc") == 0)
                    {
                        TonoReportData.FinalVc = pd;
                    }
                    else if (tag.CompareTo("Delta Vt") == 0)
                    {
                        TonoReportData.DeltaVt = pd;
                    }
                    else if (tag.CompareTo("Delta Vc") == 0)
                    {
                        TonoReportData.DeltaVc = pd;
                    }
                    else if (tag.CompareTo("Delta P") == 0)
                    {
                        TonoReportData.DeltaP = pd;
                    }
                    else
                    {
                        myOk = false;
                    }

                    DataVerified = myOk;
                }
                else
                {
                    // Reached only when the line does not start with "P,". Blank lines are skipped
                    // without logging.
                    DataLogger.WriteLine($"TonoTypeParser::ParsePlainText(), unmatched line: {msg}", true);
                }
            }
        }


    }
}
