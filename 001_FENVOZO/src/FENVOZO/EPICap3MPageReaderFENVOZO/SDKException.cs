using System;
using MMM.Readers;

namespace FENVOZO.EPICap3MPageReaderFENVOZO
{
    /// <summary>
    /// This exception class is used to encapsulate errors from the SDK.
    /// Most SDK calls return the result to the caller, so there is no native
    /// exception-handling for FormCapture to watch for or act upon.
    /// </summary>
    public class SDKException : Exception
    {
        /// <summary>
        /// Public SDK return value
        /// </summary>
        public ErrorCode SDKError;

        /// <summary>
        /// do-nothing constructor override
        /// </summary>
        /// <param name="error"></param>
        public SDKException(ErrorCode error)
        {
            // The base message is left empty because Message is overridden.
            this.SDKError = error;
        }

        /// <summary>
        /// This form of the exception can encapsulate an inner exception if thrown from a catch block
        /// </summary>
        /// <param name="error"></param>
        /// <param name="exInner"></param>
        public SDKException(ErrorCode error, Exception exInner) : base(null, exInner) 
        { 
            this.SDKError = error;
        }

        /// <summary>
        /// Override the Message property to show the ErrorCode string
        /// </summary>
        public override string Message
        {
            // Built from SDKError on every read. Any message or inner exception text passed to the
            // base is not included.
            get
            {
                return string.Format(Strings.ErrSDKFormat, (int)this.SDKError, this.SDKError);
            }
        }

        /// <summary>
        /// throw ON ANY FAILED RESULT since this class is auto-failure.
        /// </summary>
        /// <param name="error"></param>
        public static void CheckErr(ErrorCode error)
        {
            // Every code other than NO_ERROR_OCCURRED throws, including codes that may only be
            // warnings.
            if (error != ErrorCode.NO_ERROR_OCCURRED)
                throw new SDKException(error);
        }
    }
}
