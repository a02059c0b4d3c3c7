/*
 * Checks that the report view models for manual, pulsed and tonography tests fill their fields
 * either from a single parsed line or from stored test data, and that each SetData call replaces
 * what the previous one set.
 */
using DallaVel.Model;
using DallaVel.Model.AutoTest;
using DallaVel.Model.TonoTest;
using DallaVel.ViewModel;
using Xunit;

namespace DallaVel.Tests
{
    public class ReportViewModelTests
    {
        [Fact]
        public void ManualViewModelTakesAParserOrTheTestData()
        {
            var vm = new ManualViewModel();
            vm.SetData(new ManualTypeParser("P,Average Pressure = 17.20 mmHg"));

            Assert.Equal(17.2, vm.AveragePressure.Data);
            Assert.False(vm.DeviationIndex.Valid);

            var tdm = new TestDataManager();
            // A TSE report header in Idle, followed by its text in Report_In_Progress, leaves
            // manual report data for OD.
            tdm.ProcessReceivedData("R,1000,12/15/26,TSE,OD", DeviceState.Idle);
            tdm.ProcessReceivedData("P,Deviation Index = 0.8 %", DeviceState.Report_In_Progress);
            vm.SetData(tdm.GetTestData(EyeSide.OD));

            Assert.Equal(0.8, vm.DeviationIndex.Data);
            // The pressure set by the parser above is no longer valid, so SetData clears any field
            // the new source lacks.
            Assert.False(vm.AveragePressure.Valid);
        }

        [Fact]
        public void AutoViewModelTakesAParserOrTheTestData()
        {
            var vm = new AutoViewModel();
            vm.SetData(new AutoTypeParser("P,Pulses Detected = 14"));
            Assert.Equal(14, vm.PulsesDetected.Data);

            var atd = new AutoTestData();
            atd.SetReport(new AutoTypeParser("P,OPA = 2.5 mmHg"));
            vm.SetData(atd);

            Assert.Equal(2.5, vm.OPA.Data);
            Assert.False(vm.PulsesDetected.Valid);
        }

        [Fact]
        public void TonographyViewModelTakesAParserOrTheTestData()
        {
            var vm = new TonographyViewModel();
            // With both values on one line, only SupineIOP comes out valid, and it takes the later
            // value, 13.2.
            vm.SetData(new TonoTypeParser("P,Seated IOP = 12.8 mmHg Supine IOP = 13.2 mmHg"));
            Assert.Equal(13.2, vm.SupineIOP.Data);
            Assert.False(vm.SeatedIOP.Valid);

            var ttd = new TonoTestData(TestType.TONO_2MIN);
            ttd.SetReport(new TonoTypeParser("P, Final Vc = 15.3 ul"));
            vm.SetData(ttd);

            Assert.Equal(15.3, vm.FinalVc.Data);
            // The device's ul unit is shown as μL.
            Assert.Equal("μL", vm.FinalVc.Unit);
            Assert.False(vm.SupineIOP.Valid);
        }
    }
}
