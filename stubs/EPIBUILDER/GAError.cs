// Stand-in for the capture host's trace log object (EPIBUILDER): messages at or below the chosen
// level are appended to the log file once one is set.
using System;
using System.IO;

namespace EPIBUILDER
{
    public enum GAErrorCategories
    {
        gaerrErrorLevel_Error = 1,
        gaerrErrorLevel_Trace = 3
    }

    public interface IGAError
    {
        void Initialize();
        void SetLogOptions(short nLevel, string stLogFile);
        void TraceMessage(short nLevel, string stMessage);
    }

    public class GAErrorClass : IGAError
    {
        private short m_nLevel;
        private string m_stLogFile;

        public void Initialize()
        {
            m_nLevel = 0;
            m_stLogFile = null;
        }

        public void SetLogOptions(short nLevel, string stLogFile)
        {
            m_nLevel = nLevel;
            m_stLogFile = stLogFile;
        }

        public void TraceMessage(short nLevel, string stMessage)
        {
            if (m_stLogFile != null && nLevel <= m_nLevel)
                File.AppendAllText(m_stLogFile, stMessage + Environment.NewLine);
        }
    }
}
