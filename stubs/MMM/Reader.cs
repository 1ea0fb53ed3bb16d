// Stand-in for the page-reader device and its SDK entry point (MMM.Readers.FullPage). The
// reader's window is the folder named by the environment variable MMM_READER_WINDOW: a *.txt
// file moved into it is a document placed on the window, that file gone is the document taken
// off, and the folder gone is the reader unplugged. A document file holds KEY=value lines: MRZ1,
// MRZ2, VISIBLE, IR, UV, PHOTO, SECURITY, CHIP_MRZ1, CHIP_MRZ2 and CHIP_PHOTO, with file names
// relative to the document file. Events are raised on the reader's own background thread.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using MMM.Readers.Modules.RF;

namespace MMM.Readers.FullPage
{
    public static class Reader
    {
        private const string stWindowVariable = "MMM_READER_WINDOW";
        private const int nPollMilliseconds = 50;

        private static readonly object s_lock = new object();
        private static EventDelegate s_onEvent;
        private static bool s_initialised;
        private static int s_generation;
        private static string s_window;
        private static ReaderState s_state = ReaderState.READER_NOT_INITIALISED;
        private static ReaderSettings s_settings;
        private static string s_docFile;
        private static Dictionary<string, string> s_doc;

        public static ErrorCode Initialise(DataDelegate aDataCallback, EventDelegate aEventCallback,
            ErrorDelegate aErrorCallback, object aReserved, bool aFlag1, bool aFlag2)
        {
            string stWindow = Environment.GetEnvironmentVariable(stWindowVariable);
            if (string.IsNullOrEmpty(stWindow) || !Directory.Exists(stWindow))
                return ErrorCode.DEVICENOTFOUND_ERROR;

            int generation;
            lock (s_lock)
            {
                s_onEvent = aEventCallback;
                s_window = Path.GetFullPath(stWindow);
                s_initialised = true;
                s_state = ReaderState.READER_WAITING_FOR_DOCUMENT;
                s_docFile = null;
                s_doc = null;
                generation = ++s_generation;
            }
            Thread thread = new Thread(() => Watch(generation));
            thread.IsBackground = true;
            thread.Start();
            return ErrorCode.NO_ERROR_OCCURRED;
        }

        public static ErrorCode Shutdown()
        {
            lock (s_lock)
            {
                s_generation++;
                s_initialised = false;
                s_state = ReaderState.READER_NOT_INITIALISED;
                s_docFile = null;
                s_doc = null;
            }
            return ErrorCode.NO_ERROR_OCCURRED;
        }

        public static bool IsInitialised()
        {
            lock (s_lock) { return s_initialised; }
        }

        public static bool IsDocumentOnWindow()
        {
            lock (s_lock) { return s_doc != null; }
        }

        public static ReaderState GetState()
        {
            lock (s_lock) { return s_state; }
        }

        // The one connected reader is named after its window folder.
        public static ErrorCode GetConnectedScanners(ref string[] aScanners)
        {
            lock (s_lock)
            {
                if (!s_initialised)
                    return ErrorCode.DEVICENOTFOUND_ERROR;
                aScanners = new string[] { Path.GetFileName(s_window.TrimEnd(Path.DirectorySeparatorChar)) };
                return ErrorCode.NO_ERROR_OCCURRED;
            }
        }

        public static ErrorCode GetSettings(out ReaderSettings aSettings)
        {
            lock (s_lock) { aSettings = s_settings; }
            return ErrorCode.NO_ERROR_OCCURRED;
        }

        public static ErrorCode UpdateSettings(ReaderSettings aSettings)
        {
            lock (s_lock) { s_settings = aSettings; }
            return ErrorCode.NO_ERROR_OCCURRED;
        }

        // Gives the placed document's data of that type, or null where the document has none.
        public static ErrorCode GetData(DataType aDataType, ref object aData)
        {
            aData = null;
            Dictionary<string, string> doc;
            lock (s_lock) { doc = s_doc; }
            if (doc == null)
                return ErrorCode.NODOCUMENT_ERROR;

            switch (aDataType)
            {
                case DataType.SSVISIBLEIMAGE: aData = LoadBitmap(doc, "VISIBLE"); break;
                case DataType.SSIRIMAGE: aData = LoadBitmap(doc, "IR"); break;
                case DataType.SSUVIMAGE: aData = LoadBitmap(doc, "UV"); break;
                case DataType.SSPHOTOIMAGE: aData = LoadBitmap(doc, "PHOTO"); break;
                case DataType.CD_SECURITYCHECK:
                    aData = doc.ContainsKey("SECURITY") ? Int32.Parse(doc["SECURITY"]) : 0;
                    break;
                case DataType.CD_CODELINEDATA: aData = Codeline(doc, "MRZ1", "MRZ2"); break;
                case DataType.CD_CODELINEDATA_FROM_RFID: aData = Codeline(doc, "CHIP_MRZ1", "CHIP_MRZ2"); break;
                case DataType.CD_GET_PASSPORT_ALLDATA:
                    aData = (doc.ContainsKey("CHIP_MRZ1") && doc.ContainsKey("CHIP_MRZ2")) ?
                        TriState.STATE_TRUE : TriState.STATE_FALSE;
                    break;
                case DataType.CD_GETDG2PHOTO:
                    if (doc.ContainsKey("CHIP_PHOTO"))
                        aData = File.ReadAllBytes(doc["CHIP_PHOTO"]);
                    break;
            }
            return ErrorCode.NO_ERROR_OCCURRED;
        }

