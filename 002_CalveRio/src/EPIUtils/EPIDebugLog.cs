/*
 * Writes debug trace messages to a log file, but only when a named debug flag is set in the
 * registry. The constructor checks the flag through QueryDebugFlag and creates the logging object
 * only if it is set. StartLog must run before messages reach the file, because it points the log
 * at EPITraceLog.txt in the common documents folder. Each Write formats its text and sends it to
 * the console and to the log. Every public instance method swallows its own exceptions, and when
 * no logging object was created all writes do nothing.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using EPIBUILDER;


namespace EPIUtils
{
    // Encapsulates the debug log object
    internal class EPIDebugLog
    {
        // Debug registry key
        private const string stDebugRegKey =
            "Software\\CalveRio Systems\\EPIBUILDER\\6\\Debug";

        // Constructors

        public EPIDebugLog(string stRegValue)
        {
            // Any failure here, including a bad registry value, leaves m_gaerror null, so the
            // object stays silent instead of throwing.
            try
            {
                if (QueryDebugFlag(stRegValue))
                {
                    // Initialize the debug logging utility
                    m_gaerror = new GAErrorClass();
                    m_gaerror.Initialize();
                }
            }
            catch (Exception)
            { }
        }

        // Checks if the named flag exists as either an HKCU or HKLM key

        public static Boolean QueryDebugFlag(string stFlag)
        {
            int iValue = 0;
            String stRegKey = @"HKEY_CURRENT_USER\" + stDebugRegKey;
            // GetValue returns null when the key is absent and the default 0 when only the value
            // is missing; the null check covers the first case. A value that is not a DWORD makes
            // the cast throw.
            object val = Registry.GetValue(stRegKey, stFlag, 0);
            iValue = (val == null) ? 0 : (int)val;
            // HKLM is read only when HKCU gives 0 or nothing, so a nonzero HKCU value always
            // enables the flag.
            if (iValue == 0)
            {
                stRegKey = @"HKEY_LOCAL_MACHINE\" + stDebugRegKey;
                val = Registry.GetValue(stRegKey, stFlag, 0);
                iValue = (val == null) ? 0 : (int)val;
            }
            return (iValue != 0);
        }

        // Public methods

        // Starts capturing debug log output for EPIBUILDER
        public void StartLog()
        {
            try
            {
                if (m_gaerror != null)
                {
                    // Get path to common documents folder
                    const int CSIDL_COMMON_DOCUMENTS = 46;
                    const int cchMaxPath = 260;
                    StringBuilder stPath = new StringBuilder(cchMaxPath);
                    // The buffer holds 260 characters, the Windows path limit; the trailing NULs
                    // left in it are trimmed next.
                    SHGetFolderPathW(0, CSIDL_COMMON_DOCUMENTS, 0,
                        0, stPath);
                    String stLogFolder = stPath.ToString().Trim('\0');

                    // Set up log file
                    String stLogPath = Path.Combine(stLogFolder, "EPITraceLog.txt");
                    // Trace level is the most detailed level, so every traced message is recorded.
                    m_gaerror.SetLogOptions(
                        (Int16)GAErrorCategories.gaerrErrorLevel_Trace, stLogPath);
                }
            }
            catch (Exception)
            { }
        }

        // Writes a formatted line to the debug log
        public void Write(String stFormat, params object[] args)
        {
            try
            {
                if (m_gaerror != null)
                {
                    String stMessage = String.Format(stFormat, args);
                    Console.WriteLine(stMessage);
                    m_gaerror.TraceMessage((Int16)GAErrorCategories.gaerrErrorLevel_Error,
                        stMessage);
                }
            }
            catch (Exception)
            { }
        }

        public void Write(Exception ex)
        {
            try
            {
                // Write exception message and stack trace
                Write("Exception: {0}", GetExceptionMessage(ex));
                if (ex != null)
                {
                    Write(ex.StackTrace);

                    // Get and display root cause, if any
                    Exception exRootCause = ex.GetBaseException();
                    // GetBaseException returns the innermost exception, or ex itself when there is
                    // no inner one, so the root cause is written only for a chain.
                    if ((exRootCause != null) && (exRootCause != ex))
                    {
                        Write("Root cause: {0}", GetExceptionMessage(exRootCause));
                        Write(exRootCause.StackTrace);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Walks inner exceptions recursively, one line each; an InvalidOperationException "a"
        /// wrapping an ArgumentException "b" gives "InvalidOperationException:
        /// a\nArgumentException: b".
        /// </summary>
        private string GetExceptionMessage(Exception ex)
        {
            String stResult = "";

            if (ex == null)
            { stResult = "(null exception object)"; }
            else
            {
                stResult = String.Format("{0}: ", ex.GetType().Name);
                stResult += ex.Message;
                if (ex.InnerException != null)
                {
                    // If there is an inner exception, display it, too.
                    stResult += "\n" +
                       GetExceptionMessage(ex.InnerException);
                }
            }

            return stResult;
        }

        // Private methods and fields

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern uint SHGetFolderPathW(
            [In] uint hwnd,
            [In] int csidl,
            [In] uint hToken,
            [In] uint dwFlags,
            [Out,
             MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPath);

        /// <summary>
        /// Stays null unless the debug flag was set and initialization succeeded.
        /// </summary>
        private IGAError m_gaerror = null;  // Debug logging object
    }
}
