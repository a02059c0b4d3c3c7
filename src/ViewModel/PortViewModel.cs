/*
 * Lists the machine's serial ports, connects to the one the user selects and runs a version
 * handshake on each new connection. Selecting a port saves it through the SettingsManager and
 * starts Connect, which builds the receive and transmit handlers and then awaits
 * SetSoftwareVersion. SetSoftwareVersion, GetSoftwareVersionAsync and Handler_MessageReceived
 * share softwareVersionRequested and getVersion_CompletionSource. The query arms the flag, and the
 * handler consumes the next message and completes the source. Every received message is passed on
 * through MessageReceived, and port errors drop CommState to Not_Connected.
 */
using GalaSoft.MvvmLight;
using SerialConnection;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DallaVel.ViewModel
{
    /// <summary>
    /// Owns the serial connection for the selected port and moves CommState from Connecting to
    /// Connected to Ready_To_Receive. The first message within 3000 ms of a version query is taken
    /// as the version reply.
    /// </summary>
    public class PortViewModel : ViewModelBase
    {
        private const string GET_SW_VERS_CMD = "getswver";
        /// <summary>
        /// A reply that parses below this number completes the query with an empty string, so
        /// DeviceSoftwareVersion stays empty. For example, 1.4 is refused and 1.5 is accepted.
        /// </summary>
        private const double DEVICE_VERSION_MIN = 1.5;

        /// <summary>
        /// Replaced on each query by GetSoftwareVersionAsync and completed by
        /// Handler_MessageReceived. TrySetResult is used there, so a second completion is ignored
        /// instead of throwing.
        /// </summary>
        protected TaskCompletionSource<string> getVersion_CompletionSource = null;
        /// <summary>
        /// A new one is created for each SetSoftwareVersion call. Cancelling it through
        /// CancelSetSoftwareVersion ends the 3000 ms delay early, and Task.WhenAny then returns
        /// that cancelled delay, so the query ends the same way as a timeout.
        /// </summary>
        private CancellationTokenSource getVersion_CancellationTokenSource;

        SerialConnection.SerialConnection SerialComm;
        private Settings.SettingsManager settingsManager;
        /// <summary>
        /// True only from SetSoftwareVersion until the first message, the timeout or a cancel.
        /// While it is true, the next message is read as the version reply instead of ordinary
        /// data.
        /// </summary>
        private bool softwareVersionRequested = false;
        private HardwareDataExchange.RxDataHandler RxData = null;
        private HardwareDataExchange.TxDataHandler TxData = null;
        private string _deviceSoftwareVersion = string.Empty;

        public event EventHandler<CommStates> CommStateChanged;
        public event EventHandler<string> MessageReceived;

        public PortViewModel( Settings.SettingsManager sm )
        {
            settingsManager = sm;

            SerialComm = new SerialConnection.SerialConnection();
            SerialComm.PortException += Handler_SerialPortException;
            RxData = null;
            TxData = null;

            ConnectionError = string.Empty;

            GetAvailableCOMPorts();
        }

        private CommStates _commState;
        public CommStates CommState
        {
            get { return _commState; }
            set
            {
                // Set returns false when the value is unchanged, so assigning the same state again
                // neither logs nor raises CommStateChanged.
                if( Set( ref _commState, value ) )
                {
                    Model.DataLogger.WriteLine( "PortViewModel::CommState, Set:" + value.ToString(), true );
                    CommStateChanged?.Invoke( this, value );
                }
            }
        }

        private int _COMPort;
        public int COMPort
        {
            get { return _COMPort; }
            set { Set( ref _COMPort, value ); }
        }

        private ObservableCollection<string> _COMPorts;
        public ObservableCollection<string> COMPorts
        {
            get { return _COMPorts; }
            // The CollectionChanged handler moves from the old collection to the new one. Adding
            // ports to the current list then raises PropertyChanged for COMPorts, and the old list
            // no longer does.
            set
            {
                if( COMPorts != null )
                {
                    COMPorts.CollectionChanged -= COMPorts_CollectionChanged;
                }

                if( Set( ref _COMPorts, value ) && COMPorts != null )
                {
                    COMPorts.CollectionChanged += COMPorts_CollectionChanged;
                }
            }
        }

        private string _connectionError;
        public string ConnectionError
        {
            get { return _connectionError; }
            set { Set( ref _connectionError, value); }
        }

        public string DeviceSoftwareVersion
        {
            get { return _deviceSoftwareVersion; }
            set { Set( ref _deviceSoftwareVersion, value ); }
        }

        private string _SelectedCOMPort;
        public string SelectedCOMPort
        {
            get { return _SelectedCOMPort; }
            set
            {
                // Reacts only to a real change. Reselecting the same name does nothing, while a
                // new name first drops any live connection.
                if( Set( ref _SelectedCOMPort, value ) )
                {
                    if( CommState != CommStates.Not_Connected )
                    {
                        Disconnect();
                    }

                    if( value != null )
                    {
                        int number = 0;
                        // Takes the first run of digits, so "COM12" gives 12. A name without
                        // digits gives an empty match, TryParse fails and COMPort becomes 0, with
                        // no save and no connect.
                        if( int.TryParse( System.Text.RegularExpressions.Regex.Match( SelectedCOMPort, @"\d+" ).Value, out number ) )
                        {
                            COMPort = number;
                            settingsManager.SaveComPort(_SelectedCOMPort);
                            // Connect is started but not awaited, so the setter returns while the
                            // version query may still be running.
                            Connect();
                        }
                        else
                        {
                            COMPort = 0;
                        }
                    }
                    else
                    {
                        COMPort = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling ends the delay raced in SetSoftwareVersion. Clearing the flag stops a late
        /// reply from being taken as the version.
        /// </summary>
        public void CancelSetSoftwareVersion()
        {
            if( getVersion_CancellationTokenSource != null )
            {
                getVersion_CancellationTokenSource.Cancel();
            }

            softwareVersionRequested = false;
            DeviceSoftwareVersion = string.Empty;
        }

        /// <summary>
        /// Errors from Destroy are only logged, so none escape. This lets Connect call this method
        /// from its own catch.
        /// </summary>
        public void ClosePort()
        {
            try
            {
                SerialComm.Destroy();
            }
            catch( Exception e )
            {
                Model.DataLogger.WriteLine( "PortViewModel::ClosePort(), Exception message: " + e.Message, true );
            }
        }

        private void COMPorts_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            RaisePropertyChanged( () => COMPorts );
        }

        public async Task Connect()
        {
            CommState = CommStates.Connecting;
            ConnectionError = string.Empty;

            try
            {
                // Create is given the selected port name. Any exception from here on reaches the
                // catch, which resets the state and closes the port.
                SerialComm.Create(SelectedCOMPort);
                // After a port error no Disconnect ran, so the lost connection's handler is still
                // hooked; unhook it as Disconnect does, or every message would be handled twice.
                if( RxData != null )
                {
                    RxData.MessageReceived -= Handler_MessageReceived;
                }
                RxData = new HardwareDataExchange.RxDataHandler(SerialComm);
                RxData.MessageReceived += Handler_MessageReceived;
                TxData = new HardwareDataExchange.TxDataHandler(SerialComm);

                // Connected is set before the version query. Ready_To_Receive follows even when no
                // valid version came back; an empty DeviceSoftwareVersion marks that case. A
                // disconnect or port error during the query leaves the state it set.
                CommState = CommStates.Connected;

                await SetSoftwareVersion();
                if( CommState == CommStates.Connected )
                {
                    CommState = CommStates.Ready_To_Receive;
                }
            }
            catch( Exception e )
            {
                // The failure ends in Not_Connected, and ConnectionError shows "Error: " followed
                // by the exception text.
                CommState = CommStates.Not_Connected;
                Console.WriteLine(e.Message);
                Model.DataLogger.WriteLine( "PortViewModel::Connect(), Exception: " + e.Message, true );
                ConnectionError = "Error: " + e.Message;

                ClosePort();
            }
        }

        /// <summary>
        /// Restores the saved port only if its name is in the list. Assigning SelectedCOMPort then
        /// saves and connects, but nothing happens if that name is already selected.
        /// </summary>
        public void Create()
        {
            string comPort = settingsManager.DeviceSettings.ComPort;

            if( COMPorts.Contains( comPort ) )
            {
                SelectedCOMPort = comPort;
            }
        }

        /// <summary>
        /// Only Exam_In_Progress counts, so Connecting, Connected and Ready_To_Receive all give
        /// false.
        /// </summary>
        public bool DataTransferInProgress()
        {
            return ( CommState == CommStates.Exam_In_Progress );
        }

        public void Disconnect()
        {
            // The query is cancelled before the state drops. A Connect awaiting SetSoftwareVersion
            // then resumes, sees Not_Connected and does not move on to Ready_To_Receive.
            CancelSetSoftwareVersion();
            CommState = CommStates.Not_Connected;
            ConnectionError = string.Empty;
            RxData.MessageReceived -= Handler_MessageReceived;
            RxData = null;

            SerialComm.Destroy();
        }

        public void GetAvailableCOMPorts()
        {
            var ports = SerialPort.GetPortNames();
            // Array.Sort compares whole strings, so "COM10" sorts before "COM2".
            Array.Sort( ports );

            // The new collection is assigned through the COMPorts setter, so each Add below raises
            // PropertyChanged for COMPorts.
            COMPorts = new ObservableCollection<string>();

            foreach( var port in ports )
            {
                COMPorts.Add( port );
            }
        }

        /// <summary>
        /// There is no timeout here. The returned task finishes only when Handler_MessageReceived
        /// completes the source, and SetSoftwareVersion races it against a delay.
        /// </summary>
        private async Task< string > GetSoftwareVersionAsync( CancellationToken cancellationToken )
        {
            try
            {
                // The source must exist before the command is sent, because the reply may arrive
                // before the await is reached.
                getVersion_CompletionSource = new TaskCompletionSource<string>();

                // Sending on a pool thread lets the await below start at once. The token stops the
                // send only if it is cancelled before the send runs.
                Task.Run( () =>
                {
                    TxData.SendMessage( GET_SW_VERS_CMD );
                }, cancellationToken );

                return await getVersion_CompletionSource.Task;
            }
            catch( Exception e )
            {
                Model.DataLogger.WriteLine( "PortViewModel::GetSoftwareVersionAsync(), Exception: " + e.Message, true );
            }

            return string.Empty;
        }

        private void Handler_MessageReceived( object sender, byte[] rxBytes )
        {
            string rxMessage = Encoding.Default.GetString( rxBytes );
            Model.DataLogger.WriteLine( "PortViewModel::Handler_MessageReceived():" + rxMessage.Trim() + ":", true );

            if( softwareVersionRequested )
            {
                // The flag is cleared before parsing, so exactly one message answers a query
                // whether or not it parses.
                softwareVersionRequested = false;
                // Line endings are stripped, so a reply of "1.5\r\n" parses as 1.5, meets
                // DEVICE_VERSION_MIN and becomes the version. A reply of "1.4" or "OK" completes
                // the query with an empty string.
                rxMessage = rxMessage.Replace( "\r", "" ).Replace( "\n", "" );

                // The device writes a decimal point whatever the culture.
                if( double.TryParse( rxMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double version ) )
                {
                    if( version >= DEVICE_VERSION_MIN )
                    {
                        getVersion_CompletionSource.TrySetResult( rxMessage );
                    }
                    else
                    {
                        getVersion_CompletionSource.TrySetResult( string.Empty );
                    }
                }
                else
                {
                    getVersion_CompletionSource.TrySetResult( string.Empty );
                }
            }

            // Every message is forwarded, the version reply included. That reply goes out with CR
            // and LF removed, and other messages go out unchanged.
            MessageReceived?.Invoke( this, rxMessage );
        }

        private void Handler_SerialPortException( object sender, string e )
        {
            // Only active states are dropped, so an error while already Not_Connected leaves
            // ConnectionError as it was.
            if( ( CommState == CommStates.Connecting ) ||
                ( CommState == CommStates.Connected ) ||
                ( CommState == CommStates.Ready_To_Receive ) ||
                ( CommState == CommStates.Exam_In_Progress ) )
            {
                CommState = CommStates.Not_Connected;
                ConnectionError = "Serial Port Error";
            }
        }

        public bool ReadyForSelection()
        {
            return ( ( CommState == CommStates.Not_Connected )
                  || ( CommState == CommStates.Ready_To_Receive ) );
        }

        public async Task SetSoftwareVersion()
        {
            // The flag is armed before the query starts, so a reply that arrives right after the
            // send is still taken as the version.
            softwareVersionRequested = true;

            DeviceSoftwareVersion = string.Empty;

            try
            {
                getVersion_CancellationTokenSource = new CancellationTokenSource();

                Task<string> responseTask = GetSoftwareVersionAsync( getVersion_CancellationTokenSource.Token );

                Task delayTask = Task.Delay( 3000, getVersion_CancellationTokenSource.Token );

                Task version = await Task.WhenAny( responseTask, delayTask );

                if( version == delayTask )
                {
                    // On timeout the flag is cleared, so a reply that arrives later passes through
                    // Handler_MessageReceived as an ordinary message.
                    softwareVersionRequested = false;
                    DeviceSoftwareVersion = string.Empty;
                    Model.DataLogger.WriteLine( "PortViewModel::SetSoftwareVersion(), no response from device after version query.", true );
                }
                else if( version == responseTask )
                {
                    // Result does not block here, because WhenAny returns responseTask only after
                    // that task has finished.
                    DeviceSoftwareVersion = responseTask.Result;
                }
            }
            catch( Exception e )
            {
                Model.DataLogger.WriteLine( "PortViewModel::SetSoftwareVersion(), Exception: " + e.Message, true );
                DeviceSoftwareVersion = string.Empty;
            }
        }
    }
}
