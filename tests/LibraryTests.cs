/*
 * Exercises the document-info library on its own, without a reader. DocumentInfo strips MRZ filler
 * from names and maps type codes to names; its legacy field set is filled only by UpdateFieldSet.
 * DocumentScanSettings parses, merges, saves and loads image type lists. The last tests pin
 * ScannedDoc.TestResult, the MRZ date helpers' century windows and parsing, and how ErrorUtils
 * joins exception messages.
 */
extern alias library;
using System;
using System.Linq;
using System.Reflection;
using library::CalveRio.EPIBuilder.EPIDocumentInfo;
using Microsoft.Win32;
using Xunit;
using Dates = library::ICAODateUtils;
using Errors = library::EPIUtils.ErrorUtils;

// The document-info library's rules.
public class LibraryTests
{
    [Fact]
    public void DocumentInfoStripsFillersExceptFromTheCountryCodes()
    {
        DocumentInfo info = new DocumentInfo();
        // Leading and trailing fillers are dropped and inner ones become spaces, so the given
        // names come back as two words.
        info.Surname = "<ERIKSSON<<";
        info.GivenName = "ANNA<MARIA<<<";
        // Country codes keep their fillers unchanged.
        info.Nationality = "D<<";
        Assert.Equal("ERIKSSON", info.Surname);
        Assert.Equal("ANNA MARIA", info.GivenName);
        Assert.Equal("D<<", info.Nationality);
        Assert.False(info.DocTypeKnown);
        // Setting a type code strips its filler and marks the type as known.
        info.DocType = "P<";
        Assert.Equal("P", info.DocType);
        Assert.True(info.DocTypeKnown);
    }

    [Theory]
    [InlineData("P<", "Passport")]
    [InlineData("V", "Visa")]
    [InlineData("DL", "Driver's License")]
    [InlineData("ID", "ID")]
    [InlineData("P(N)", "P(N)")]
    public void DocTypeNameNamesOneAndTwoCharacterCodes(string stCode, string stName)
    {
        // Known codes map to a name; codes without one, such as ID or P(N), come back as given.
        DocumentInfo info = new DocumentInfo { DocType = stCode };
        Assert.Equal(stName, info.DocTypeName);
    }

    [Fact]
    public void TheLegacyFieldSetIsASnapshotTakenByUpdateFieldSet()
    {
        DocumentInfo info = new DocumentInfo { Surname = "ERIKSSON", BirthDate = new DateTime(1974, 8, 12), IsValid = true };
        // The field set is empty until UpdateFieldSet fills it, which adds 17 named fields
        // starting with KNOWNDOCTYPE.
        Assert.Equal(0, info.Count);
        info.UpdateFieldSet();
        Assert.Equal(17, info.Count);
        Assert.Equal("KNOWNDOCTYPE", info.Item(0).Name);
        Assert.Equal("ERIKSSON", info.get_Value("SURNAME"));
        // Dates are stored in MRZ form, two digits each for year, month and day; an unset expiry
        // gives six zeros.
        Assert.Equal("740812", info.get_Value("DOB"));
        Assert.Equal("000000", info.get_Value("EXPIRY"));
        Assert.Equal(1, info.get_Value("VALID"));
        info.Surname = "OTHER";
        // The set is a copy: changing Surname afterwards leaves the stored value as it was.
        Assert.Equal("ERIKSSON", info.get_Value("SURNAME"));
    }

    [Fact]
    public void ScanSettingsDefaultAndReadAndWriteTheImageString()
    {
        DocumentScanSettings settings = new DocumentScanSettings();
        Assert.Equal("visible,photo,signature", settings.GetImageString());
        Assert.Equal(DocumentType.Unknown, settings.DocTypeExpected);
        Assert.True(settings.ShowValidationErrors && settings.ShowTestResults);

        // Parsing ignores case and the spaces after commas, and the list keeps the order given.
        settings.SetImageString("Visible, UltraViolet");
        Assert.Equal(new[] { DocImageType.Visible, DocImageType.Ultraviolet }, settings.ImageTypes.ToArray());
        Assert.Equal("visible,ultraviolet", settings.GetImageString());
        Assert.Equal(new[] { "visible", "ultraviolet" },
            Enumerable.Range(0, 2).Select(i => settings.ImageTypeList.Item(i).Name));

        // An empty string restores the default visible, photo and signature list.
        settings.SetImageString("");
        Assert.Equal("visible,photo,signature", settings.GetImageString());

        // An unknown name throws a plain Exception that quotes the bad name.
        Exception ex = Assert.Throws<Exception>(() => settings.SetImageString("visible,bogus"));
        Assert.Equal("Bad document image type 'bogus'", ex.Message);
    }

    [Fact]
    public void MergeCopiesOnlyWhatTheOtherSettingsSet()
    {
        DocumentScanSettings settings = new DocumentScanSettings();
        settings.SetImageString("infrared");
        settings.DocTypeExpected = DocumentType.Passport;

        DocumentScanSettings other = new DocumentScanSettings();
        // Only ShowTestResults is set on the other settings, so it alone is copied; the image list
        // and expected type are kept.
        other.ShowTestResults = false;
        settings.Merge(other);
        Assert.False(settings.ShowTestResults);
        Assert.Equal("infrared", settings.GetImageString());
        Assert.Equal(DocumentType.Passport, settings.DocTypeExpected);

        other.SetImageString("photo");
        settings.Merge(other);
        // Changing the other list after the merge has no effect, so Merge copies the list rather
        // than sharing it.
        other.ImageTypes.Add(DocImageType.Visible);
        Assert.Equal("photo", settings.GetImageString());
    }

