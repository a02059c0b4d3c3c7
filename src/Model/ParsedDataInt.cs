/*
 * Integer counterpart of ParsedDataDouble: the same three kinds of constructor, but no Original
 * text.
 */
namespace DallaVel.Model
{
    public class ParsedDataInt : ParsedDataTypes
    {

        public ParsedDataInt()
        {
            Valid = false;
            Unit = string.Empty;
        }


        /// <summary>
        /// With a null source, Unit stays null and Valid stays false.
        /// </summary>
        public ParsedDataInt(ParsedDataInt pdi)
        {
            if (pdi != null)
            {
                this.Data = pdi.Data;
                this.Operator = pdi.Operator;
                this.Unit = pdi.Unit;
                this.Valid = pdi.Valid;
            }
        }


        public ParsedDataInt(bool v, int i, string u, ComparisonOperator o = ComparisonOperator.OPERATOR_EQUAL)
        {
            Valid = v;

            // An invalid reading keeps Data at 0.
            if (Valid)
                Data = i;

            Unit = u;
            Operator = o;

            // The unit is normalised after it is stored; for example, "ul/min/mmHg" becomes
            // "μL/min/mmHg".
            Unit = Unit_Convert(Unit);
        }


        //**********************************************************************
        //  Properties
        //**********************************************************************

        public int Data { get; set; }

    }
}
