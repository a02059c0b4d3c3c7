using System;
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

        protected override Regex PlainTextMessage { get; } = new Regex(@"^P\,\s*((?<tag>(Seated IOP|Supine IOP|Posture Response|Outflow Coeff|P - 0 C|P i|P f|Vt i|Vt f|Vc i|Vc f|delta Vt|delta Vc|P f - P i))\s*(?<operator>(=|<|>))\s*(?<value>[0-9?]+\.?[0-9?]*)\s*(?<unit>\S+)\s*)*",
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
        protected override void ParsePlainText(string msg)
        {
            // Drops the "P," prefix for the stored report line. Two characters or fewer leave
            // PlainTextLine empty.
            if (msg.Length > 2)
                this.PlainTextLine = msg.Substring(2);

            Match m = BlankMessage.Match(this.PlainTextLine);

            if (!m.Success)
            {
                // "P f" is listed before "P f - P i". On "P f - P i = …" the short tag fails at
                // the operator and the match backtracks to the long one. If several pairs share a
                // line, only the last pair matched is stored.
                m = PlainTextMessage.Match(msg);

                if (m.Success)
                {
                    this.ReceiveType = ReceiveType.RX_TYPE_TEXT;

                    string value = m.Groups["value"].ToString();

                    double d;
                    // '?' placeholders fail to parse, leaving the value invalid with the raw text
                    // kept in Original.
                    bool isDouble = double.TryParse(m.Groups["value"].ToString(), out d);

                    string tag = m.Groups["tag"].ToString();

                    string unit = m.Groups["unit"].ToString();

                    ParsedDataTypes.ComparisonOperator op = GetOperator(m);
                    // The constructor converts the unit, e.g. "ul" becomes "μL".
                    ParsedDataDouble parsedData = new ParsedDataDouble(isDouble, d, unit, value, op);

                    bool checksOut = true;

                    if (tag.CompareTo("Seated IOP") == 0)
                        this.TonoReportData.SeatedIOP = parsedData;

                    else if (tag.CompareTo("Supine IOP") == 0)
                        this.TonoReportData.SupineIOP = parsedData;

                    else if (tag.CompareTo("Posture Response") == 0)
                        this.TonoReportData.PostureResponse = parsedData;

                    else if (tag.CompareTo("Outflow Coeff") == 0)
                        this.TonoReportData.OutflowCoeff = parsedData;

                    else if (tag.CompareTo("P - 0 C") == 0)
                        this.TonoReportData.P0C = parsedData;

                    else if (tag.CompareTo("P i") == 0)
                        this.TonoReportData.InitialIOP = parsedData;

                    else if (tag.CompareTo("P f") == 0)
                        this.TonoReportData.FinalIOP = parsedData;

                    else if (tag.CompareTo("Vt i") == 0)
                        this.TonoReportData.InitialVt = parsedData;

                    else if (tag.CompareTo("Vt f") == 0)
                        this.TonoReportData.FinalVt = parsedData;

                    else if (tag.CompareTo("Vc i") == 0)
                        this.TonoReportData.InitialVc = parsedData;

                    else if (tag.CompareTo("Vc f") == 0)
                        this.TonoReportData.FinalVc = parsedData;

                    else if (tag.CompareTo("delta Vt") == 0)
                        this.TonoReportData.DeltaVt = parsedData;

                    else if (tag.CompareTo("delta Vc") == 0)
                        this.TonoReportData.DeltaVc = parsedData;

                    else if (tag.CompareTo("P f - P i") == 0)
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
                    // Lines that are neither blank nor "P," lines are logged; DataVerified stays
                    // false.
                    DataLogger.WriteLine("TonoTypeParser::ParsePlainText(), unmatched line: " + msg, true);
                }
            }
        }
    }
}
