/*
 * Wraps a transmit connection with the fixed outbound messages: two-byte ACK and NAK frames, and
 * text commands ending in a carriage return, the same delimiter RxDataHandler splits incoming data
 * on.
 */
namespace DallaVel.HardwareDataExchange
{
    public class TxDataHandler
    {
        private IHardwareConnection_Tx Comm;

        public TxDataHandler(IHardwareConnection_Tx comm)
        {
            Comm = comm;
        }

        public void SendACK()
        {
            byte[] data = { 0x06, 0x0A };
            Comm.SendData(data);
        }

        public void SendNAK()
        {
            byte[] data = { 0x15, 0x0A };
            Comm.SendData(data);
        }

        public void SendConfigRequest()
        {
            //this value found with terminal logger, not in spec.  At least one OEM requires it.
            string msg = "{O,?}\r";
            Comm.SendString(msg);
        }

        public void SendMessage(string msg)
        {
            // Callers pass the message without a terminator, and exactly one carriage return is
            // appended here.
            msg = string.Concat(msg, "\r");
            Comm.SendString(msg);
        }
    }
}
