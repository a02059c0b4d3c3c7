/*
 * Turns the raw byte blocks raised by a receive connection into whole messages, each ending in a
 * carriage return. The constructor subscribes to the connection's DataReceived event and passes
 * every block to a private LineSplitter. LineSplitter keeps any unterminated tail between blocks
 * and raises LineReceived once for each completed line. RxDataHandler then re-raises each line as
 * MessageReceived, with itself as sender. All of this runs synchronously inside the connection's
 * event handler.
 */
using System;

namespace DallaVel.HardwareDataExchange
{
    public class RxDataHandler 
    {
        public event EventHandler<byte[]> MessageReceived;
        private LineSplitter DataSplitter;

        public RxDataHandler(IHardwareConnection_Rx comm)
        {
            comm.DataReceived += Handler_DataReceived;
            DataSplitter = new LineSplitter('\r');
            DataSplitter.LineReceived += Handler_MsgReceived;
        }

        private void Handler_DataReceived(object sender, byte[] data)
        {
            DataSplitter.OnIncomingBinaryBlock(sender, data);
        }

        private void Handler_MsgReceived(object sender, byte[] data)
        {
            MessageReceived?.Invoke(this, data);
        }

        //DataSplitter will parse received data at the '\r' (carriage return) character
        private class LineSplitter
        {
            public byte Delimiter;
            public event EventHandler<byte[]> LineReceived;
            /// <summary>
            /// Bytes from earlier blocks that have not yet reached a delimiter. It is null at the
            /// start and after a line is emitted, and an empty array when a block ended exactly on
            /// a delimiter.
            /// </summary>
            private byte[] leftover;

            public LineSplitter(char delimiter)
            {
                Delimiter = (byte)delimiter;
            }

            public void OnIncomingBinaryBlock(object sender, byte[] buffer)
            {
                var startOffset = 0;
                while (true)
                {
                    var delimiterOffset = Array.IndexOf(buffer, Delimiter, startOffset);
                    // IndexOf returns -1 when no delimiter lies at or after startOffset, and -1 is
                    // always below startOffset.
                    if (delimiterOffset < startOffset)
                    {
                        // no more delimiters, not even partial, store and return
                        leftover = ConcatArray(leftover, buffer, startOffset, (buffer.Length - startOffset));
                        return;
                    }
                    else
                    {
                        // line splitted
                        ++delimiterOffset;
                        // The delimiter stays in the emitted line: with leftover "AB" and block
                        // "C\rD", the line is "ABC\r" and "D" becomes the new leftover.
                        byte[] line = ConcatArray(leftover, buffer, startOffset, (delimiterOffset - startOffset));
                        leftover = null;
                        startOffset = delimiterOffset;
                        LineReceived?.Invoke(this, line);
                    }
                }
            }

            /// <summary>
            /// Builds a new array from head (skipped when null) followed by tailCount bytes of tail
            /// starting at tailOffset, so a tailCount of zero gives an empty array.
            /// </summary>
            private static byte[] ConcatArray(byte[] head, byte[] tail, int tailOffset, int tailCount)
            {
                byte[] retVal;
                if (head == null)
                {
                    retVal = new byte[tailCount];
                    Array.Copy(tail, tailOffset, retVal, 0, tailCount);
                }
                else
                {
                    retVal = new byte[head.Length + tailCount];
                    head.CopyTo(retVal, 0);
                    Array.Copy(tail, tailOffset, retVal, head.Length, tailCount);
                }
                return retVal;
            }
        }
    }
}
