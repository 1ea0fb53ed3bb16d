// Stand-in for the page-reader SDK (MMM.Readers): its result codes, data and event kinds,
// callbacks and settings, as far as this project uses them.
namespace MMM.Readers
{
    public enum ErrorCode
    {
        NO_ERROR_OCCURRED = 0,
        DEVICENOTFOUND_ERROR = 1,
        COMMANDTIMEDOUT_ERROR = 2,
        NODOCUMENT_ERROR = 3
    }

    public enum CheckDigitResult
    {
        IS_CORRECT,
        IS_INCORRECT,
        DESINTEGRITY_REPAIRED
    }

    // A date from a machine-readable zone: two-digit year, month and day.
    public struct Date
    {
        public int Year;
        public int Month;
        public int Day;
    }
}

namespace MMM.Readers.Modules.RF
{
    public enum TriState
    {
        STATE_FALSE,
        STATE_TRUE
    }
}

namespace MMM.Readers.FullPage
{
    public enum DataType
    {
        SSVISIBLEIMAGE,
        SSIRIMAGE,
        SSUVIMAGE,
        SSPHOTOIMAGE,
        CD_SECURITYCHECK,
        CD_CODELINEDATA,
        CD_CODELINEDATA_FROM_RFID,
        CD_GET_PASSPORT_ALLDATA,
        CD_GETDG2PHOTO
    }

    public enum EventCode
    {
        EVENT_SYSTEM_CONNECT,
        EVENT_CONNECTED,
        EVENT_DISCONNECTED,
        EVENT_OPENED,
        EVENT_OPENED_CONTENT,
        EVENT_RF_ON,
        EVENT_CLOSED,
        EVENT_READER_STATE_CHANGED
    }

    public enum ReaderState
    {
        READER_NOT_INITIALISED,
        READER_WAITING_FOR_DOCUMENT,
        READER_DOCUMENT_ON_WINDOW,
        READER_DISCONNECTED
    }

    public delegate void DataDelegate(DataType aDataType, object aData);
    public delegate void EventDelegate(EventCode aEventType);
    public delegate void ErrorDelegate(MMM.Readers.ErrorCode aErrorCode, string aErrorMessage);

    public struct RFIDSettings
    {
        public int puGetBACStatus;
        public int puDG1MRZData;
        public int puDG2FaceJPEG;
    }

    public struct DataToSendSettings
    {
        public int send;
        public int special;
        public RFIDSettings rfid;
    }

    public struct ReaderSettings
    {
        public DataToSendSettings puDataToSend;
    }
}
