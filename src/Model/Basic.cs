namespace DallaVel.Model
{
    //From Owner's Manual, p. 8
    public enum EyeSide
    {
        /// <summary>
        /// OD is the right eye and OS the left.
        /// </summary>
        NONE,
        OD,
        OS,
    }

    public enum ReceiveType
    {
        RX_TYPE_UNK,
        RX_TYPE_TEST,
        RX_TYPE_END,
        RX_TYPE_DATA,
        RX_TYPE_REPORT,
        RX_TYPE_TEXT,
    }

    public interface ITestData
    {
       void SetReport(ReceivedDataParserBase rdpb);
    }

    /// <summary>
    /// Later members follow on from MANUAL = 1, so AUTO is 2 and TONO_SUPINE is 7. Inserting a
    /// member renumbers those after it.
    /// </summary>
    public enum TestType
    {
        NONE,

        //Tonometry Tests.
        MANUAL = 1,
        AUTO,
        TONO,

        //Test Options.
        //Attributes: Bolus, 2 min, 4min
        TONO_2MIN,
        TONO_4MIN,

        //Attributes: Seated, Supine
        //Note: there's no regiment for including a patient position.  No protocol exists but the datalink says:
        //If a P,"XX Report" value contains a Supine or Seated designation, the figures must be incorporated in the report.
        TONO_SEATED,
        TONO_SUPINE,
    }
}