    [Fact]
    public void ScanSettingsSaveAndLoadPerDevice()
    {
        // A fresh name per run keeps this test's registry subkey apart from any other.
        string stDevice = "Test " + Guid.NewGuid().ToString("N");
        try
        {
            DocumentScanSettings saved = new DocumentScanSettings();
            saved.SetImageString("infrared,photo");
            saved.DocTypeExpected = DocumentType.DriversLicense;
            saved.ShowValidationErrors = false;
            saved.Save(stDevice);

            DocumentScanSettings loaded = new DocumentScanSettings();
            loaded.Load(stDevice);
            Assert.Equal("infrared,photo", loaded.GetImageString());
            Assert.Equal(DocumentType.DriversLicense, loaded.DocTypeExpected);
            Assert.False(loaded.ShowValidationErrors);
            Assert.True(loaded.ShowTestResults);

            saved.ClearImageTypes();
            // Every image type is added so the round trip covers the whole enum.
            foreach (DocImageType it in Enum.GetValues(typeof(DocImageType)))
                saved.AddImageType(it);
            saved.Save(stDevice);
            loaded.Load(stDevice);
            Assert.Equal(saved.ImageTypes, loaded.ImageTypes);

            // Loading a device with no saved settings resets to the defaults instead of keeping
            // what was loaded.
            loaded.Load(stDevice + " missing");
            Assert.Equal("visible,photo,signature", loaded.GetImageString());
            Assert.True(loaded.ShowValidationErrors);
        }
        finally
        {
            // The false argument lets cleanup go ahead without throwing if the subkey was never
            // written.
            Registry.CurrentUser.DeleteSubKeyTree(
                @"Software\CalveRio Systems\EPIBUILDER\6\Profiles\Plug-ins\" + stDevice, false);
        }
    }

    [Fact]
    public void TestResultListsPassesAndFailuresAndAFailureInvalidates()
    {
        ScannedDoc doc = new ScannedDoc();
        doc.Data.IsValid = true;
        doc.TestResult("A", true);
        doc.TestResult("B", true);
        Assert.True(doc.Data.IsValid);
        // Passes never set IsValid, but a single failure clears it.
        doc.TestResult("C", false);
        Assert.Equal("A\r\nB", doc.Data.TestsPassed);
        Assert.Equal("C", doc.Data.TestsFailed);
        Assert.False(doc.Data.IsValid);
    }

    [Fact]
    public void MrzDatesFallInTheirCenturyWindows()
    {
        int year = DateTime.Today.Year;
        // The other tests use this year as Y and the next year's two digits as YY.
        int nextYY = (year + 1) % 100;
        // For a non-expiry date YY of Y+1 is taken as Y+1-100, keeping birth dates out of the
        // future.
        Assert.Equal(year + 1 - 100, Dates.ConvertMRZDate(nextYY, 1, 1, false).Year);
        Assert.Equal(year + 1, Dates.ConvertMRZDate(nextYY, 1, 1, true).Year);
        // Expiry dates may lie up to 49 years ahead; YY of Y+50 falls back to Y+50-100.
        Assert.Equal(year + 49, Dates.ConvertMRZDate((year + 49) % 100, 1, 1, true).Year);
        Assert.Equal(year + 50 - 100, Dates.ConvertMRZDate((year + 50) % 100, 1, 1, true).Year);
        // All-zero parts give DateTime.MinValue, which counts as neither past nor future, and so
        // does today.
        Assert.Equal(DateTime.MinValue, Dates.ConvertMRZDate(0, 0, 0, true));
        Assert.False(Dates.IsPast(DateTime.MinValue) || Dates.IsFuture(DateTime.MinValue));
        Assert.False(Dates.IsPast(DateTime.Today) || Dates.IsFuture(DateTime.Today));
    }

    [Fact]
    public void BadMrzDateStringsAreNotParsed()
    {
        DateTime date;
        // Null, five digits, letters and month 13 all fail and leave the output at MinValue.
        foreach (string st in new[] { null, "74081", "74AB12", "741312" })
        {
            Assert.False(Dates.ParseMRZDate(st, false, out date), st);
            Assert.Equal(DateTime.MinValue, date);
        }
        Assert.True(Dates.ParseMRZDate("740812", false, out date));
        Assert.Equal(new DateTime(1974, 8, 12), date);
    }

    [Fact]
    public void ErrorMessagesAreJoinedFromTheWholeChain()
    {
        Exception inner = new TargetInvocationException(new InvalidOperationException("root"));
        // Messages from the whole chain are joined with a blank line, and a
        // TargetInvocationException adds no text of its own.
        Assert.Equal("outer\n\nroot", Errors.GetAllMessages(new Exception("outer", inner)));
        // A TargetInvocationException with no inner exception gives null.
        Assert.Null(Errors.GetAllMessages(new TargetInvocationException(null)));

        // An empty prefix throws with the inner message alone, keeping the original exception as
        // InnerException.
        Exception ex = Assert.Throws<Exception>(() => Errors.ThrowWrapMessage("", inner));
        Assert.Equal("root", ex.Message);
        Assert.Same(inner, ex.InnerException);
        Assert.Equal("top\n\nroot", Assert.Throws<Exception>(() => Errors.ThrowWrapMessage("top", inner)).Message);
    }
}
