/*
 * Drives MainViewModel end to end. A DeviceStandIn is picked as the serial port, and its lines
 * flow through PortViewModel into the stored test data and the chart. The tests check the plot,
 * the data kept for each eye, the report view model in VMI and the CommState timing. Each line
 * sent is a type letter followed by comma fields: T opens a test, M adds a tick and a pressure,
 * the dot line ends it, R opens a report and P carries report text. Commands are then run directly
 * to check eye switching, clearing, the config panel and the port list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using DallaVel.Model;
using DallaVel.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace DallaVel.Tests
{
    /// <summary>
    /// MainViewModel as ViewModelLocator creates it, fed by the device stand-in. The tests stop
    /// before a report's closing "." line: the export it starts needs WPF, which Mono lacks.
    /// </summary>
    public class MainViewModelTests
    {
        private readonly MainViewModel main;

        /// <summary>
        /// SimpleIoc.Default is shared by the whole process, so it is emptied before
        /// ViewModelLocator builds Main; otherwise a test could receive registrations left over
        /// from an earlier one.
        /// </summary>
        public MainViewModelTests()
        {
            SimpleIoc.Default.Reset();
            main = new ViewModelLocator().Main;
        }

        /// <summary>
        /// Fails the test unless condition turns true within the given time, five seconds by
        /// default.
        /// </summary>
        private static async Task Until(Func<bool> condition, int milliseconds = 5000)
        {
            Assert.True(await DeviceStandIn.WaitFor(condition, milliseconds));
        }

        /// <summary>
        /// Selecting the device's Link opens the connection. The caller owns the returned device
        /// and disposes it.
        /// </summary>
        private async Task<DeviceStandIn> Connect()
        {
            var device = new DeviceStandIn();
            main.PortViewModel.SelectedCOMPort = device.Link;
            await Until(() => main.PortViewModel.CommState == CommStates.Ready_To_Receive);
            return device;
        }

        [Fact]
        public async Task AManualTestIsPlottedKeptForItsEyeAndReported()
        {
            using (DeviceStandIn device = await Connect())
            {
                // Points at 2000 and 3500 ms plot at 0 and 1.5 s, because time counts from the
                // first point, not from the T header's tick.
                device.Send("T,1000,12/15/26,MAN,OD", "M,2000,15.5", "M,3500,16.5");
                await Until(() => main.ChartViewModel.ChartData.Count == 2);
                Assert.Equal(new[] { 0.0, 1.5 }, main.ChartViewModel.ChartData.XValues);
                Assert.Equal("16.5", main.ChartViewModel.LatestIopValue);
                Assert.True(main.ShowGraphAnnotation);
                Assert.Equal(EyeSide.OD, main.Eye);
                Assert.Equal(TestType.MANUAL, main.TestType);
                Assert.Equal(CommStates.Exam_In_Progress, main.PortViewModel.CommState);

                // The end line files the points under OD and hides the annotation. No OS data
                // exists, since only OD was tested.
                device.Send(".,4000,12/15/26");
                await Until(() => main.OD_DataExists);
                Assert.False(main.ShowGraphAnnotation);
                Assert.False(main.OS_DataExists);

                // 10 s after the last point the port is ready again.
                await Until(() => main.PortViewModel.CommState == CommStates.Ready_To_Receive, 15000);

                // The report that arrives after the timeout still fills the ManualViewModel in
                // VMI, and it leaves the two plotted points in place.
                device.Send("R,5000,12/15/26,MAN,OD", "P,Average Pressure = 16.00 mmHg");
                await Until(() => main.VMI is ManualViewModel vm && vm.AveragePressure.Valid);
                Assert.Equal(16.0, ((ManualViewModel)main.VMI).AveragePressure.Data);
                Assert.Equal(2, main.ChartViewModel.ChartData.Count);
            }
        }

        [Fact]
        public async Task APulsedTestIsPlottedKeptForItsEyeAndReported()
        {
            using (DeviceStandIn device = await Connect())
            {
                // All lines are sent at once, so the report reaches the view model well before any
                // timeout.
                device.Send("T,1000,12/15/26,AUT,OS", "M,2000,15.5", ".,4000,12/15/26", "R,5000,12/15/26,AUT,OS", "P,Pulses Detected = 12");
                await Until(() => main.VMI is AutoViewModel vm && vm.PulsesDetected.Valid);

                Assert.Equal(12, ((AutoViewModel)main.VMI).PulsesDetected.Data);
                Assert.Equal(EyeSide.OS, main.Eye);
                Assert.True(main.OS_DataExists);
                Assert.False(main.OD_DataExists);
                Assert.Equal(1, main.ChartViewModel.ChartData.Count);

                // A report that follows within 10 s of the last point is not cut short by the timeout.
                await Task.Delay(10500);
                Assert.Equal(CommStates.Exam_In_Progress, main.PortViewModel.CommState);
            }
        }

        [Fact]
        public async Task ShowODAndShowOSSwitchChartAndReportBetweenTheEyes()
        {
            using (DeviceStandIn device = await Connect())
            {
                // Both exams are MAN, so the OS test does not clear OD's data. The wait below
                // holds until the OS report has been parsed.
                device.Send("T,1000,12/15/26,MAN,OD", "M,2000,15.5", "M,3000,16.5", ".,4000,12/15/26",
                    "R,5000,12/15/26,MAN,OD", "P,Average Pressure = 16.00 mmHg",
                    "T,6000,12/15/26,MAN,OS", "M,7000,20.5", ".,8000,12/15/26",
                    "R,9000,12/15/26,MAN,OS", "P,Average Pressure = 20.00 mmHg");
                await Until(() => main.Eye == EyeSide.OS && main.VMI is ManualViewModel vm && vm.AveragePressure.Valid);

                // Switching eyes swaps both the chart's points and the report view model to the
                // data kept for that eye.
                main.Command_ShowOD.Execute(null);
                Assert.Equal(EyeSide.OD, main.Eye);
                Assert.Equal(new[] { 15.5, 16.5 }, main.ChartViewModel.ChartData.YValues);
                Assert.Equal(16.0, ((ManualViewModel)main.VMI).AveragePressure.Data);

                main.Command_ShowOS.Execute(null);
                Assert.Equal(EyeSide.OS, main.Eye);
                Assert.Equal(new[] { 20.5 }, main.ChartViewModel.ChartData.YValues);
                Assert.Equal(20.0, ((ManualViewModel)main.VMI).AveragePressure.Data);
            }
        }

        [Fact]
        public async Task ClearEmptiesTheExam()
        {
            using (DeviceStandIn device = await Connect())
            {
                // Set before clearing so the test can show that Clear also empties the patient id.
                main.PatientId = "A-1";
                device.Send("T,1000,12/15/26,MAN,OD", "M,2000,15.5", ".,4000,12/15/26");
                await Until(() => main.OD_DataExists);

                main.Command_Clear.Execute(null);

                Assert.False(main.OD_DataExists);
                Assert.Equal(EyeSide.NONE, main.Eye);
                Assert.Equal(TestType.NONE, main.TestType);
                Assert.Null(main.VMI);
                Assert.Equal(0, main.ChartViewModel.ChartData.Count);
                Assert.Equal(string.Empty, main.PatientId);
            }
        }

        [Fact]
        public void TheConfigPanelCommandShowsAndHidesIt()
        {
            // Each run flips ShowConfigPanel. It starts hidden, so a second run hides it again.
            main.Cmd_ToggleConfigPanel.Execute(null);
            Assert.True(main.ShowConfigPanel);
            main.Cmd_ToggleConfigPanel.Execute(null);
            Assert.False(main.ShowConfigPanel);
        }

        [Fact]
        public void RefreshListsTheSerialPortsAgain()
        {
            ObservableCollection<string> before = main.PortViewModel.COMPorts;

            // Refresh builds a new collection instead of editing the old one, and fills it with
            // the system's port names in sorted order.
            main.Command_RefreshCOMPorts.Execute(null);

            Assert.NotSame(before, main.PortViewModel.COMPorts);
            Assert.Equal(SerialPort.GetPortNames().OrderBy(p => p), main.PortViewModel.COMPorts);
        }
    }
}
