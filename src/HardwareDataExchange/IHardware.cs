using System;

namespace DallaVel.HardwareDataExchange
{
    public interface IHardwareConnection
    {
        //method to join hardware transceiver system identified by string descriptor
        void Create(string descriptor);
        //method to leave joined hardware transceiver system
        void Destroy();
    }

    /// <summary>
    /// Receive and send are separate interfaces, so RxDataHandler and TxDataHandler each depend
    /// only on the direction they use.
    /// </summary>
    public interface IHardwareConnection_Rx
    {
        event EventHandler<byte[]> DataReceived;
    }

    public interface IHardwareConnection_Tx
    {
        void SendData(byte[] data);
        void SendString(string msg);
    }
}
