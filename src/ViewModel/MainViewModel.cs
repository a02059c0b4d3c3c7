/*
 * Coordinates the whole screen. PortViewModel raises MessageReceived for each device message.
 * TestDataManager.ProcessReceivedData classifies the message, and the handler moves deviceState
 * through test and report phases. Along the way it feeds the chart, swaps the per-test-type view
 * model in VMI, saves chart data and exports results when a report ends. A one-shot timer
 * restarted by each live data sample returns the port to Ready_To_Receive if samples stop
 * arriving. Command enablement is exposed as computed properties whose change notifications are
 * raised by hand from the state-change, message and clear paths.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using DallaVel.Model;
using DallaVel.Settings;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Timer = System.Threading.Timer;

namespace DallaVel.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The phase decides which message types have an effect: data is plotted only in
        /// Test_In_Progress, text only updates the view in Report_In_Progress, and END acts
        /// differently in each of these two phases.
        /// </summary>
        private DeviceState deviceState;

        /// <summary>
        /// Created disarmed. Each live data sample re-arms it as a one-shot 10-second timeout, and
        /// the start of a report disarms it.
        /// </summary>
        private readonly Timer rxTimeoutTimer;  // device receive timeout timer for communication tracking.

        private readonly TestDataManager dataManager; // data cache object
        private readonly SettingsManager settingsManager; // settings object for application settings

        public AutoViewModel AutoViewModel { get; }
        public ManualViewModel ManualViewModel { get; }
        public TonographyViewModel TonographyViewModel { get; }
        public PortViewModel PortViewModel { get; }
        public ChartViewModel ChartViewModel { get; }

        #region Commands

        public ICommand Command_Clear { get; protected set; }

        public ICommand Command_Export_Location { get; protected set; }

        public ICommand Command_RefreshCOMPorts { get; protected set; }

        public ICommand Command_ShowOD { get; protected set; }

        public ICommand Command_ShowOS { get; protected set; }

        public RelayCommand Cmd_ToggleConfigPanel { get; }

        #endregion Commands

        #region Properties

        /// <summary>
        /// Computed on every read, so bindings update only when a change is raised for it. That
        /// happens in PortViewModel_CommStateChanged and at the end of ClearExam.
        /// </summary>
        public bool Command_Clear_Enabled
        {
            get
            {
                return PortViewModel != null &&
                       !PortViewModel.DataTransferInProgress() &&
                       dataManager != null &&
                       dataManager.TestDataExists();
            }
        }

        public bool Command_Export_Components_Enabled
        {
            get { return PortViewModel != null && !PortViewModel.DataTransferInProgress(); }
        }

        public bool Command_ShowOD_Enabled
        {
            get { return PortViewModel != null && !PortViewModel.DataTransferInProgress() && OD_DataExists; }
        }

        public bool Command_ShowOS_Enabled
        {
            get { return PortViewModel != null && !PortViewModel.DataTransferInProgress() && OS_DataExists; }
        }

        public bool COMSelector_Enabled
        {
            get { return PortViewModel != null && PortViewModel.ReadyForSelection(); }
        }

        // OD Data Exists
        private bool odDataExists;
        public bool OD_DataExists
        {
            get { return odDataExists; }
            // Set returns true only when the value actually changes. The dependent enablement
            // notice is therefore raised once per change, not on every message that recomputes
            // this flag.
            set { if (Set(ref odDataExists, value)) RaisePropertyChanged(() => Command_ShowOD_Enabled); }
        }

        // OS Data Exists
        private bool osDataExists;
        public bool OS_DataExists
        {
            get { return osDataExists; }
            set { if (Set(ref osDataExists, value)) RaisePropertyChanged(() => Command_ShowOS_Enabled); }
        }

        // Patient ID
        private string patientId = string.Empty;
        public string PatientId
        {
            get { return patientId; }
            set { Set(ref patientId, value); }
        }

        // Eye
        private EyeSide eye;
        public EyeSide Eye
        {
            get { return eye; }
            set { Set(ref eye, value); }
        }

        // Chart Flag
        public bool ShowGraphAnnotation
        {
            // True only while a test is streaming and at least one point is plotted. It is
            // re-raised after each plotted sample, when the test ends and on comm state changes.
            get { return deviceState == DeviceState.Test_In_Progress && ChartViewModel.ChartDataExists(); }
        }

        #endregion Properties

        private void Handler_ToggleConfigPanel()
        {
            ShowConfigPanel = !ShowConfigPanel;
        }

        private IParsedDataViewModel vmi;
        public IParsedDataViewModel VMI
        {
            get { return vmi; }
            set { Set(ref vmi, value); }
        }

        private TestType testType;
        public TestType TestType
        {
            get { return testType; }
            set { Set(ref testType, value); }
        }

        private void ClearExam()
        {
            dataManager.ClearExam();

            // The stored data is cleared first, then the displayed state is reset to match: no
            // test type, no eye, no per-eye data flags, no patient, an empty chart and no test
            // view model.
            TestType = TestType.NONE;
            Eye = EyeSide.NONE;

            OD_DataExists = false;
            OS_DataExists = false;

            PatientId = string.Empty;

            ChartViewModel.ResetDataPlot();

            VMI = null;

            // Command_Clear_Enabled reads dataManager.TestDataExists, which has no notification of
            // its own, so the binding would keep its old value without this call.
            RaisePropertyChanged(() => Command_Clear_Enabled);
        }

        public event EventHandler<string> Export;

        private void ExportData(EyeSide eye)
        {
            // The PDF is written before the CSV, and both use the current test type and patient ID
            // for the eye passed in.
            dataManager.ExportData_PDF(settingsManager, TestType, patientId, eye);

            dataManager.ExportData_CSV(settingsManager, TestType, patientId, eye);

            // This check reads the Eye property rather than the parameter. In the handler call
            // both hold the same eye. Example: with data folder C:\Data the image path is C:\Data\
            // plus the name from CreateFileName plus ".png".
            if (dataManager.GetTestData(Eye).DataExists())
            {
                string imageFileName = settingsManager.UserSettings.DataFolder + "\\" + dataManager.CreateFileName(testType, patientId, eye) + ".png";

                // Raise the export event with the chart image file name
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (Export != null) Export(this, imageFileName);
                }));
            }
        }

        private void FindExportFolder()
        {
            var dlg = new FolderBrowserDialog
            {
                SelectedPath = settingsManager.UserSettings.DataFolder,
                Description = "Current Selection: " + settingsManager.UserSettings.DataFolder
            };
            // The dialog result is not checked, so on cancel SelectedPath still holds the
            // preselected folder and that folder is saved again.
            dlg.ShowDialog();
            settingsManager.SaveDataDirectory(dlg.SelectedPath);
            DataOutputPath = settingsManager.UserSettings.DataFolder;
        }

        /// <summary>
        /// Each enablement property depends on the port's transfer or selection state, so all of
        /// them, plus the chart annotation flag, are re-announced on every comm state change.
        /// </summary>
        private void PortViewModel_CommStateChanged(object sender, CommStates eState)
        {
            RaisePropertyChanged(() => COMSelector_Enabled);
            RaisePropertyChanged(() => Command_Export_Components_Enabled);
            RaisePropertyChanged(() => Command_Clear_Enabled);
            RaisePropertyChanged(() => Command_ShowOD_Enabled);
            RaisePropertyChanged(() => Command_ShowOS_Enabled);
            RaisePropertyChanged(() => ShowGraphAnnotation);
        }

        private void PortViewModel_MessageReceived(object sender, string eMessage)
        {
            // The manager parses the message, using the current phase, and updates its own current
            // test type, eye, latest sample and stored data. The switch then mirrors those results
            // onto the view.
            var receiveType = dataManager.ProcessReceivedData(eMessage, deviceState);
            switch (receiveType)
            {
                case ReceiveType.RX_TYPE_TEST:
                    // A new test always starts from an empty chart, so its first sample sets a
                    // fresh time base.
                    ChartViewModel.ResetDataPlot();
                    TestType = dataManager.CurrentTestType;
                    Eye = dataManager.CurrentEye;
                    deviceState = DeviceState.Test_In_Progress;
                    PortViewModel.CommState = CommStates.Exam_In_Progress;
                    SetTestViewModel(TestType, Eye);
                    break;

                case ReceiveType.RX_TYPE_REPORT:
                    TestType = dataManager.CurrentTestType;
                    Eye = dataManager.CurrentEye;
                    // A report that follows a completed test keeps that test's plot on screen.
                    // Otherwise the chart is cleared before the report is shown.
                    if (deviceState != DeviceState.Test_Complete)
                    {
                        ChartViewModel.ResetDataPlot();
                    }

                    // The report's end returns the port to Ready_To_Receive, so the receive timeout
                    // of the test before it must not do so mid-report.
                    rxTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    deviceState = DeviceState.Report_In_Progress;
                    PortViewModel.CommState = CommStates.Exam_In_Progress;
                    SetTestViewModel(TestType, Eye);
                    break;

                case ReceiveType.RX_TYPE_DATA:
                    // Data outside a running test is ignored here, though the per-eye data flags
                    // below are still refreshed.
                    if (deviceState == DeviceState.Test_In_Progress)
                    {
                        // If 10 seconds pass without another sample, TimerElapsed_rxTimeoutTimer
                        // runs once and sets the port to Ready_To_Receive.
                        rxTimeoutTimer.Change(10000, Timeout.Infinite); // Keep resetting the timer, since we know the device will only output ~ every second
                        ChartViewModel.PlotDataPoints(dataManager.LatestTick, dataManager.LatestIop);
                        RaisePropertyChanged(() => ShowGraphAnnotation);
                    }
                    break;

                case ReceiveType.RX_TYPE_TEXT:
                    if (deviceState == DeviceState.Report_In_Progress)
                    {
                        // VMI is null when the test type has no matching view model, and the
                        // null-conditional call then skips the update.
                        VMI?.SetData(dataManager.GetTestData(Eye));
                    }
                    break;

                case ReceiveType.RX_TYPE_END:
                    if (deviceState == DeviceState.Test_In_Progress)
                    {
                        // The plotted series is stored under the current eye, so Show can later
                        // restore it through ToggleChart.
                        dataManager.SaveChartData(ChartViewModel.ChartData, Eye);
                        deviceState = DeviceState.Test_Complete;
                        RaisePropertyChanged(() => ShowGraphAnnotation);
                    }
                    else if (deviceState == DeviceState.Report_In_Progress)
                    {
                        deviceState = DeviceState.Report_Complete;

                        // The port is set back to ready before exporting, so the export runs with
                        // the port already accepting the next exam.
                        PortViewModel.CommState = CommStates.Ready_To_Receive;

                        // Export Data
                        ExportData(Eye);
                    }
                    break;
            }

            // Test For Data
            OD_DataExists = dataManager.DataExists(EyeSide.OD);
            OS_DataExists = dataManager.DataExists(EyeSide.OS);
        }

        /// <summary>
        /// A new view model is built each time and filled from the stored data for the given eye.
        /// MANUAL and both seated and supine tonometry map to the manual view, AUTO to the auto
        /// view, and the three tonography types to the tonography view. Any other type clears VMI.
        /// </summary>
        private void SetTestViewModel(TestType type, EyeSide eye)
        {
            switch (type)
            {
                case TestType.MANUAL:
                case TestType.TONO_SEATED:
                case TestType.TONO_SUPINE:
                    VMI = new ManualViewModel();
                    VMI.SetData(dataManager.GetTestData(eye));
                    break;

                case TestType.AUTO:
                    VMI = new AutoViewModel();
                    VMI.SetData(dataManager.GetTestData(eye));
                    break;

                case TestType.TONO:
                case TestType.TONO_2MIN:
                case TestType.TONO_4MIN:
                    VMI = new TonographyViewModel();
                    VMI.SetData(dataManager.GetTestData(eye));
                    break;

                default:
                    VMI = null;
                    break;
            }

            // Set raises no notice when VMI goes from null to null. This call raises one in every
            // case.
            RaisePropertyChanged(() => VMI);
        }

        private void RefreshCOMPorts()
        {
            PortViewModel.GetAvailableCOMPorts();
        }

        /// <summary>
        /// When the user clicks on the OS or OD button, it toggles the
        /// view to display the eye data selected.
        /// </summary>
        /// <param name="eye"></param>
        private void Show(EyeSide eye)
        {
            // Ignore when no eye is given or it is already shown
            if (eye == EyeSide.NONE || eye == Eye) return;

            // Get the Test Data
            var data = dataManager.GetTestData(eye);

            // If there is data for that test, post it to the view!
            if (data != null)
            {
                // Eye changes before the chart and view model are updated, since both calls below
                // read stored data for Eye.
                Eye = eye;

                // Update the chart
                if (data.DataExists())
                {
                    // The chart is rebuilt from the stored series and its limits only when that
                    // eye has data; otherwise the chart is cleared.
                    ChartViewModel.ToggleChart(dataManager.GetTestDataSeries(Eye), dataManager.GetTestDataLimits(Eye));
                }
                else
                {
                    ChartViewModel.ResetDataPlot();
                }

                // The test type stored for that eye is used, not the current TestType, so each eye
                // shows the view model of its own test.
                SetTestViewModel(dataManager.GetTestDataType(Eye), Eye);
            }
        }

        private bool _showConfigPanel;
        public bool ShowConfigPanel
        {
            get { return _showConfigPanel; }
            set { Set(ref _showConfigPanel, value); }
        }

        /// <summary>
        /// Show the data output path in the config panel.
        /// </summary>
        private string _dataOutputPath;
        public string DataOutputPath
        {
            get { return _dataOutputPath; }
            set { Set(ref _dataOutputPath, value); }
        }

        /// <summary>
        /// Timer event raised when no data arrived from the device in time; returns the port to the ready state.
        /// </summary>
        /// <param name="state"></param>
        private void TimerElapsed_rxTimeoutTimer(object state)
        {
            // System.Threading.Timer invokes this callback on a thread-pool thread, not on the UI
            // thread.
            PortViewModel.CommState = CommStates.Ready_To_Receive;
        }

        /// <summary>
        /// Full Constructor
        /// </summary>
        public MainViewModel()
        {
            dataManager = new TestDataManager();
            settingsManager = new SettingsManager();

            // Settings are loaded first, because the log and data folders are taken from them, and
            // only folders that already exist are applied.
            if (Directory.Exists(settingsManager.UserSettings.LogFolder))
            {
                DataLogger.Path = settingsManager.UserSettings.LogFolder;
            }

            if (Directory.Exists(settingsManager.UserSettings.DataFolder))
            {
                DataOutputPath = settingsManager.UserSettings.DataFolder;
            }

            AutoViewModel = new AutoViewModel();
            ManualViewModel = new ManualViewModel();
            TonographyViewModel = new TonographyViewModel();

            ChartViewModel = new ChartViewModel();

            PortViewModel = new PortViewModel(settingsManager);
            // These handlers reach ChartViewModel, dataManager and the timer, so those are created
            // before the port is started.
            PortViewModel.CommStateChanged += PortViewModel_CommStateChanged;
            PortViewModel.MessageReceived += PortViewModel_MessageReceived;

            Cmd_ToggleConfigPanel = new RelayCommand(Handler_ToggleConfigPanel);
            // Both due time and period are Infinite, so the timer stays idle until the first live
            // data sample arms it.
            rxTimeoutTimer = new Timer(TimerElapsed_rxTimeoutTimer, null, Timeout.Infinite, Timeout.Infinite); // Setup device timeout response when host does not receive data from device

            Command_Export_Location = new RelayCommand(() => FindExportFolder());
            Command_Clear = new RelayCommand(() => ClearExam());
            Command_RefreshCOMPorts = new RelayCommand(() => RefreshCOMPorts());

            Command_ShowOD = new RelayCommand(() => Show(EyeSide.OD));
            Command_ShowOS = new RelayCommand(() => Show(EyeSide.OS));

            // The port is started last, after every handler, command and the timer exist, so any
            // event it raises finds them ready.
            PortViewModel.Create();
        }
    }
}
