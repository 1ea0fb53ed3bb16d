/*
 * Drives a document reader through the MMM.Readers Reader API and turns what it reports into
 * ScannerEvent notifications and a filled-in ScannedDoc. InitDevice registers three callbacks and
 * records the connected scanners' serials. After that the reader drives everything through
 * OnReaderEvent: a system connect pushes the data settings, an opened event clears the document,
 * and opened content runs GetDocumentData. GetDocumentData pulls images, security flags, the MRZ
 * and, if a chip was announced, the chip data into the shared Document. The chip branch depends on
 * ExpectChipData, which other events set and clear, so the order in which the reader sends events
 * matters.
 */
using System;
using CalveRio.EPIBuilder.EPIDocumentInfo;
using CalveRio.EPIBuilder;
using EPIUtils;
using MMM.Readers.FullPage;
using MMM.Readers;
using MMM.Readers.Modules;
using System.Drawing;
using EPIBUILDER;

namespace FENVOZO.EPICap3MPageReaderFENVOZO
{
    class Device
    {
        #region Data

        /// <summary>
        /// Must be assigned by the owner before any call, because nearly every method writes to it
        /// without a null check, including the first line of InitDevice.
        /// </summary>
        public EPIDebugLog Log;

        /// <summary>
        /// Settings and Document are only captured when InitDevice runs on an uninitialised reader;
        /// calling InitDevice again while initialised keeps the earlier objects.
        /// </summary>
        public CalveRio.EPIBuilder.EPIDocumentInfo.DocumentScanSettings Settings;
        public CalveRio.EPIBuilder.EPIDocumentInfo.ScannedDoc Document;
        /// <summary>
        /// Left null when the list of connected scanners could not be read during InitDevice.
        /// </summary>
        public CalveRio.EPIBuilder.DeviceInfoWrapper DeviceInfo;
        /// <summary>
        /// Set true by EVENT_RF_ON and false by EVENT_CLOSED; GetDocumentData reads it to decide
        /// whether to query chip data, so it starts false until a chip is announced.
        /// </summary>
        private bool ExpectChipData;

        public event EventHandler<CalveRio.EPIBuilder.EPIDocumentInfo.ScannerEventArgs> ScannerEvent;

        private void FireScannerEvent(CalveRio.EPIBuilder.EPIDocumentInfo.ScannerEventType e)
        {
            FireScannerEvent(new CalveRio.EPIBuilder.EPIDocumentInfo.ScannerEventArgs(e));
        }

