using System.Drawing.Imaging;
using EPIUtils;

namespace EPIUtils
{
    /// <summary>
    /// Static utility class to fire events into an EPIBUILDER update object; called from plugins 
    /// that want detailed status flow to go to the console.
    /// </summary>
    internal static class CaptureEventUtils
    {
        /// <summary>
        /// Write an event to the log and the optional EPICaptureCallback
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="oSource"></param>
        /// <param name="oInfo"></param>
        /// <param name="callback"></param>
        /// <param name="log"></param>
        public static void LogEPIEvent(EPIBUILDER.EPIEventType eventType, object oSource, 
            object oInfo, EPIBUILDER.IEPICaptureCallback callback, EPIDebugLog log)
        {
            try
            {
                // Only callbacks that implement IEPICaptureCallback2 receive events. A null or
                // older callback is silently skipped.
                EPIBUILDER.IEPICaptureCallback2 callback2 = callback as EPIBUILDER.IEPICaptureCallback2;
                if (callback2 != null)
                {
                    EPIBUILDER.EPIEvent epievent = new EPIBUILDER.EPIEventClass();

                    epievent.Event = eventType;

                    // The source is identified by the GUID of its type, not by the instance.
                    if (oSource != null)
                        epievent.Source = oSource.GetType().GUID;
                    epievent.Info = oInfo;
                    callback2.CaptureEvent(epievent);
                }
            }
            catch { }
            // EPIBUILDER event logging is a separate mechanism from the debug-only log
            try
            {
                // This is in its own try so a failing callback cannot stop the log line, and
                // neither can throw into the caller.
                if (log != null)
                    log.Write("EPICaptureEvent: {0}", eventType);
            }
            catch { }
        }
    }
}
