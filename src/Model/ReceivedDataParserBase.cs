using System;
using System.Text.RegularExpressions;

namespace DallaVel.Model
{
    /// <summary>
    /// Parsing runs in the constructor; results are read afterwards from the properties.
    /// DataVerified false means the line matched no known form.
    /// </summary>
    public abstract class ReceivedDataParserBase
    {
        protected Regex BlankMessage = new Regex(@"^\s+$", RegexOptions.None);

        public ReceivedDataParserBase(string msg)
        {
            // Removes CR and LF anywhere in the line. A line holding only "\r\n" becomes empty and
            // does not count as blank.
            msg = msg.Replace("\r", "").Replace("\n", "");
            // This virtual call runs before derived constructor bodies, so derived parsers must
            // set up their patterns and result objects in field initializers.
            Parse(msg);
        }

        //**********************************************************************
        //  Properties
        //**********************************************************************

        /// <summary>
        ///     Type of received message packet (see enum ReceiveType).
        /// </summary>
        public ReceiveType ReceiveType { get; set; }

        /// <summary>
        ///     The last received time stamp
        /// </summary>
        public int Ticks { get; set; }

        public bool DataVerified { get; set; }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        /// <summary>
        ///     Parse the received line.
        /// </summary>
        /// <param name="msg">
        ///     The actual line received.
        /// </param>
        protected abstract void Parse(string msg);


        /// <summary>
        /// Gives -1 when the ticks group does not fit an int, e.g. "99999999999".
        /// </summary>
        protected int GetTicks(Match m)
        {
            int result;

            if (!int.TryParse(m.Groups["ticks"].Value, out result))
                return -1;

            return result;
        }
    }
}
