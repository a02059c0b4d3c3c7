/*
 * Lets a view model take data from a received-message parser or from test data.
 */
using DallaVel.Model;

namespace DallaVel.ViewModel
{
    public interface IParsedDataViewModel
    {
        void SetData(ReceivedDataParserBase rdp);
        void SetData(TestDataBase tdb);
    }
}