        private static Bitmap LoadBitmap(Dictionary<string, string> doc, string stKey)
        {
            if (!doc.ContainsKey(stKey))
                return null;
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(doc[stKey])))
            using (Image image = Image.FromStream(ms))
            {
                return new Bitmap(image);
            }
        }

        private static CodelineData Codeline(Dictionary<string, string> doc, string stKey1, string stKey2)
        {
            if (!doc.ContainsKey(stKey1) || !doc.ContainsKey(stKey2))
                return null;
            return new CodelineData(doc[stKey1], doc[stKey2]);
        }

        // Reads KEY=value lines; file names become paths beside the document file.
        private static Dictionary<string, string> ReadDocument(string stFile)
        {
            Dictionary<string, string> doc = new Dictionary<string, string>();
            string stFolder = Path.GetDirectoryName(stFile);
            foreach (string stLine in File.ReadAllLines(stFile))
            {
                int i = stLine.IndexOf('=');
                if (i <= 0)
                    continue;
                string stKey = stLine.Substring(0, i).Trim().ToUpperInvariant();
                string stValue = stLine.Substring(i + 1).Trim();
                if (stKey.StartsWith("MRZ") || stKey.StartsWith("CHIP_MRZ") || stKey == "SECURITY")
                    doc[stKey] = stValue;
                else
                    doc[stKey] = Path.Combine(stFolder, stValue);
            }
            return doc;
        }

        private static void Raise(int generation, EventCode code)
        {
            EventDelegate onEvent;
            lock (s_lock)
            {
                if (generation != s_generation)
                    return;
                onEvent = s_onEvent;
            }
            if (onEvent != null)
                onEvent(code);
        }

        private static bool IsCurrent(int generation)
        {
            lock (s_lock) { return generation == s_generation; }
        }

        // The reader's own thread: connects, then watches the window until shut down or unplugged.
        private static void Watch(int generation)
        {
            Raise(generation, EventCode.EVENT_SYSTEM_CONNECT);
            Raise(generation, EventCode.EVENT_CONNECTED);
            string stWindow;
            lock (s_lock) { stWindow = s_window; }

            while (IsCurrent(generation))
            {
                try
                {
                    if (!Directory.Exists(stWindow))
                    {
                        lock (s_lock)
                        {
                            s_state = ReaderState.READER_DISCONNECTED;
                            s_docFile = null;
                            s_doc = null;
                        }
                        Raise(generation, EventCode.EVENT_DISCONNECTED);
                        return;
                    }

                    string stDocFile;
                    lock (s_lock) { stDocFile = s_docFile; }
                    if (stDocFile == null)
                    {
                        string stNew = Directory.GetFiles(stWindow, "*.txt").OrderBy(f => f).FirstOrDefault();
                        if (stNew != null)
                        {
                            Dictionary<string, string> doc = ReadDocument(stNew);
                            lock (s_lock)
                            {
                                s_docFile = stNew;
                                s_doc = doc;
                                s_state = ReaderState.READER_DOCUMENT_ON_WINDOW;
                            }
                            Raise(generation, EventCode.EVENT_OPENED);
                            if (doc.Keys.Any(k => k.StartsWith("CHIP_")))
                                Raise(generation, EventCode.EVENT_RF_ON);
                            Raise(generation, EventCode.EVENT_OPENED_CONTENT);
                        }
                    }
                    else if (!File.Exists(stDocFile))
                    {
                        lock (s_lock)
                        {
                            s_docFile = null;
                            s_doc = null;
                            s_state = ReaderState.READER_WAITING_FOR_DOCUMENT;
                        }
                        Raise(generation, EventCode.EVENT_CLOSED);
                    }
                }
                catch (IOException)
                {
                    // The window changed while it was being read; look again.
                }
                Thread.Sleep(nPollMilliseconds);
            }
        }
    }
}
