/*
 * Parses a device header line made of a T or R type, a tick count, a date, a test code and an
 * optional eye side, and sets ReceiveType, Ticks, TestType and EyeSide from it. Parse is called
 * from the base constructor, so the results are ready as soon as construction returns.
 * EnumTypeMapping turns each device code into a boxed TestType or EyeSide value, which is then
 * cast back to its enum. A line that does not match leaves DataVerified false and both TestType
 * and EyeSide at NONE.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using DallaVel.Model.AutoTest;
using DallaVel.Model.TonoTest;
using DallaVel.Model.ManualTest;

namespace DallaVel.Model
{
    public class DataTypeParser : ReceivedDataParserBase
    {
        //**********************************************************************
        //  Fields
        //**********************************************************************

        public static readonly Dictionary<string, Enum> EnumTypeMapping = new Dictionary<string, Enum>
        {
            // ManualTestType results
            {"MAN", TestType.MANUAL},

            // AutoTestType results
            {"AUT", TestType.AUTO},

            // TonoTestType results
            //  *NOTE* form: <test type> = <string token from device mesg>
            {"TON", TestType.TONO},
            {"T2M", TestType.TONO_2MIN},
            {"T4M", TestType.TONO_4MIN},
            {"TSE", TestType.TONO_SEATED},
            {"TSU", TestType.TONO_SUPINE},

            // EyeSide results
            {"OS", EyeSide.OS},
            {"OD", EyeSide.OD}
        };

        //**********************************************************************
        //  Properties
        //**********************************************************************

        public TestType TestType { get; set; } = TestType.NONE;
        /// <summary>
        /// Stays NONE when the header carries no side.
        /// </summary>
        public EyeSide EyeSide { get; set; } = EyeSide.NONE;


        /// <summary>
        /// The pattern is not anchored, so it can match anywhere in the line. The side group allows
        /// zero or more OD/OS repeats, so a missing side captures an empty string. For example, a
        /// line with rxtype R, test T2M and no side gives RX_TYPE_REPORT, TONO_2MIN and an empty
        /// side.
        /// </summary>
        private Regex TestOrReportMessage = new Regex(@"(?<rxtype>(T|R))\,(?<ticks>[0-9]+)\,(?<date>[0-9][0-9]\/[0-9][0-9]\/[0-9][0-9])\,(?<test>(MAN|AUT|TON|TSU|TSE|T2M|T4M))\,*(?<side>(OD|OS)*)",
                                                RegexOptions.None);

        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public DataTypeParser(string msg) : base(msg)
        {
        }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        protected override void Parse(string msg)
        {
            Match m = TestOrReportMessage.Match(msg);

            if (m.Success)
            {
                this.DataVerified = true;

                // The pattern allows only "T" or "R" here, so anything other than "T" is a report
                // header.
                if (m.Groups["rxtype"].ToString().CompareTo("T") == 0)
                {
                    this.ReceiveType = ReceiveType.RX_TYPE_TEST;
                }
                else
                {
                    this.ReceiveType = ReceiveType.RX_TYPE_REPORT;
                }


                // GetTicks gives -1 when the digit run does not fit in an int.
                this.Ticks = GetTicks(m);

                this.TestType = GetTestType(m);

                string side = m.Groups["side"].ToString();

                if (side != String.Empty)
                {
                    try
                    {
                        // A repeated side such as "ODOS" is not a key in the table. The lookup
                        // then throws, and the catch logs the error and falls back to NONE.
                        EyeSide = (EyeSide)(EnumTypeMapping[side]);
                    }
                    catch
                    {
                        DataLogger.WriteLine("DataTypeParser::Parse(), exception when casting type EyeSide.", true);
                        EyeSide = EyeSide.NONE;
                    }
                }
            }
        }

        /// <summary>
        /// Every code the pattern allows for the test group is a key in EnumTypeMapping and maps to
        /// a TestType. The empty check and the catch return NONE for anything else.
        /// </summary>
        private TestType GetTestType(Match m)
        {
            string test = m.Groups["test"].ToString();

            if(test != String.Empty)
            {
                try
                {
                    return (TestType)(EnumTypeMapping[test]);
                }
                catch
                {
                    DataLogger.WriteLine("DataTypeParser::GetTestType(), exception when casting type TestType.", true);
                    return TestType.NONE;
                }
            }
            else
            {
                return TestType.NONE;
            }
        }
    }
}
