/*
 * Parses the lines streamed during a test: data points of the form M, ticks, IOP, and the end
 * marker of the form ".", ticks, date. Parse runs from the base constructor. ParsePlainText-based
 * subclasses reuse ParseTestData before they try report text. Either match sets ReceiveType, Ticks
 * and DataVerified, and any other line leaves DataVerified false.
 */
using System.Globalization;
using System.Text.RegularExpressions;


namespace DallaVel.Model
{
    public class ReceivedDataParser : ReceivedDataParserBase
    {
        //**********************************************************************
        //  Fields
        //**********************************************************************

        protected Regex DataPointMessage = new Regex(@"^(?<rxtype>(M))\,(?<ticks>[0-9]+)\,(?<iop>-?[0-9]*(?:\.[0-9]*))",
                                                      RegexOptions.None);

        /// <summary>
        /// Anchored at the start; the date is checked only for shape and is not stored.
        /// </summary>
        protected Regex EndMessage = new Regex(@"^\.\,(?<ticks>[0-9]+)\,(?<date>[0-9][0-9]\/[0-9][0-9]\/[0-9][0-9])",
                                                RegexOptions.None);


        //**********************************************************************
        //  Properties
        //**********************************************************************

        public double IOP { get; set; }


        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public ReceivedDataParser(string msg) : base(msg)
        {
        }


        //**********************************************************************
        //  Methods
        //**********************************************************************

        protected override void Parse(string msg)
        {
            ParseTestData(msg);
        }


        protected void ParseTestData(string msg)
        {
            // The IOP part needs a decimal point, so "M,10,17" does not match, while "M,10,17."
            // and "M,10,.5" do.
            Match m = DataPointMessage.Match(msg);

            if (m.Success)
            {
                ReceiveType = ReceiveType.RX_TYPE_DATA;

                Ticks = GetTicks(m);

                double iop;
                // Text such as "." or "-." matches the pattern but fails TryParse, so IOP stays 0
                // while the line is still verified.
                if (double.TryParse(m.Groups["iop"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out iop))
                    this.IOP = iop;

                this.DataVerified = true;
                // Returning here keeps the end-marker check from running once a data point
                // matched.
                return;
            }

            m = EndMessage.Match(msg);

            if (m.Success)
            {
                ReceiveType = ReceiveType.RX_TYPE_END;

                Ticks = GetTicks(m);

                this.DataVerified = true;
            }
        }
    }
}
