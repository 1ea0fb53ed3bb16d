/*
 * Runs Plugin.CaptureUI on the test thread and scripts the FormCapture dialog it shows from a
 * second thread. Controls are private fields found by reflection, and every read or click is
 * marshalled to the dialog's thread with Invoke or BeginInvoke. Capture starts the driver thread,
 * runs CaptureUI until the dialog closes, then joins the driver and rethrows any failed assertion
 * from the script. The tests cover accepting a valid document, confirming, rejecting and
 * cancelling an invalid one, and a reader that cannot start at all.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FENVOZO.EPICap3MPageReaderFENVOZO;
using Xunit;

// The capture dialog as Plugin.CaptureUI shows it, driven from another thread (run under xvfb-run).
public class DialogTests
{
    /// <summary>
    /// Reads a private FormCapture field by name; a misspelt name makes GetField return null and
    /// the call throw.
    /// </summary>
    private static Control Control(Form form, string stName)
    {
        return (Control)typeof(FormCapture).GetField(stName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
    }

    /// <summary>
    /// Invoke runs the function on the dialog's thread and blocks until it returns, which is needed
    /// because the controls belong to the thread running CaptureUI.
    /// </summary>
    private static T OnUI<T>(Form form, Func<T> f)
    {
        return (T)form.Invoke(f);
    }

    private static string Text(Form form, string stName)
    {
        return OnUI(form, () => Control(form, stName).Text);
    }

    private static void WaitForText(Form form, string stName, string stText)
    {
        ReaderWindow.WaitFor(() => Text(form, stName) == stText);
    }

    private static void Click(Form form, string stName)
    {
        // Waits for the button to be enabled, since clicking a disabled button would do nothing.
        ReaderWindow.WaitFor(() => OnUI(form, () => Control(form, stName).Enabled));
        // BeginInvoke rather than Invoke: a click can open a modal confirmation, and Invoke would
        // block the script until it closed.
        form.BeginInvoke(new Action(() => ((Button)Control(form, stName)).PerformClick()));
    }

    private static Form WaitForForm(Func<Form, bool> which)
    {
        Form form = null;
        // Polls the open forms until one matches and has a handle, because Invoke on a form
        // without a handle throws.
        ReaderWindow.WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(which)) != null
            && form.IsHandleCreated);
        return form;
    }

    // Runs CaptureUI on this thread while the script drives the dialog from another; gives what
    // CaptureUI threw.
    private static Exception Capture(Plugin plugin, Action<Form> script)
    {
        Exception scriptError = null;
        // The driver thread runs the script while the test thread is held inside the modal
        // CaptureUI.
        Thread driver = new Thread(() =>
        {
            Form form = null;
            try
            {
                form = WaitForForm(f => f is FormCapture);
                script(form);
            }
            catch (Exception ex)
            {
                scriptError = ex;
                // On a script failure the dialog is closed so that CaptureUI returns and Join does
                // not wait forever.
                if (form != null)
                    form.BeginInvoke(new Action(form.Close));
            }
        });
        driver.Start();
        // Record.Exception gives null when CaptureUI returns normally, which the tests assert for
        // an accepted document.
        Exception captureError = Record.Exception(() => plugin.CaptureUI(0, 0, "Capture test", false));
        driver.Join();
        // A script failure outranks CaptureUI's result and is rethrown after the driver has
        // finished.
        if (scriptError != null)
            throw new Exception("dialog script failed", scriptError);
        return captureError;
    }

    [Fact]
    public void AValidDocumentIsShownAndAccepted()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            RecordingCallback callback = new RecordingCallback();
            Plugin plugin = ReaderWindow.OpenPlugin(callback, false);
            Exception error = Capture(plugin, form =>
            {
                Assert.Equal("Capture test", OnUI(form, () => form.Text));
                WaitForText(form, "txtPrompt", "Please insert the document.");
                window.Place("MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2,
                    "VISIBLE=" + window.Image("vis.png", Color.White, ImageFormat.Png),
                    "CHIP_MRZ1=" + ReaderWindow.Mrz1, "CHIP_MRZ2=" + ReaderWindow.Mrz2,
                    "CHIP_PHOTO=" + window.Image("chip.jpg", Color.Green, ImageFormat.Jpeg));
                WaitForText(form, "txtPrompt", "Validation complete. Use the buttons to accept or reject.");
                Assert.Equal("Passport", Text(form, "txtDocType"));
                Assert.Equal("ANNA MARIA ERIKSSON", Text(form, "txtName"));
                // The MRZ box shows both lines joined with a single newline.
                Assert.Equal(ReaderWindow.Mrz1 + "\n" + ReaderWindow.Mrz2, Text(form, "txtMRZ"));
                Assert.Contains("Read document photo from chip", Text(form, "txtTestsPassed"));
                // An empty failed-tests box is an empty string, not null.
                Assert.Equal("", Text(form, "txtTestsFailed"));
                Assert.NotNull(OnUI(form, () => ((PictureBox)Control(form, "picDocument")).Image));
                Assert.NotNull(OnUI(form, () => ((PictureBox)Control(form, "picPhoto")).Image));
                Click(form, "btnOK");
            });
            Assert.Null(error);
            // Read inside the dialog: the host is not prompted to capture.
            Assert.Equal(0, callback.Captures);
        }
    }

    [Fact]
    public void AnInvalidDocumentIsConfirmedRejectedAndCancelled()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            Plugin plugin = ReaderWindow.OpenPlugin(null, false);
            Exception error = Capture(plugin, form =>
            {
                WaitForText(form, "txtPrompt", "Please insert the document.");
                // The expired MRZ line makes the Expiry Date test fail, which turns the prompt
                // red.
                window.Place("MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2Expired,
                    "VISIBLE=" + window.Image("vis.png", Color.White, ImageFormat.Png));
                WaitForText(form, "txtPrompt", "Chip present but result indicates the document is New.");
                Assert.Equal(Color.Red, OnUI(form, () => Control(form, "txtPrompt").ForeColor));
                Assert.Equal("Expiry Date", Text(form, "txtTestsFailed"));

                // OK asks to confirm; No keeps the dialog open.
                Click(form, "btnOK");
                // The confirmation is the only open form that is not a FormCapture.
                Form confirm = WaitForForm(f => !(f is FormCapture));
                // Setting DialogResult on a modal form closes it; No leaves the capture dialog
                // open.
                confirm.Invoke(new Action(() => confirm.DialogResult = DialogResult.No));
                ReaderWindow.WaitFor(() => !Application.OpenForms.Cast<Form>().Contains(confirm));
                Assert.True(OnUI(form, () => form.Visible));

                Click(form, "btnReject");
                // Reject clears the shown result and goes back to waiting for a document.
                WaitForText(form, "txtPrompt", "Please insert the document.");
                Assert.Equal("", Text(form, "txtName"));
                Assert.Null(OnUI(form, () => ((PictureBox)Control(form, "picDocument")).Image));

                Click(form, "btnCancel");
            });
            // Cancel makes CaptureUI throw a COMException with error code 1.
            Assert.Equal(1, Assert.IsType<COMException>(error).ErrorCode);
        }
    }

    [Fact]
    public void AReaderThatCannotStartClosesTheDialogWithTheSdkError()
    {
        // With the window variable cleared the simulated reader finds no device, so the dialog
        // cannot start a capture.
        Environment.SetEnvironmentVariable("MMM_READER_WINDOW", null);
        Plugin plugin = ReaderWindow.OpenPlugin(null, false);
        Exception error = Record.Exception(() => plugin.CaptureUI(0, 0, null, false));
        // The message joins the plug-in's text and the SDK's error with a blank line between them.
        Assert.Equal("ImageCapture failed between attempts. Re-initialize scanner.\n\n" +
            "An SDK error occurred: \r\nError 1: \r\nDEVICENOTFOUND_ERROR", error.Message);
    }
}
