/*
 * Drives a Device directly against the simulated reader window and checks the ScannedDoc it fills
 * in. Each test builds a Reading, which opens a Device with an image string and queues every
 * ScannerEvent it raises. It then places a document written as key=value lines and blocks until a
 * new DocComplete event arrives. Assertions cover the pass and fail lists, the MRZ fields, the
 * images and the order of GotImage events. A Reading keeps one ScannedDoc and one event queue
 * across reads, so a second placement in the same test takes the first document off beforehand.
 */
extern alias library;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using library::CalveRio.EPIBuilder.EPIDocumentInfo;
using FENVOZO.EPICap3MPageReaderFENVOZO;
using Xunit;

// Reading a placed document: reader events -> Device.OnReaderEvent -> GetDocumentData.
public class DeviceTests
{
    /// <summary>
    /// Bundles one opened Device with the settings, document and event log it reports into; the
    /// field initialisers run before the constructor, so all four exist when InitDevice is called.
    /// </summary>
    private sealed class Reading
    {
        public readonly Device Device = ReaderWindow.NewDevice();
        public readonly DocumentScanSettings Settings = new DocumentScanSettings();
        public readonly ScannedDoc Document = new ScannedDoc();
        /// <summary>
        /// Concurrent because the Device raises events on its own thread while the test thread
        /// counts and reads them.
        /// </summary>
        public readonly ConcurrentQueue<ScannerEventArgs> Events = new ConcurrentQueue<ScannerEventArgs>();

        public Reading(string stImages)
        {
            Settings.SetImageString(stImages);
            // Subscribed before InitDevice so that events raised while opening are captured too.
            Device.ScannerEvent += (s, e) => Events.Enqueue(e);
            Device.InitDevice("Page Reader", Settings, Document);
        }

        // Places a document and waits until the device has read it.
        public ScannedDoc Read(ReaderWindow window, params string[] lines)
        {
            // Snapshot of the events so far; a Reading that has already read once holds an older
            // DocComplete, so the wait counts DocComplete events and needs one more than the
            // snapshot rather than just any.
            ScannerEventArgs[] before = Events.ToArray();
            window.Place(lines);
            ReaderWindow.WaitFor(() => Events.Count(e => e.Event == ScannerEventType.DocComplete) >
                before.Count(e => e.Event == ScannerEventType.DocComplete));
            // The same ScannedDoc instance is returned on every read, so results from an earlier
            // read are overwritten in place.
            return Document;
        }
    }

    [Fact]
    public void ReadsImagesChecksMrzAndChipOfAPlacedDocument()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            Reading reading = new Reading("visible,infrared,ultraviolet,photo");
            ScannedDoc doc = reading.Read(window,
                "MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2,
                "VISIBLE=" + window.Image("vis.png", Color.White, ImageFormat.Png),
                "IR=" + window.Image("ir.png", Color.Gray, ImageFormat.Png),
                "UV=" + window.Image("uv.png", Color.Blue, ImageFormat.Png),
                "PHOTO=" + window.Image("photo.png", Color.Red, ImageFormat.Png),
                "CHIP_MRZ1=" + ReaderWindow.Mrz1, "CHIP_MRZ2=" + ReaderWindow.Mrz2,
                "CHIP_PHOTO=" + window.Image("chip.jpg", Color.Green, ImageFormat.Jpeg));

            // No check fails here, so the document stays valid and TestsFailed is null rather than
            // an empty string.
            Assert.True(doc.Data.IsValid);
            Assert.True(doc.HasData);
            Assert.True(doc.HasChipData);
            Assert.Null(doc.Data.TestsFailed);
            // TestsPassed joins the passed checks with CRLF in the order they ran: security
            // checks, MRZ checks, then chip checks.
            Assert.Equal(new[] { "IR check", "UV check", "MRZ Checksum", "Birth Date", "Expiry Date",
                "Read document MRZ from chip", "Chip MRZ matches Document MRZ", "Read document photo from chip" },
                doc.Data.TestsPassed.Split(new[] { "\r\n" }, System.StringSplitOptions.None));
            Assert.Equal("ERIKSSON", doc.Data.Surname);
            Assert.Equal("ANNA MARIA", doc.Data.GivenName);
            Assert.Equal("L898902C3", doc.Data.DocNumber);
            Assert.Equal(new System.DateTime(1974, 8, 12), doc.Data.BirthDate);
            Assert.Equal(new System.DateTime(2034, 12, 31), doc.Data.ExpiryDate);
            Assert.Equal("F", doc.Data.Gender);
            Assert.Equal("ZE184226B", doc.Data.OtherData);
            // The legacy field set answers by name as well, and stores validity as 1 rather than
            // true.
            Assert.Equal("ERIKSSON", doc.Data.get_Value("SURNAME"));
            Assert.Equal(1, doc.Data.get_Value("VALID"));

