/*
 * Base for parsed report values. It holds the validity flag, the unit and the comparison operator,
 * and Unit_Convert rewrites the device's plain "ul" spellings with the micro sign.
 */
namespace DallaVel.Model
{
    public class ParsedDataTypes
    {
        /// <summary>
        /// OPERATOR_UNK is the initial value and is what GetOperator returns for anything other
        /// than "=", "&lt;" or "&gt;".
        /// </summary>
        public enum ComparisonOperator { OPERATOR_UNK, OPERATOR_EQUAL, OPERATOR_LESS_THAN, OPERATOR_GREATER_THAN };


        //**********************************************************************
        //  Properties
        //**********************************************************************

        public bool Valid { get; set; } = false;

        public string Unit { get; set; }

        public ComparisonOperator Operator { get; set; } = ComparisonOperator.OPERATOR_UNK;


        //**********************************************************************
        //  Methods
        //**********************************************************************

        public string Unit_Convert(string unit)
        {
            // Only exact, case-sensitive matches are rewritten, so "UL" or "ul/mmHg/min" pass
            // through unchanged, and a null unit returns null.
            string result = unit;

            if (unit == "ul")
            {
                result = "μL";
            }
            else if (unit == "ul/min/mmHg")
            {
                result = "μL/min/mmHg";
            }

            return result;
        }
    }
}
