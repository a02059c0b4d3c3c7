/*
 * Checks PortViewModel's connection life cycle against DeviceStandIn. Choosing a port saves it in
 * the shared SettingsManager, opens it and sends the version query, and the saved port is chosen
 * again at start. Open failures, unplugging, and a disconnect that races the version reply all end
 * in Not_Connected. PostedLater lets one test hold back the code that runs after the version
 * reply. The last test drives SerialConnection and TxDataHandler directly to check the exact text
 * each send writes.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DallaVel.HardwareDataExchange;
using DallaVel.Settings;
using DallaVel.ViewModel;
using Xunit;

namespace DallaVel.Tests
{
    public class PortViewModelTests
    {
        /// <summary>
        /// One SettingsManager per test is passed to every PortViewModel, so a test can read what
        /// the port saved or preset what Create reads.
        /// </summary>
        private readonly SettingsManager settings = new SettingsManager();

        [Fact]
        public async Task ChoosingThePortSavesItConnectsAndAsksTheVersion()
        {
            using (var device = new DeviceStandIn())
            {
                var port = new PortViewModel(settings);
                port.SelectedCOMPort = device.Link;

                Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Ready_To_Receive));
                Assert.Equal("1.6", port.DeviceSoftwareVersion);
                Assert.Equal(device.Link, settings.DeviceSettings.ComPort);
                Assert.NotEqual(0, port.COMPort);
                // The version query is the first thing written, ended by a carriage return.
                // Received gives it back as escaped text, which is why the expected value is a
                // verbatim string.
                Assert.Equal(@"getswver\r", device.Received());
            }
        }

        [Fact]
        public async Task AtStartTheSavedPortIsPickedAgainWhenPresent()
        {
            using (var device = new DeviceStandIn())
            {
                var port = new PortViewModel(settings);
                // The saved port is picked only when it is listed in COMPorts. The first Create
                // leaves the selection empty; the second, after the link is added, selects it and
                // connects.
                settings.DeviceSettings.ComPort = device.Link;
                port.Create();
                Assert.Null(port.SelectedCOMPort);

                port.COMPorts.Add(device.Link);
                port.Create();

                Assert.Equal(device.Link, port.SelectedCOMPort);
                Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Ready_To_Receive));
            }
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public async Task AnOldVersionIsLeftEmpty(string culture)
        {
            // DefaultThreadCurrentCulture applies to every thread that has not set its own
            // culture, not just the test thread. The old version must be rejected whether the
            // decimal separator is a dot or a comma.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(culture);
            try
            {
                using (var device = new DeviceStandIn("1.4"))
                {
                    var port = new PortViewModel(settings);
                    port.SelectedCOMPort = device.Link;

                    Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Ready_To_Receive));
                    Assert.Equal(string.Empty, port.DeviceSoftwareVersion);
                }
            }
            finally
            {
                // Reset to null so later tests fall back to the system culture.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        /// <summary>
        /// Holds what is posted to it until RunAll, as a window's dispatcher runs an await's rest
        /// later on its own thread.
        /// </summary>
        private class PostedLater : SynchronizationContext
        {
            private readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

            /// <summary>
            /// Only Post is held back; Send keeps the base behavior of running the callback at
            /// once.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                posted.Enqueue(() => callback(state));
            }

            /// <summary>
            /// Runs the queued callbacks in order on the caller's thread, including any posted
            /// while it runs, until the queue is empty.
            /// </summary>
            public void RunAll()
            {
                while (posted.TryDequeue(out Action action))
                    action();
            }
        }

        [Fact]
        public void ADisconnectDuringTheVersionQueryLeavesThePortNotConnected()
        {
            using (var device = new DeviceStandIn())
            {
                var port = new PortViewModel(settings);
                var dispatcher = new PostedLater();
                // The context is current only while the port is chosen, so the connect code's
                // await captures it and the code after that await waits in the queue. It is
                // cleared again so nothing else the test does is posted there.
                SynchronizationContext.SetSynchronizationContext(dispatcher);
                port.SelectedCOMPort = device.Link;
                SynchronizationContext.SetSynchronizationContext(null);
                // Disconnecting before RunAll makes the version reply's continuation run after the
                // disconnect. The port must stay Not_Connected instead of turning ready.
                port.Disconnect();

                dispatcher.RunAll();
                Assert.Equal(CommStates.Not_Connected, port.CommState);
            }
        }

        [Fact]
        public void APortThatCannotOpenShowsTheError()
        {
            var port = new PortViewModel(settings);
            // Opening fails at once, so the state and the error can be read without waiting.
            port.SelectedCOMPort = "/nonexistent7/ttyDevice";

            Assert.Equal(CommStates.Not_Connected, port.CommState);
            Assert.StartsWith("Error: ", port.ConnectionError);
        }

        [Fact]
        public async Task AnUnpluggedDeviceIsASerialPortError()
        {
            using (var device = new DeviceStandIn())
            {
                var port = new PortViewModel(settings);
                port.SelectedCOMPort = device.Link;
                Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Ready_To_Receive));

                device.Unplug();

                Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Not_Connected));
                Assert.Equal("Serial Port Error", port.ConnectionError);
            }
        }

        [Fact]
        public async Task AfterAnUnplugTheNextPortHandsEachLineOnOnce()
        {
            using (var first = new DeviceStandIn())
            using (var second = new DeviceStandIn())
            {
                var port = new PortViewModel(settings);
                port.SelectedCOMPort = first.Link;
                Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Ready_To_Receive));
                first.Unplug();
                Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Not_Connected));

                port.SelectedCOMPort = second.Link;
                Assert.True(await DeviceStandIn.WaitFor(() => port.CommState == CommStates.Ready_To_Receive));
                var messages = new ConcurrentQueue<string>();
                // Subscribed only after the second port is ready, so only the line sent below is
                // counted.
                port.MessageReceived += (sender, message) => messages.Enqueue(message);
                second.Send("M,5000,14.0");

                Assert.True(await DeviceStandIn.WaitFor(() => messages.Count > 0));
                // The extra wait gives a duplicate time to arrive. Exactly one line, with its
                // carriage return kept, must be delivered.
                await Task.Delay(200);
                Assert.Equal(new[] { "M,5000,14.0\r" }, messages);
            }
        }

        [Fact]
        public void TxDataHandlerRepliesReachTheDeviceAsWritten()
        {
            using (var device = new DeviceStandIn())
            {
                // SerialConnection is used without PortViewModel, so only TxDataHandler's writes
                // reach the device.
                var connection = new SerialConnection.SerialConnection();
                connection.Create(device.Link);
                var tx = new TxDataHandler(connection);

                tx.SendACK();
                tx.SendNAK();
                tx.SendConfigRequest();
                tx.SendMessage("getswver");

                // Received returns the writes in the order they were made, as escaped text. ACK
                // and NAK end in a line feed, while the config request and plain messages end in a
                // carriage return.
                Assert.Equal(@"\x06\n", device.Received());
                Assert.Equal(@"\x15\n", device.Received());
                Assert.Equal(@"{O,?}\r", device.Received());
                Assert.Equal(@"getswver\r", device.Received());
                connection.Destroy();
            }
        }
    }
}
