using DallaVel.HardwareDataExchange;
using System;
using System.IO.Ports;
using System.Threading;

namespace SerialConnection
{
    /// <summary>
    /// The serial transport: opens the named port with SerialPort's defaults and reads it on a
    /// background thread of its own, since Mono never raises SerialPort.DataReceived. Each block
    /// read is raised as DataReceived on that thread.
    /// </summary>
    public class SerialConnection : IHardwareConnection, IHardwareConnection_Rx, IHardwareConnection_Tx
    {
        /// <summary>
        /// A read waits at most this long, so the reading thread sees a Destroy in time; closing the
        /// port does not wake a read that waits with no timeout.
        /// </summary>
        private const int READ_TIMEOUT_MS = 200;

        private volatile SerialPort port;

        public event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// Raised with the error's message when the open port fails. A close by Destroy is no
        /// failure.
        /// </summary>
        public event EventHandler<string> PortException;

        //**********************************************************************
        //  Methods
        //**********************************************************************

        /// <summary>
        /// A port still held from an earlier Create is closed first. Open failures reach the caller.
        /// </summary>
        public void Create(string descriptor)
        {
            Destroy();

            var newPort = new SerialPort(descriptor) { ReadTimeout = READ_TIMEOUT_MS };
            newPort.Open();
            port = newPort;

            new Thread(() => ReadPort(newPort)) { IsBackground = true, Name = "SerialConnection " + descriptor }.Start();
        }

        /// <summary>
        /// Closes the port and ends the reading. Safe when Create failed or never ran.
        /// </summary>
        public void Destroy()
        {
            SerialPort oldPort = port;
            port = null;

            if (oldPort != null)
                oldPort.Close();
        }

        public void SendData(byte[] data)
        {
            Write(p => p.Write(data, 0, data.Length));
        }

        public void SendString(string msg)
        {
            Write(p => p.Write(msg));
        }

        /// <summary>
        /// Reads until Destroy replaces the port. A read that throws, or that returns no bytes (how
        /// Mono reports a line whose other end is gone), raises PortException and ends the reading.
        /// </summary>
        private void ReadPort(SerialPort readPort)
        {
            byte[] buffer = new byte[4096];

            while (port == readPort)
            {
                int count;

                try
                {
                    count = readPort.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception e)
                {
                    ReadFailed(readPort, e.Message);
                    return;
                }

                if (count == 0)
                {
                    ReadFailed(readPort, "The serial line returned no data.");
                    return;
                }

                byte[] block = new byte[count];
                Array.Copy(buffer, block, count);
                DataReceived?.Invoke(this, block);
            }
        }

        private void ReadFailed(SerialPort readPort, string message)
        {
            if (port == readPort)
                PortException?.Invoke(this, message);
        }

        private void Write(Action<SerialPort> write)
        {
            SerialPort writePort = port;

            if (writePort == null)
                return;

            try
            {
                write(writePort);
            }
            catch (Exception e)
            {
                PortException?.Invoke(this, e.Message);
            }
        }
    }
}
