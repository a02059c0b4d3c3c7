/*
 * Enumerates the device's test and report progress and the stages of the communication link.
 */
namespace DallaVel.ViewModel
{
    public enum DeviceState
    {
        Idle,
        Test_In_Progress,
        Test_Complete,
        Report_In_Progress,
        Report_Complete,
    }

    public enum CommStates
    {
        Not_Connected,
        Connecting,
        Connected,
        Ready_To_Receive,
        Exam_In_Progress,
    }
}
