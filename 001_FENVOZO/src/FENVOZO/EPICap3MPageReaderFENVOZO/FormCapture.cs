/*
 * Runs a modal dialog that drives one document scan and lets the operator accept or reject the
 * result. Once the dialog is shown, the device is initialized. Scanner events, subscribed in Load
 * and removed in FormClosing, are passed to the UI thread through Invoke: DocInserted clears the
 * display and marks a scan as started, GotImage fills the photo or page picture, progress events
 * update the prompt, and DocComplete copies the ScannedDoc fields into the labels. The buttons are
 * enabled stage by stage, and the dialog closes with OK, with Cancel, or with Abort and Error set
 * if initialization failed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MMM.Readers;
using EPIUtils;
using CalveRio.EPIBuilder;
using CalveRio.EPIBuilder.EPIDocumentInfo;

namespace FENVOZO.EPICap3MPageReaderFENVOZO
{
    internal partial class FormCapture : Form
    {
        private string DeviceName;
        private DocumentScanSettings Settings;
        private ScannedDoc Document;
        private Device Device;
        private EPIDebugLog Log;
        private bool IsScanning;

        /// <summary>
        /// Set only when device initialization in FormCapture_Shown throws; the caller reads it
        /// after the dialog returns DialogResult.Abort.
        /// </summary>
        public Exception Error { get; private set; }

        public FormCapture(string stDevice, DocumentScanSettings settings, ScannedDoc doc, 
            Device device, EPIDebugLog log)
        {
            this.DeviceName = stDevice;
            this.Settings = settings;
            this.Document = doc;
            this.Device = device;
            this.Log = log;
            this.IsScanning = false;

            InitializeComponent();
            // Rescan starts hidden; later code only changes its Enabled state, never Visible.
            btnRescan.Visible = false;
            btnRescan.Enabled = false;
        }

        #region Interface to UI

        private void ShowPrompt(string st)
        {
            ShowPrompt(st, false);
        }

        private void ShowPrompt(string st, bool fError)
        {
            txtPrompt.Text = st;
            txtPrompt.ForeColor = fError ? Color.Red : SystemColors.ControlText;
            txtPrompt.Refresh();
        }

        private void ShowError()
        {
            ShowError(Strings.PromptError);
        }

        private void ShowError(string st)
        {
            // Extract the first line of text
            int n;
            char[] achBreaks = { '\r', '\n' };
            // Keeps only the text before the first CR or LF so a multi-line exception message fits
            // the prompt; for example "Timeout\r\nat ..." becomes "Timeout". A break at index 0
            // leaves the string whole.
            if ((n = st.IndexOfAny(achBreaks)) > 0)
                st = st.Substring(0, n);
            ShowPrompt(st, true);
        }

        private void ClearDisplay()
        {
            // The using block disposes each previous image once it is detached from its control.
            using (Image old = picPhoto.Image)
                picPhoto.Image = null;
            using (Image old = picDocument.Image)
                picDocument.Image = null;
            txtDocType.Text = null;
            txtName.Text = null;
            txtMRZ.Text = null;
            txtTestsPassed.Text = null;
            txtTestsFailed.Text = null;
            Refresh();
        }
        #endregion

        /// <summary>
        /// Called on the UI thread for DocInserted or the Rescan button. It clears the old results
        /// and disables every button until DocComplete, and sets IsScanning so FinishScanDocument
        /// knows a scan was started.
        /// </summary>
        private void StartScanDocument()
        {
            Log.Write("FormCapture: StartScanDocument");
            ClearDisplay();
            ShowPrompt(Strings.PromptScanning);
            btnOK.Enabled = false;
            btnReject.Enabled = false;
            btnRescan.Enabled = false;
            try {
                if (!IsScanning) {
                    IsScanning = true;
                }
                Log.Write("FormCapture: StartScanDocument: Done");
            } catch (Exception ex) {
                Log.Write("FormCapture: StartScanDocument: ERROR");
                Log.Write(ex);
                ShowError(String.Format(Strings.PromptErrorFormat, ex.Message));
                btnOK.Enabled = false;
                btnReject.Enabled = true;
                btnRescan.Enabled = true;
                btnRescan.Focus();
            }
        }

        private void FinishScanDocument()
        {
            Log.Write("FormCapture: FinishScanDocument");
            try {
                // A DocComplete that arrives without a preceding StartScanDocument leaves the
                // display untouched.
                if (IsScanning) {
                    txtDocType.Text = Document.Data.DocTypeName;
                    txtName.Text = Document.Data.GivenName + ' ' + Document.Data.Surname;
                    txtMRZ.Text = Document.Data.MRZ1 + '\n' + Document.Data.MRZ2;
                    txtTestsPassed.Text = Document.Data.TestsPassed;
                    txtTestsFailed.Text = Document.Data.TestsFailed;

                    btnOK.Enabled = true;
                    btnReject.Enabled = true;
                    btnRescan.Enabled = true;
                    // All three buttons are enabled either way. Focus goes to OK for a valid
                    // document and to Reject otherwise, so Enter picks the expected action.
                    if (Document.Data.IsValid)
                    {
                        ShowPrompt(Strings.PromptDocValid);
                        btnOK.Focus();
                    }
                    else
                    {
                        ShowError(Strings.PromptDocInvalid);
                        btnReject.Focus();
                    }
                }
                Log.Write("FormCapture: FinishScanDocument: Done");
            } catch (Exception ex) {
                Log.Write("FormCapture: FinishScanDocument: ERROR");
                Log.Write(ex);
                ShowError(String.Format(Strings.PromptErrorFormat, ex.Message));
                btnOK.Enabled = false;
                btnReject.Enabled = true;
                btnRescan.Enabled = true;
                btnRescan.Focus();
            } finally {
                // Reset in finally so a second DocComplete with no new insertion does not repaint
                // the display.
                IsScanning = false;
            }
        }

        /// <summary>
        /// Routes Visible images to the page picture and Photo images to the portrait; other image
        /// types are ignored.
        /// </summary>
        private void UpdateImage(DocImageType imageType)
        {
            if (imageType == DocImageType.Visible)
                UpdateImage(imageType, picDocument);
            if (imageType == DocImageType.Photo)
                UpdateImage(imageType, picPhoto);
        }

        private void UpdateImage(DocImageType imageType, PictureBox control)
        {
            Image image = null;
            var img = this.Document.GetImage(imageType);
            // A null image from the document leaves image null and so clears the box; the old
            // image is disposed after the swap.
            if (img != null)
                image = ImageUtils.ConvertGAImageToImage(img);
            using (Image old = control.Image)
                control.Image = image;
            control.Refresh();
        }

        private void FormCapture_Load(object sender, EventArgs e)
        {
            btnOK.Enabled = false;
            btnReject.Enabled = false;
            btnRescan.Enabled = false;

            ShowPrompt(Strings.PromptInitializing);

            // Subscribed before Shown initializes the device. FormClosing removes the handler with
            // a new but equal delegate, which C# matches by target and method.
            Device.ScannerEvent += new EventHandler<ScannerEventArgs>(OnScannerEvent);
        }

        private void FormCapture_FormClosing(object sender, FormClosingEventArgs e)
        {
            Device.ScannerEvent -= new EventHandler<ScannerEventArgs>(OnScannerEvent);
        }

        private void FormCapture_Shown(object sender, EventArgs e)
        {
            try
            {
                Refresh();
                Log.Write("FormCapture: Initializing the scanner");
                // Runs after Refresh so the dialog and its Initializing prompt are painted before
                // the device call occupies the UI thread.
                Device.InitDevice(DeviceName, Settings, Document);
                ShowPrompt(Strings.PromptInsertDoc);
                btnOK.Enabled = false;
                btnReject.Enabled = false;
                btnRescan.Enabled = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                // Abort together with Error lets the caller tell a device failure apart from a
                // user Cancel.
                DialogResult = DialogResult.Abort;
                Close();
            }
        }

        /// <summary>
        /// Rejecting discards the displayed result and waits for another insertion while the dialog
        /// stays open.
        /// </summary>
        private void btnReject_Click(object sender, EventArgs e)
        {
            ClearDisplay();
            ShowPrompt(Strings.PromptInsertDoc);
            btnOK.Enabled = false;
            btnReject.Enabled = false;
            btnRescan.Enabled = true;
        }

        private void btnRescan_Click(object sender, EventArgs e)
        {
            StartScanDocument();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Accepting a document that failed validation needs an explicit Yes; No is the default
            // button, so pressing Enter keeps the dialog open.
            if (!Document.Data.IsValid)
            {
                DialogResult r = MessageBox.Show(Strings.PromptAcceptInvalid, Strings.PluginLongName,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (r != DialogResult.Yes)
                    return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Invoke runs each handler synchronously on the thread that owns the form, since WinForms
        /// controls must be updated from their creating thread; event types not listed are only
        /// logged.
        /// </summary>
        private void OnScannerEvent(object sender, ScannerEventArgs args)
        {
            Log.Write("FormCapture: Notify: {0}", args.Event);
            switch (args.Event)
            {
                case ScannerEventType.DocInserted:
                    Invoke(new Action(StartScanDocument));
                    break;
                case ScannerEventType.GotImage:
                    // For GotImage, args.Data carries the DocImageType, which is cast before being
                    // passed to UpdateImage.
                    Invoke(new Action<DocImageType>(UpdateImage), (DocImageType)args.Data);
                    break;
                case ScannerEventType.Scanning:
                    Invoke(new Action<string>(ShowPrompt), Strings.PromptScanning);
                    break;
                case ScannerEventType.ReadingChip:
                    Invoke(new Action<string>(ShowPrompt), Strings.PromptReadingChip);
                    break;
                case ScannerEventType.Processing:
                    Invoke(new Action<string>(ShowPrompt), Strings.PromptProcessing);
                    break;
                case ScannerEventType.DocComplete:
                    Invoke(new Action(FinishScanDocument));
                    break;
            }
        }
    }
}
