/*
 * Checks what an opened Plugin gives its host after a read, without the capture dialog. OpenPlugin
 * wires a Device into the Plugin as InitDevice would, and Read places a document and waits for the
 * host callback's Capture count to rise. The tests pin the order of GetImage results, how
 * DriverExtraData sets the next capture's image types, the events sent to the host, and DeviceInfo
 * and CloseDevice.
 */
extern alias library;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using library::CalveRio.EPIBuilder.EPIDocumentInfo;
using EPIBUILDER;
using FENVOZO.EPICap3MPageReaderFENVOZO;
using MMM.Readers.FullPage;
using Xunit;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

// The plug-in's jobs for the host past InitDevice, on an opened device and no capture dialog.
public class PluginTests
{
    private static void Read(ReaderWindow window, RecordingCallback callback, params string[] lines)
    {
        // The plug-in calls the host's Capture once per completed read, so a higher count marks a
        // new read.
        int before = callback.Captures;
        window.Place(lines);
        ReaderWindow.WaitFor(() => callback.Captures > before);
    }

    [Fact]
    public void GetImageGivesTheImagesThenTheDataThenFails()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            RecordingCallback callback = new RecordingCallback();
            Plugin plugin = ReaderWindow.OpenPlugin(callback, true);
            Read(window, callback, "MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2,
                "VISIBLE=" + window.Image("vis.png", Color.White, ImageFormat.Png));

            // Default image types: visible, photo, signature.
            Assert.IsAssignableFrom<IGAImage>(plugin.GetImage(0, 0));
            // Image types the document does not supply, here photo and signature, come back as
            // GAField rather than an image.
            Assert.IsType<GAField>(plugin.GetImage(0, 1));
            Assert.IsType<GAField>(plugin.GetImage(0, 2));
            // After the images comes one field set holding the MRZ data.
            IGAFieldSet data = (IGAFieldSet)plugin.GetImage(0, 3);
            Assert.Equal("ERIKSSON", data.get_Value("SURNAME"));
            Assert.Equal("L898902C3", data.get_Value("DOCNO"));
            Assert.Equal("740812", data.get_Value("DOB"));
            // Asking past the field set throws a COMException with error code 1.
            Assert.Equal(1, Assert.Throws<COMException>(() => plugin.GetImage(0, 4)).ErrorCode);
        }
    }

    [Fact]
    public void DriverExtraDataChoosesTheImageTypesOfTheNextCapture()
    {
        // Before InitDevice an image string is discarded.
        new Plugin().DriverExtraData = "infrared";
        using (ReaderWindow window = new ReaderWindow())
        {
            RecordingCallback callback = new RecordingCallback();
            Plugin plugin = ReaderWindow.OpenPlugin(callback, true);
            string[] doc = { "MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2,
                "IR=" + window.Image("ir.png", Color.Gray, ImageFormat.Png),
                "UV=" + window.Image("uv.png", Color.Blue, ImageFormat.Png) };

            // A string of image names gives an infrared image at index 0 and the field set at 1.
            plugin.DriverExtraData = "infrared";
            Read(window, callback, doc);
            Assert.IsAssignableFrom<IGAImage>(plugin.GetImage(0, 0));
            Assert.IsAssignableFrom<IGAFieldSet>(plugin.GetImage(0, 1));

            DocumentScanSettings settings = new DocumentScanSettings();
            settings.SetImageString("photo,ultraviolet");
            // A settings object works too; the results follow its order, with an absent photo
            // first as GAField.
            plugin.DriverExtraData = settings;
            // TakeOff makes the same document count as a new placement.
            window.TakeOff();
            Read(window, callback, doc);
            Assert.IsType<GAField>(plugin.GetImage(0, 0));
            Assert.IsAssignableFrom<IGAImage>(plugin.GetImage(0, 1));
            Assert.IsAssignableFrom<IGAFieldSet>(plugin.GetImage(0, 2));
        }
    }

    [Fact]
    public void TheHostIsToldOfImagesReadsAndTheReaderUnplugged()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            RecordingCallback callback = new RecordingCallback();
            ReaderWindow.OpenPlugin(callback, true);
            Read(window, callback, "MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2,
                "VISIBLE=" + window.Image("vis.png", Color.White, ImageFormat.Png));
            // Exactly one image-captured event is sent, for the single visible image, and its
            // source is the plug-in's GUID.
            EPIEvent captured = callback.Events.Single();
            Assert.Equal(EPIEventType.EPIEVENT_DEVICE_IMAGE_CAPTURED, captured.Event);
            Assert.Equal(DocImageType.Visible, captured.Info);
            Assert.Equal(typeof(Plugin).GUID, captured.Source);

            // Deleting the window folder makes the reader report a lost connection to the host.
            System.IO.Directory.Delete(window.Folder, true);
            ReaderWindow.WaitFor(() => callback.Events.Count == 2);
            Assert.Equal(EPIEventType.EPIEVENT_DEVICE_CONNECTION_LOST, callback.Events.Last().Event);
            // The folder is restored before Dispose shuts the reader down.
            System.IO.Directory.CreateDirectory(window.Folder);
        }
    }

    [Fact]
    public void DeviceInfoNamesTheReaderAndCloseDeviceShutsItDown()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            Plugin plugin = ReaderWindow.OpenPlugin(null, true);
            Assert.Equal("3M", plugin.DeviceInfo.Manufacturer);
            // The serial number is the name of the window folder that ReaderWindow creates.
            Assert.Equal("PR0042", plugin.DeviceInfo.SerialNumber);
            plugin.CloseDevice(0);
            // CloseDevice shuts down the reader itself, not just the plug-in's Device.
            Assert.False(Reader.IsInitialised());
        }
    }
}