            foreach (DocImageType it in new[] { DocImageType.Visible, DocImageType.Infrared, DocImageType.Ultraviolet, DocImageType.Photo })
                Assert.True(doc.HasImage(it), it.ToString());
            // The chip photo, read last, takes the place of the page photo.
            Assert.Equal(Color.Green.ToArgb(), ((Bitmap)EPIUtils.ImageUtils.ConvertGAImageToImage(
                doc.GetImage(DocImageType.Photo))).GetPixel(30, 20).ToArgb(), new ColorClose());
            // Photo is reported twice, once for the page photo and again when the chip photo
            // arrives, which is why the pixel check above finds green.
            Assert.Equal(new object[] { DocImageType.Visible, DocImageType.Infrared, DocImageType.Ultraviolet, DocImageType.Photo, DocImageType.Photo },
                reading.Events.Where(e => e.Event == ScannerEventType.GotImage).Select(e => e.Data).ToArray());
            // DocComplete comes after every image event, which is what Read waits on.
            Assert.Equal(ScannerEventType.DocComplete, reading.Events.Last().Event);
        }
    }

    [Fact]
    public void SecurityBitsFailTheIrCheckWithoutAUvResultOrFailTheUvCheck()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            Reading reading = new Reading("visible");
            // With security value 3 the IR check fails and the UV check is neither passed nor
            // failed.
            ScannedDoc doc = reading.Read(window, "MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2, "SECURITY=3");
            Assert.Equal("IR check", doc.Data.TestsFailed);
            Assert.DoesNotContain("UV check", doc.Data.TestsPassed);
            Assert.False(doc.Data.IsValid);

            // TakeOff waits until the reader no longer sees a document, so the next placement
            // counts as a new read.
            window.TakeOff();
            // With value 2 the IR check passes and the UV check fails instead.
            doc = reading.Read(window, "MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2, "SECURITY=2");
            Assert.Equal("UV check", doc.Data.TestsFailed);
            Assert.StartsWith("IR check", doc.Data.TestsPassed);
        }
    }

    [Fact]
    public void ABadCheckDigitLeavesTheMrzFieldsAndDateTestsOut()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            Reading reading = new Reading("visible");
            // Changing one character of the second MRZ line breaks a check digit, so the MRZ
            // Checksum test fails.
            ScannedDoc doc = reading.Read(window, "MRZ1=" + ReaderWindow.Mrz1,
                "MRZ2=" + ReaderWindow.Mrz2.Replace("C36UTO", "C37UTO"));
            Assert.Equal("MRZ Checksum", doc.Data.TestsFailed);
            // Only the two security checks pass: after a checksum failure the birth and expiry
            // date tests do not run.
            Assert.Equal("IR check\r\nUV check", doc.Data.TestsPassed);
            // The MRZ fields are not filled, so HasData is false and DocNumber stays null.
            Assert.False(doc.HasData);
            Assert.Null(doc.Data.DocNumber);
            Assert.False(doc.Data.IsValid);
        }
    }

    [Fact]
    public void ChipMrzThatDiffersAndAMissingChipPhotoFailTheChipTests()
    {
        using (ReaderWindow window = new ReaderWindow())
        {
            Reading reading = new Reading("visible");
            // The chip MRZ carries a different document number and there is no chip photo line, so
            // both later chip tests fail.
            ScannedDoc doc = reading.Read(window, "MRZ1=" + ReaderWindow.Mrz1, "MRZ2=" + ReaderWindow.Mrz2,
                "CHIP_MRZ1=" + ReaderWindow.Mrz1, "CHIP_MRZ2=" + ReaderWindow.Mrz2OtherNumber);
            Assert.Equal("Chip MRZ matches Document MRZ\r\nRead document photo from chip", doc.Data.TestsFailed);
            Assert.Contains("Read document MRZ from chip", doc.Data.TestsPassed);
            // The fields now hold the chip's values.
            Assert.Equal("X12345678", doc.Data.DocNumber);
            // With an image string of only visible and no chip photo, no Photo image exists.
            Assert.False(doc.HasImage(DocImageType.Photo));
            Assert.False(doc.Data.IsValid);
        }
    }
}

/// <summary>
/// Compares colours given as ARGB integers channel by channel, for use with Assert.Equal.
/// </summary>
internal sealed class ColorClose : System.Collections.Generic.IEqualityComparer<int>
{
    // JPEG is lossy: colours within a small distance count as equal.
    public bool Equals(int a, int b)
    {
        Color x = Color.FromArgb(a), y = Color.FromArgb(b);
        // Each of R, G and B may differ by at most 15; alpha is ignored, so two colours differing
        // only in alpha count as equal.
        return System.Math.Abs(x.R - y.R) < 16 && System.Math.Abs(x.G - y.G) < 16 && System.Math.Abs(x.B - y.B) < 16;
    }

    /// <summary>
    /// A constant hash makes every pair go through Equals, since near colours would otherwise hash
    /// apart.
    /// </summary>
    public int GetHashCode(int a)
    { return 0; }
}
