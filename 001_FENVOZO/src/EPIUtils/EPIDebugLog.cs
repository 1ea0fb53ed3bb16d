using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace EPIUtils
{
    /// <summary>
    /// Manage the logging and tracing output of a plugin DLL
    /// </summary>
    /// <remarks>
    /// Provide an advanced logging facility for EPIBUILDER plugins that tests for a registry key to either 
    /// activate tracing or remain silent for best-case performance in production environments.
    /// </remarks>
    internal class EPIDebugLog
    {
        /// <summary>
        /// Read under both HKCU and HKLM. Any non-zero value under either one enables logging.
        /// </summary>
        const string stDebugRegKey = @"Software\CalveRio Systems\EPIBUILDER\6\Debug";
        const Int32 CSIDL_COMMON_DOCUMENTS = 0x002e;
        const int cchMaxPath = 260;

        private EPIBUILDER.IGAError gaerror;

        // Known folder macro not available; get common documents location because it is accessible
        // by installer, user and operator accounts of EPIBUILDER.
        [DllImport("shell32.dll")]
        static extern UInt32 SHGetFolderPathW(
            UInt32 hwnd,
            [In]    Int32 csidl,
            UInt32 hToken,
            UInt32 dwFlags,
            [MarshalAs(UnmanagedType.LPWStr)] String pszPath
        );

        /// <summary>
        /// Construct a log object that is active if a registry policy is set
        /// </summary>
        public EPIDebugLog(string stRegValue)
        {
            // When the flag is off, gaerror stays null and every Write is a no-op. Any failure
            // here is swallowed so logging can never stop the plugin.
            try
            {
                // Test for values in HKCU and HKLM debug keys. If at least one is non-zero,
                // use the GAError object to control and capture debug and trace messages
                if (QueryDebugFlag(stRegValue))
                {
                    this.gaerror = new EPIBUILDER.GAErrorClass();
                    this.gaerror.Initialize();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// HKCU wins; HKLM is read only when the HKCU value is zero or missing. GetValue returns
        /// null for a missing key and 0 for a missing value. A value that is not a DWORD throws on
        /// the cast.
        /// </summary>
        public static bool QueryDebugFlag(string stFlag)
        {
            int nValue = 0;
            string stRegKey;
            object oValue;

            stRegKey = @"HKEY_CURRENT_USER\" + stDebugRegKey;
            oValue = Registry.GetValue(stRegKey, stFlag, 0);
            nValue = (oValue == null) ? 0 : (int)oValue;

            if (nValue == 0)
            {
                stRegKey = @"HKEY_LOCAL_MACHINE\" + stDebugRegKey;
                oValue = Registry.GetValue(stRegKey, stFlag, 0);
                nValue = (oValue == null) ? 0 : (int)oValue;
            }
            return (nValue != 0);
        }

        /// <summary>
        /// Start logging to a text file if logging is active
        /// </summary>
        public void StartLog()
        {
            try
            {
                if (this.gaerror != null)
                {
                    // The API writes into this preallocated 260-character buffer in place. The
                    // unused trailing nulls are trimmed afterwards.
                    string stLogPath = new string('\0', cchMaxPath);
                    SHGetFolderPathW(0, CSIDL_COMMON_DOCUMENTS, 0, 0, stLogPath);
                    string stLogFolder = stLogPath.Trim(new char[] { '\0' });
                    string stFileName = Path.Combine(stLogFolder, "EPITraceLog.txt");

                    // Activate text file trace logging
                    this.gaerror.SetLogOptions(
                        (short)EPIBUILDER.GAErrorCategories.gaerrErrorLevel_Trace, stFileName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write a message to the log if logging is active.
        /// </summary>
        /// <param name="stFormat"></param>
        /// <param name="args"></param>
        public void Write(string stFormat, params object[] args)
        {
            try
            {
                // Formatting happens only when logging is active, so disabled logging costs just a
                // null check.
                if (this.gaerror != null)
                {
                    string stMessage = string.Format(stFormat, args);
                    // Write to Console and log if present
                    Console.WriteLine(stMessage);
                    this.gaerror.TraceMessage(
                        (short)EPIBUILDER.GAErrorCategories.gaerrErrorLevel_Error, stMessage);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write an exception to the log if logging is active
        /// </summary>
        /// <param name="ex"></param>
        public void Write(Exception ex)
        {
            // A null exception is logged as a placeholder instead of throwing.
            try
            {
                Write("Exception: {0}", GetExceptionMessage(ex));
                if (ex != null)
                {
                    Write(ex.StackTrace);
                    // The root cause is logged separately only when it differs from the top
                    // exception, to avoid printing it twice.
                    Exception exRoot = ex.GetBaseException();
                    if (exRoot != null && exRoot != ex)
                    {
                        Write("Root cause: {0}", GetExceptionMessage(exRoot));
                        Write(exRoot.StackTrace);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private string GetExceptionMessage(Exception ex)
        {
            string stMessage = "";

            if (ex == null)
                stMessage = "(null exception object)";
            else
            {
                stMessage = string.Format("{0}: ", ex.GetType().Name);
                stMessage += ex.Message;
                if (ex.InnerException != null)
                    stMessage += "\n" + GetExceptionMessage(ex.InnerException);
            }

            return stMessage;
        }
    }
}
