using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace DallaVel.Tests
{
    /// <summary>
    /// Runs stubs/device/device.py on a link in a temporary folder whose name has a digit, since
    /// PortViewModel takes the port's number from the name.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dallavel-device1-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public string Link { get; }

        public DeviceStandIn(string version = "1.6")
        {
            Directory.CreateDirectory(folder);
            Link = Path.Combine(folder, "ttyDevice");
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.py");
            process = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" \"{Link}\" --version {version}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.True(WaitFor(() => File.Exists(Link)).Result, "the device stand-in made no link");
        }

        /// <summary>
        /// Has the device write these lines to the line, each ended with CR.
        /// </summary>
        public void Send(params string[] lines)
        {
            foreach (string line in lines)
                process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// The next line that the device received, escaped and with its ending, e.g. "getswver\r".
        /// </summary>
        public string Received()
        {
            Task<string> line = process.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(5000), "the device received nothing");
            return line.Result;
        }

        /// <summary>
        /// Ends the device's input: it closes the line and exits.
        /// </summary>
        public void Unplug()
        {
            process.StandardInput.Close();
            process.WaitForExit(5000);
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            Directory.Delete(folder, true);
        }

        public static async Task<bool> WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            for (int waited = 0; !condition(); waited += 20)
            {
                if (waited >= milliseconds)
                    return false;
                await Task.Delay(20);
            }
            return true;
        }
    }
}
