/*
 * Base for report parsers that handle both streamed test lines and "P," report lines. Parse runs
 * the data-point and end checks first, and hands only unverified lines to the subclass's
 * ParsePlainText. The subclass supplies the pattern through PlainTextMessage. The subclass also
 * uses GetOperator to turn the operator capture into a ComparisonOperator.
 */
using System;
using System.Text.RegularExpressions;


namespace DallaVel.Model
{
    public abstract class ReceivedPlainTextParser : ReceivedDataParser
    {

        protected abstract Regex PlainTextMessage { get; }


        //**********************************************************************
        //  Properties
        //**********************************************************************

        public string PlainTextLine { get; set; } = string.Empty;


        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public ReceivedPlainTextParser(string msg) : base(msg)
        {
        }


        //**********************************************************************
        //  Methods
        //**********************************************************************

        protected override void Parse(string msg)
        {
            ParseTestData(msg);

            // A data point or end marker is verified before this check, so it never reaches the
            // report-text parser.
            if (!DataVerified)
                ParsePlainText(msg);
        }


        /// <summary>
        /// The comparison is an exact match on the operator capture; an empty capture, as when a
        /// line holds no known pair, yields OPERATOR_UNK.
        /// </summary>
        protected ParsedDataTypes.ComparisonOperator GetOperator(Match m)
        {
            string op = m.Groups["operator"].ToString();

            if (op.CompareTo("=") == 0)
                return ParsedDataTypes.ComparisonOperator.OPERATOR_EQUAL;

            if (op.CompareTo("<") == 0)
                return ParsedDataTypes.ComparisonOperator.OPERATOR_LESS_THAN;

            if (op.CompareTo(">") == 0)
                return ParsedDataTypes.ComparisonOperator.OPERATOR_GREATER_THAN;

            return ParsedDataTypes.ComparisonOperator.OPERATOR_UNK;
        }


        protected abstract void ParsePlainText(string msg);
    }
}
