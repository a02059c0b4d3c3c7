/*
 * Checks that RxDataHandler buffers the byte blocks raised by an IHardwareConnection_Rx and hands
 * on one message for each line ended by a carriage return.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DallaVel.HardwareDataExchange;
using Xunit;

namespace DallaVel.Tests
{
    public class RxDataHandlerTests
    {
        private class BlockSource : IHardwareConnection_Rx
        {
            public event EventHandler<byte[]> DataReceived;

            public void Send(string block)
            {
                DataReceived?.Invoke(this, Encoding.ASCII.GetBytes(block));
            }
        }

        [Fact]
        public void BlocksAreJoinedIntoCarriageReturnEndedLines()
        {
            var source = new BlockSource();
            var lines = new List<string>();
            new RxDataHandler(source).MessageReceived += (s, line) => lines.Add(Encoding.ASCII.GetString(line));

            // AB waits for a carriage return. The next block completes ABC and also carries the
            // whole line D, and M,2000, is held back.
            source.Send("AB");
            source.Send("C\rD\r");
            source.Send("M,2000,");
            Assert.Equal(new[] { "ABC\r", "D\r" }, lines);

            // The held M,2000, joins 15.5 to finish a line, while T,1 stays buffered and is not
            // reported.
            source.Send("15.5\rT,1");
            Assert.Equal(new[] { "ABC\r", "D\r", "M,2000,15.5\r" }, lines);
        }
    }
}
