using System;
using System.Linq;
using System.Runtime.InteropServices;
using EPIBUILDER;

namespace CalveRio.EPIBuilder.EPIDocumentInfo
{
    // Types of document image supported by ScannerDaemon
    public enum DocImageType
    {
        /// <summary>
        /// These numbers are stored in the registry through the image list and passed over COM, so
        /// existing values must not change.
        /// </summary>
        Visible = 0,
        Infrared = 1,
        Ultraviolet = 2,
        Laminate = 3,
        Tamper = 4,
        Photo = 5,
        Patternreference = 6,
        Patternmatch = 7,
        Pattern2reference = 8,
        Pattern2match = 9,
        Confirmreference = 10,
        Confirmmatch = 11,
        Blankarea = 12,
        Dullimage = 13,
        Signature = 14,
        Back = 15,
        BackInfrared = 16,
        BackUltraviolet = 17,
        Fingerprint = 18
    }

    // Types of document the scanner can recognize
    public enum DocumentType
    {
        /// <summary>
        /// The number is saved in the registry as DocTypeExpected; 0 means any type is accepted.
        /// </summary>
        Unknown = 0,
        Passport = 1,
        DriversLicense = 2
    }

    // Public interface document recognition data object
    [Guid("579972FF-8F00-439d-B690-94F5DE21DD3D"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEPIDocumentInfo
    {
        // Whether the document's document type code is known
        Boolean DocTypeKnown { get; set; }

        // Type code of document, such as "P", "P(N)", "P(L)", "LIC", etc.;
        // corresponds to the first chars of  the first MRZ line
        String DocType { get; set; }

        // US-English description of the document type, derived from the type code
        String DocTypeName { get; }

        // Whether the document passed validation checks
        Boolean IsValid { get; set; }

        // Document number
        String DocNumber { get; set; }

        // Surname (family name)
        String Surname { get; set; }

        // Given names
        String GivenName { get; set; }

        // Gender or sex
        String Gender { get; set; }

        // Nationality code from MRZ chars 12-13
        String Nationality { get; set; }

        // Birth date
        DateTime BirthDate { get; set; }

        // Document expiry date
        DateTime ExpiryDate { get; set; }

        // Issuing country code from MRZ chars 3-4
        String IssuingCountry { get; set; }

        // Other data, such as personal identification number
        String OtherData { get; set; }

        // First line of MRZ data, if available
        String MRZ1 { get; set; }

        // Second line of MRZ data, if available
        String MRZ2 { get; set; }

        // Display list of tests passed, if so configured
        String TestsPassed { get; set; }

        // Displays list tests failed, if so configured
        String TestsFailed { get; set; }

        // Full name
        String FullName { get; set; }

        // State or province issuing the license
        String State { get; set; }

        // Date the license was issued
        DateTime IssueDate { get; set; }

        // Address
        String Address { get; set; }

        // Eye color
        String EyeColor { get; set; }

        // Height
        String Height { get; set; }

        // Weight
        String Weight { get; set; }

        // Updates the legacy field set
        void UpdateFieldSet();
    } // End IEPIDocumentInfo
    #region Scanner Interface
    // Document scanner event types
    public enum ScannerEventType
    {
        Null = 0,
        Error = 1,
        Ready = 2,
        DocInserted = 3,
        DocRemoved = 4,
        Scanning = 5,
        ReadingChip = 6,
        Processing = 7,
        FlipDoc = 8,
        RemoveDoc = 9,
        GotDocType = 10,
        GotImage = 11,
        DocComplete = 12,
        Disconnected = 13
    }

    // Arguments for scanner daemon events
    public class ScannerEventArgs : EventArgs
    {
        public ScannerEventType Event;
        /// <summary>
        /// Event data may be null; its type depends on the event.
        /// </summary>
        public Object Data;

        public ScannerEventArgs(ScannerEventType e)
        {
            Event = e;
            Data = null;
        }
        public ScannerEventArgs(ScannerEventType e, Object o)
        {
            Event = e;
            Data = o;
        }
    }
    #endregion

    #region Document Scan Settings
    // Public interface document scanner configuration object
    [Guid("766FC3E6-EAAA-45ca-9D36-DE4F4D4FDC48"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEPIDocumentScanSettings
    {
        // Client-defined document type expected - inserting a document
        // of the wrong type will result in an error.
        DocumentType DocTypeExpected { get; set; }

        // Erases all currently-defined image types
        void ClearImageTypes();

        // Adds an image type to the set
        void AddImageType(DocImageType imageType);

        // Sets images as a comma-separated string of type names
        void SetImageString(Object o);

        // Retrieves images as a comma-separated string of type names
        String GetImageString();

        // Checks if the given image type is in the set
        Boolean HasImageType(DocImageType imageType);

        // Retrieves images as a field set
        IGAFieldSet ImageTypeList { get; }

        // Whether to validate data from the ID card
        Boolean ShowValidationErrors { get; set; }

        // Whether test results should be returned
        Boolean ShowTestResults { get; set; }

        // Loads settings from the registry
        void Load(String stDeviceName);

        // Saves settings to the profile's registry
        void Save(String stDeviceName);

        // Merges another settings object into this one, taking parameters set
        // in the other one.
        void Merge(IEPIDocumentScanSettings other);
    } // End IEPIDocumentScanSettings
    #endregion
}