        private void FireScannerEvent(CalveRio.EPIBuilder.EPIDocumentInfo.ScannerEventType e, object o)
        {
            FireScannerEvent(new CalveRio.EPIBuilder.EPIDocumentInfo.ScannerEventArgs(e, o));
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot null it; exceptions from Log or subscribers are swallowed so they never
        /// escape into reader callbacks.
        /// </summary>
        private void FireScannerEvent(CalveRio.EPIBuilder.EPIDocumentInfo.ScannerEventArgs args)
        {
            try
            {
                Log.Write("Device: FireScannerEvent: {0}", args.Event);
                EventHandler<CalveRio.EPIBuilder.EPIDocumentInfo.ScannerEventArgs> e = ScannerEvent;
                if (null != e)
                {
                    e(this, args);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Exceptions

        /// <summary>
        /// Every Reader call in this class routes its returned error code through here, so SDK
        /// failures are handled the same way at each call site.
        /// </summary>
        private static void Check(MMM.Readers.ErrorCode error)
        {
            SDKException.CheckErr(error);
        }
        #endregion

        #region Initialize/shut down

        public bool IsInitialized
        {
            get
            {
                return Reader.IsInitialised();
            }
        }

        /// <summary>
        /// Initialises the reader only once, then reads the scanner list every time; a failure in
        /// the scanner listing is tolerated, while any other failure is logged and rethrown.
        /// </summary>
        public void InitDevice(string stDevName, DocumentScanSettings settings, ScannedDoc document)
        {
            Log.Write("Device: InitDevice: {0}", stDevName);

            try
            {
                if (!IsInitialized)
                {
                    Settings = settings;
                    Document = document;
                    DeviceInfo = null;

                    // Registers OnReaderData, OnReaderEvent and OnReaderError; all later document
                    // handling arrives through these callbacks rather than through direct calls.
                    Check(Reader.Initialise(OnReaderData, OnReaderEvent, OnReaderError, null, true, false));
                }

                try
                {
                    string[] astReaders = null;
                    Check(Reader.GetConnectedScanners(ref astReaders));

                    // Serials are joined with newlines, with the separator added only once the
                    // string is non-empty, so ["A","B"] gives "A\nB" without a leading newline.
                    string stDeviceSerials = "";
                    foreach (string st in astReaders)
                    {
                        if (!string.IsNullOrEmpty(stDeviceSerials))
                        {
                            stDeviceSerials += '\n';
                        }
                        stDeviceSerials += st;
                    }
                    DeviceInfo = new DeviceInfoWrapper();
                    DeviceInfo.SetDeviceInfo("3M", null, stDeviceSerials, null, null, null);
                }
                catch
                {
                    // Only logged; InitDevice still completes, with DeviceInfo null.
                    DeviceInfo = null;
                    Log.Write("Device: Unable to set DeviceInfoWrapper");
                }

                Log.Write("Device: InitDevice: Done");
            }
            catch (Exception e)
            {
                Log.Write("Device: InitDevice: ERROR");
                Log.Write(e);
                throw;
            }

        }

        /// <summary>
        /// Does nothing if the reader was never initialised.
        /// </summary>
        public void CloseDevice()
        {
            Log.Write("Device: CloseDevice");

            if (IsInitialized)
            {
                Check(Reader.Shutdown());
                Log.Write("Device: CloseDevice: Done");
            }
        }

        /// <summary>
        /// Runs on EVENT_SYSTEM_CONNECT. It reads the current settings and writes them back
        /// modified, so settings not touched here keep their values.
        /// </summary>
        private void SetReaderDataSettings()
        {
            Log.Write("Device: SetReaderDataSettings");

            ReaderSettings expectedSettings;

            // Data and image types to send in opened event
            Check(Reader.GetSettings(out expectedSettings));
            // Set bits for images and data to send
            expectedSettings.puDataToSend.send |= (int)(SDKExtra.DataFieldToSend.AllImages |
                SDKExtra.DataFieldToSend.SSSECURITYCHECK | SDKExtra.DataFieldToSend.SSSMARTCARD);
            // Clear bits in the special data settings
            expectedSettings.puDataToSend.special &= ~(int)SDKExtra.DataFieldToSend.AllImages;
            // Set bits in the special data settings
            expectedSettings.puDataToSend.special |= (int)(SDKExtra.DataFieldToSend.SSVISIBLEIMAGE |
                SDKExtra.DataFieldToSend.SSUVIMAGE | SDKExtra.DataFieldToSend.SSPHOTOIMAGE |
                SDKExtra.DataFieldToSend.SSSECURITYCHECK);

            // The RFID request fields are set to the values shown and passed to the reader
            // unchanged.
            expectedSettings.puDataToSend.rfid.puGetBACStatus = 1;
            expectedSettings.puDataToSend.rfid.puDG1MRZData = 1;
            expectedSettings.puDataToSend.rfid.puDG2FaceJPEG = 2;

            Check(Reader.UpdateSettings(expectedSettings));
        }

        #endregion

        #region Document operations

        public bool IsDocOnScanner
        {
            get
            {
                return Reader.IsDocumentOnWindow();
            }
        }

        /// <summary>
        /// Scanning is driven by reader events, so there is nothing to trigger here.
        /// </summary>
        public void ScanDocument()
        {
            Log.Write("Device: ScanDocument: Does nothing in async mode");
        }

        /// <summary>
        /// Called from the EVENT_OPENED_CONTENT handler. The document is cleared and marked valid;
        /// any exception marks it invalid and is rethrown, and the finally block still updates the
        /// field set and fires DocComplete.
        /// </summary>
        public void GetDocumentData()
        {
            Log.Write("Device: GetDocumentData");

            Document.Clear();

            try
            {
                bool fOK;
                // One slot is reused for every GetData call, and each result is cast according to
                // the DataType requested.
                object oData = null;
                Document.Data.IsValid = true;

                // Only the configured image types that SDKImageTypeToGet can map are requested;
                // the others are skipped without any result.
                foreach (DocImageType it in Settings.ImageTypes)
                {
                    DataType iDataType;
                    if (SDKImageTypeToGet(it, out iDataType))
                    {
                        Check(Reader.GetData(iDataType, ref oData));
                        if (null != oData)
                        {
                            Image image = (Image)oData;
                            IGAImage gaImage = ImageUtils.ConvertImageToGAImage(image);
                            Document.AddImage(it, gaImage);
                            FireScannerEvent(ScannerEventType.GotImage, it);
                        }
                    }
                }

                // Security checks
                Check(Reader.GetData(DataType.CD_SECURITYCHECK, ref oData));
                Log.Write("Device: ScanDocument: CD_SECURITYCHECK: {0}", oData);
                {
                    // Bit 0 decides the IR test, and the UV test (bit 1) is only recorded when IR
                    // passes. For example, 2 gives IR pass and UV fail, while 3 gives IR fail and
                    // no UV result.
                    Int32 iData = (Int32)oData;
                    fOK = (0 == (iData & 1)); // BSCIR_UNREADABLESECTION
                    Document.TestResult(Strings.TestIRCheck, fOK);
                    if (fOK)
                    {
                        Document.TestResult(Strings.TestUVCheck, (0 == (iData & 2))); // BSCUV_POORAPPEARANCE
                    }
                }

                // MRZ
                Check(Reader.GetData(DataType.CD_CODELINEDATA, ref oData));
                MMM.Readers.CodelineData codelineData = (CodelineData)oData;

                // The optical MRZ counts only if its check digits are correct; the birth and
                // expiry tests are recorded only after a successful parse.
                fOK = (codelineData.CodelineValidationResult == CheckDigitResult.IS_CORRECT);
                Document.TestResult(Strings.TestMRZChecksum, fOK);
                if (fOK)
                {
                    ParseMRZData(codelineData, Document);
                    Document.HasData = true;
                    Log.Write("Device: ScanDocument: Got MRZ data: {0}", Document.Data.DocNumber);

                    // The birth date must lie in the past and the expiry date in the future.
                    Document.TestResult(Strings.TestBirthDate, ICAODateUtils.IsPast(Document.Data.BirthDate));
                    Document.TestResult(Strings.TestExpiryDate, ICAODateUtils.IsFuture(Document.Data.ExpiryDate));
                }
                else
                {
                    Log.Write("Device: ScanDocument: Failed to read MRZ data");
                }

                //e-passport
                if (!ExpectChipData)
                {
                    Log.Write("Device: ScanDocument: No e-passport chip");
                }
                else
                {
                    Log.Write("Device: ScanDocument: Getting e-passport data");
                    // The chip read result is a tri-state, and only STATE_TRUE counts as success.
                    Check(Reader.GetData(DataType.CD_GET_PASSPORT_ALLDATA, ref oData));
                    MMM.Readers.Modules.RF.TriState tri = (MMM.Readers.Modules.RF.TriState)oData;
                    fOK = (tri == MMM.Readers.Modules.RF.TriState.STATE_TRUE);
                    Document.TestResult(Strings.TestReadChipMRZ, fOK);
                    if (!fOK)
                    {
                        Log.Write("Device: ScanDocument: Failed to read e-passport data");
                    }
                    else
                    {
                        Check(Reader.GetData(DataType.CD_CODELINEDATA_FROM_RFID, ref oData));
                        codelineData = (CodelineData)oData;

                        // Save MRZ for comparison
                        string stMRZ1 = Document.Data.MRZ1;
                        string stMRZ2 = Document.Data.MRZ2;

                        // Unlike the optical read, a chip MRZ with a repaired integrity result is
                        // also accepted.
                        fOK = (codelineData.CodelineValidationResult == CheckDigitResult.IS_CORRECT) ||
                              (codelineData.CodelineValidationResult == CheckDigitResult.DESINTEGRITY_REPAIRED);
                        if (fOK)
                        {
                            // After this parse, all MRZ-derived fields hold the chip values.
                            ParseMRZData(codelineData, Document);
                            Document.HasChipData = true;

                            fOK = (stMRZ1 == Document.Data.MRZ1) && (stMRZ2 == Document.Data.MRZ2);
                            Document.TestResult(Strings.TestMatchChipMRZ, fOK);
                            Log.Write("Device: ScanDocument: Got chip MRZ data: {0}", Document.Data.DocNumber);
                        }
                        else
                        {
                            Log.Write("Device: ScanDocument: Failed to read chip MRZ data");
                        }

                        // The chip photo is requested whether or not the chip MRZ parsed. It is
                        // stored under the same Photo type that the optical image loop can use.
                        Check(Reader.GetData(DataType.CD_GETDG2PHOTO, ref oData));
                        Document.TestResult(Strings.TestReadChipPhoto, (null != oData));
                        if (null != oData)
                        {
                            Log.Write("Device: ScanDocument: Got chip photo");
                            IGAImage gaImage = ImageUtils.LoadGAImageFromMemory((byte[])oData, ImageFormat.FE_JPEG);
                            Document.AddImage(DocImageType.Photo, gaImage);
                            FireScannerEvent(ScannerEventType.GotImage, DocImageType.Photo);
                        }

                    }
                }
            }
            catch (Exception)
            {
                Document.Data.IsValid = false;
                throw;
            }
            finally
            {
                // Runs on success and failure, so listeners always get DocComplete once per call.
                Document.Data.UpdateFieldSet();
                FireScannerEvent(ScannerEventType.DocComplete);
            }

            Log.Write("Device: GetDocumentData: Done");
        }

        /// <summary>
        /// Copies the MRZ fields into doc.Data. Line1 must be at least two characters long, or
        /// Substring throws.
        /// </summary>
        private void ParseMRZData(CodelineData data, CalveRio.EPIBuilder.EPIDocumentInfo.ScannedDoc doc)
        {
            // Required
            doc.Data.DocType = data.Line1.Substring(0, 2);
            doc.Data.DocNumber = data.DocNumber;
            doc.Data.Surname = data.Surname;
            doc.Data.GivenName = data.Forenames;
            // ShortSex holds a character code and is cast back to its character.
            doc.Data.Gender = ((char)data.ShortSex).ToString();
            doc.Data.Nationality = data.Nationality;
            doc.Data.BirthDate = ConvertDate(data.DateOfBirth, false);
            doc.Data.ExpiryDate = ConvertDate(data.ExpiryDate, true);
            doc.Data.IssuingCountry = data.IssuingState;
            // Line2 must be at least 42 characters long; in the 44-character passport line,
            // positions 28 to 41 are the optional personal data field.
            if (data.Line2.Length >= 42)
            {
                doc.Data.OtherData = data.Line2.Substring(28, 14);
            }
            doc.Data.MRZ1 = data.Line1;
            doc.Data.MRZ2 = data.Line2;
        }

        /// <summary>
        /// The flag tells the date helper which way to resolve the MRZ date; it is true only for
        /// expiry dates.
        /// </summary>
        private static DateTime ConvertDate(MMM.Readers.Date dateIn, bool fFuture)
        {
            return ICAODateUtils.ConvertMRZDate(dateIn.Year, dateIn.Month, dateIn.Day, fFuture);
        }



        #endregion

        #region Utils
        /// <summary>
        /// Maps an image type to its send-mask bit. For any other type it returns false, and
        /// SSCODELINE is only a value for the out parameter.
        /// </summary>
        bool SDKImageTypeToSend(CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType itIn, out SDKExtra.DataFieldToSend itOut)
        {
            bool fOK = true;
            switch (itIn)
            {
                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Visible: itOut = SDKExtra.DataFieldToSend.SSVISIBLEIMAGE; break;
                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Infrared: itOut = SDKExtra.DataFieldToSend.SSIRIMAGE; break;
                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Ultraviolet: itOut = SDKExtra.DataFieldToSend.SSUVIMAGE; break;

                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Photo: itOut = SDKExtra.DataFieldToSend.SSPHOTOIMAGE; break;

                default: fOK = false; itOut = SDKExtra.DataFieldToSend.SSCODELINE; break;
            }

            return fOK;
        }

        /// <summary>
        /// Maps an image type to the DataType used with GetData. Unmapped types return false, with
        /// a default out value that callers must not use.
        /// </summary>
        bool SDKImageTypeToGet(CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType itIn, out DataType itOut)
        {
            bool fOK = true;
            switch (itIn)
            {
                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Visible: itOut = DataType.SSVISIBLEIMAGE; break;
                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Infrared: itOut = DataType.SSIRIMAGE; break;
                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Ultraviolet: itOut = DataType.SSUVIMAGE; break;

                case CalveRio.EPIBuilder.EPIDocumentInfo.DocImageType.Photo: itOut = DataType.SSPHOTOIMAGE; break;

                default: fOK = false; itOut = default(DataType); break;
            }

            return fOK;
        }

        #endregion

        #region Reader event handlers

        /// <summary>
        /// Data is not consumed here; GetDocumentData pulls each item with Reader.GetData instead.
        /// </summary>
        private void OnReaderData(DataType aDataType, object aData)
        {
        }

        /// <summary>
        /// Dispatches reader events. Exceptions, including those rethrown by GetDocumentData, are
        /// logged and go no further.
        /// </summary>
        private void OnReaderEvent(EventCode aEventType)
        {
            try
            {
                Log.Write("Device: OnReaderEvent: {0}", aEventType);

                switch (aEventType)
                {
                    case EventCode.EVENT_SYSTEM_CONNECT:
                        SetReaderDataSettings();
                        break;

                    case EventCode.EVENT_CONNECTED:
                        {
                            FireScannerEvent(ScannerEventType.Ready);
                            break;
                        }

                    case EventCode.EVENT_DISCONNECTED:
                        {
                            FireScannerEvent(ScannerEventType.Disconnected);
                            break;
                        }

                    case EventCode.EVENT_OPENED:
                        // DocInserted is fired before the document is cleared.
                        FireScannerEvent(ScannerEventType.DocInserted);
                        Document.Clear();
                        break;

                    case EventCode.EVENT_OPENED_CONTENT:
                        GetDocumentData();
                        break;

                    // The chip flag only survives between RF_ON and CLOSED, so it is valid only if
                    // RF_ON arrives before the opened content for the same document.
                    case EventCode.EVENT_RF_ON:
                        ExpectChipData = true;
                        break;

                    case EventCode.EVENT_CLOSED:
                        ExpectChipData = false;
                        break;

                    case EventCode.EVENT_READER_STATE_CHANGED:
                        Log.Write("Device: READER_STATE_CHANGED: {0}", Reader.GetState());
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        private void OnReaderError(ErrorCode aErrorCode, string aErrorMessage)
        {
            Log.Write("Device: OnReaderError: ERROR: {0} {1}", aErrorCode, aErrorMessage);
            // Device-not-found and command timeouts are only logged; every other error is
            // forwarded to listeners as an Error event carrying the message.
            if ((ErrorCode.DEVICENOTFOUND_ERROR != aErrorCode) &&
                (ErrorCode.COMMANDTIMEDOUT_ERROR != aErrorCode))
            {
                FireScannerEvent(ScannerEventType.Error, aErrorMessage);
            }
        }

        #endregion

    }
}
