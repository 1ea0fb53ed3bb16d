/*
 * Sets up a simulated reader whose window is a temporary folder, named by the MMM_READER_WINDOW
 * variable. Documents are written as text files beside the folder and moved in, and images are
 * written beside it and referred to by relative name. Dispose shuts the reader down and removes
 * everything, so each test gets a fresh window. The static helpers poll for conditions and build a
 * Device or a Plugin wired as InitDevice would wire it, using reflection on private fields.
 * RecordingCallback stands in for the host and counts what the plug-in reports.
 */
extern alias library;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using library::CalveRio.EPIBuilder.EPIDocumentInfo;
using IEPICaptureCallback = EPIBUILDER.IEPICaptureCallback;
using IEPICaptureCallback2 = EPIBUILDER.IEPICaptureCallback2;
using EPIEvent = EPIBUILDER.EPIEvent;
using EPIUtils;
using FENVOZO.EPICap3MPageReaderFENVOZO;
using MMM.Readers.FullPage;

// The simulated reader's window for one test: documents are written beside it and moved in.
internal sealed class ReaderWindow : IDisposable
{
    /// <summary>
    /// Sample MRZ lines; the other second lines change the expiry date or the document number.
    /// </summary>
    public const string Mrz1 = "P<UTOERIKSSON<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<";
    public const string Mrz2 = "L898902C36UTO7408122F3412318ZE184226B<<<<<18";
    public const string Mrz2Expired = "L898902C36UTO7408122F2001012ZE184226B<<<<<18";
    public const string Mrz2OtherNumber = "X123456785UTO7408122F3412318ZE184226B<<<<<10";

    private readonly string m_root;
    public readonly string Folder;

    public ReaderWindow()
    {
        // A unique root per test keeps parallel or leftover windows apart.
        m_root = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N"));
        Folder = Path.Combine(m_root, "PR0042");
        Directory.CreateDirectory(Folder);
        // The reader finds its window through this variable, so it must be set before any device
        // opens.
        Environment.SetEnvironmentVariable("MMM_READER_WINDOW", Folder);
    }

    // Writes a small image beside the window and gives its name relative to a placed document.
    public string Image(string stName, Color color, ImageFormat format)
    {
        using (Bitmap bmp = new Bitmap(60, 40))
        {
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(color);
            // Saved in the root, not the window, so the reader does not take the image for a
            // document.
            bmp.Save(Path.Combine(m_root, stName), format);
        }
        // The path is relative to the window folder, where the placed document lies.
        return "../" + stName;
    }

    public void Place(params string[] lines)
    {
        // Written outside and then moved in, so the reader never sees a half-written document.
        string stFile = Path.Combine(m_root, "doc.txt");
        File.WriteAllLines(stFile, lines);
        File.Move(stFile, Path.Combine(Folder, "doc.txt"));
    }

    public void TakeOff()
    {
        File.Delete(Path.Combine(Folder, "doc.txt"));
        // Waits for the reader itself to notice, otherwise the next placement could be missed.
        WaitFor(() => !Reader.IsDocumentOnWindow());
    }

    public void Dispose()
    {
        // The reader is shut down before its folder is deleted.
        Reader.Shutdown();
        // Cleared so a later test without a window finds no reader.
        Environment.SetEnvironmentVariable("MMM_READER_WINDOW", null);
        Directory.Delete(m_root, true);
    }

    public static void WaitFor(Func<bool> condition)
    {
        // Polls every 20 ms and throws after 20 s, so a stuck read fails the test rather than
        // hanging it.
        Stopwatch sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.ElapsedMilliseconds > 20000)
                throw new TimeoutException("condition not met");
            Thread.Sleep(20);
        }
    }

    private static object Field(object o, string stName)
    {
        // Public is included so this works whether the named field is public or private.
        return o.GetType().GetField(stName, System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
    }

    private static void SetField(object o, string stName, object value)
    {
        o.GetType().GetField(stName, System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.NonPublic).SetValue(o, value);
    }

    public static Device NewDevice()
    {
        return new Device { Log = new EPIDebugLog("EPICaptureTraceLog") };
    }

    // Sets up just what Plugin.InitDevice sets up after its licence check, which always refuses
    // here; with fOpen the device is opened, as for a host that gives a window handle.
    public static Plugin OpenPlugin(IEPICaptureCallback callback, bool fOpen)
    {
        Plugin plugin = new Plugin();
        Device device = new Device { Log = (EPIDebugLog)Field(plugin, "Log") };
        // The plug-in's private event handler is subscribed by name, as InitDevice would do.
        device.ScannerEvent += (EventHandler<ScannerEventArgs>)Delegate.CreateDelegate(
            typeof(EventHandler<ScannerEventArgs>), plugin, "OnScannerEvent");
        DocumentScanSettings settings = new DocumentScanSettings();
        ScannedDoc document = new ScannedDoc();
        SetField(plugin, "Device", device);
        SetField(plugin, "Settings", settings);
        SetField(plugin, "Document", document);
        SetField(plugin, "DeviceName", "Page Reader");
        SetField(plugin, "CaptureCallback", callback);
        // Without fOpen the device stays closed and CaptureUI opens it inside the dialog.
        if (fOpen)
            device.InitDevice("Page Reader", settings, document);
        return plugin;
    }
}

// A host callback that records what the plug-in tells it.
internal sealed class RecordingCallback : IEPICaptureCallback2
{
    public int Captures;
    /// <summary>
    /// Concurrent and interlocked because the plug-in calls back from the reader's threads.
    /// </summary>
    public readonly System.Collections.Concurrent.ConcurrentQueue<EPIEvent> Events =
        new System.Collections.Concurrent.ConcurrentQueue<EPIEvent>();

    public void Capture()
    { Interlocked.Increment(ref Captures); }

    public void CaptureEvent(EPIEvent e)
    { Events.Enqueue(e); }
}
