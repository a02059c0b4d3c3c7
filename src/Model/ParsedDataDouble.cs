/*
 * A double value read from a report line, together with its validity, unit, comparison operator
 * and the raw value text in Original.
 */
namespace DallaVel.Model
{
    public class ParsedDataDouble : ParsedDataTypes
    {

        /// <summary>
        /// Data is 0, and Operator keeps the OPERATOR_UNK initializer from the base class.
        /// </summary>
        public ParsedDataDouble()
        {
            Valid = false;
            Unit = string.Empty;
            Original = string.Empty;
        }


        /// <summary>
        /// With a null source, Valid stays false and Operator stays UNK, but Unit and Original stay
        /// null rather than empty as in the parameterless constructor.
        /// </summary>
        public ParsedDataDouble(ParsedDataDouble pdd)
        {
            if (pdd != null)
            {
                this.Operator = pdd.Operator;
                this.Unit = pdd.Unit;
                this.Valid = pdd.Valid;
                this.Data = pdd.Data;
                this.Original = pdd.Original;
            }
        }


        public ParsedDataDouble(bool v, double d, string u, string original, ComparisonOperator o = ComparisonOperator.OPERATOR_EQUAL)
        {
            Valid = v;

            // An invalid reading keeps Data at 0, and the raw text survives only in Original.
            if (Valid)
                Data = d;

            Unit = u;

            Original = original;

            Operator = o;

            // The unit is normalised after it is stored, so "ul" is kept as "μL".
            Unit = Unit_Convert(Unit);
        }


        //**********************************************************************
        //  Properties
        //**********************************************************************

        public double Data { get; set; }
        public string Original { get; set; }

    }
}
