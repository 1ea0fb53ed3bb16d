using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EPIBUILDER;
using CalveRio.EPIBuilder.EPIDocumentInfo.Properties;

namespace CalveRio.EPIBuilder.EPIDocumentInfo
{
    [Guid("A4130EAA-FFA7-4503-A677-49B03928336F"),
    ProgId("EPIBUILDER.EPIDocumentScanSettings"),
    ClassInterface(ClassInterfaceType.None)]
    public class DocumentScanSettings : IEPIDocumentScanSettings
    {
        // Settings
        private DocumentType docTypeExpected;
        /// <summary>
        /// Public field: code that adds to it directly does not set fSetImageTypes, so Merge will
        /// not copy those changes.
        /// </summary>
        public List<DocImageType> ImageTypes;
        private Boolean fShowValidationErrors;
        private Boolean fShowTestResults;

        // Flags to track changes

        private Boolean fSetDocTypeExpected;
        private Boolean fSetImageTypes;
        private Boolean fSetShowValidationErrors;
        private Boolean fSetShowTestResults;

        // Constructors

        public DocumentScanSettings()
        {
            // Initialize flags and containers to reasonable defaults.
            DocTypeExpected = DocumentType.Unknown; // Any document type
            // Defaults go through the setters, so the change flags are cleared afterwards.
            SetDefaultImages();
            ShowValidationErrors = true; // Show validation messages
            ShowTestResults = true; // Show test results

            // Clear the change flags
            fSetDocTypeExpected = false;
            fSetImageTypes = false;
            fSetShowValidationErrors = false;
            fSetShowTestResults = false;
        }

        // Private methods

        // Sets the default set of images to scan

        private void SetDefaultImages()
        {
            // Replaces the list rather than emptying it, so any caller holding the old list keeps
            // its old contents.
            ClearImageTypes();
            ImageTypes.Add(DocImageType.Visible);
            ImageTypes.Add(DocImageType.Photo);
            ImageTypes.Add(DocImageType.Signature);
            fSetImageTypes = false;
        }

        // Gets the name of the EPIBUILDER image type corresponding to
        // the given DocumentScanner image type
        private static string GetNameForImageType(DocImageType imageType)
        {
            switch (imageType)
            {
                case DocImageType.Visible:
                    return "visible";
                case (DocImageType.Infrared):
                    return "infrared";
                case (DocImageType.Ultraviolet):
                    return "ultraviolet";
                case (DocImageType.Laminate):
                    return "laminate";
                case (DocImageType.Tamper):
                    return "tamper";
                case (DocImageType.Photo):
                    return "photo";
                case (DocImageType.Patternreference):
                    return "patternreference";
                case (DocImageType.Patternmatch):
                    return "patternmatch";
                case (DocImageType.Pattern2reference):
                    return "pattern2reference";
                case (DocImageType.Pattern2match):
                    return "pattern2match";
                case (DocImageType.Confirmreference):
                    return "confirmreference";
                case (DocImageType.Confirmmatch):
                    return "confirmmatch";
                case (DocImageType.Blankarea):
                    return "blankarea";
                case (DocImageType.Dullimage):
                    return "dullimage";
                case (DocImageType.Signature):
                    return "signature";
                case (DocImageType.Back):
                    return "back";
                case (DocImageType.BackInfrared):
                    return "backinfrared";
                case (DocImageType.BackUltraviolet):
                    return "backultraviolet";
                case (DocImageType.Fingerprint):
                    return "fingerprint";
            }
            throw new Exception(
                String.Format(Resources.ErrBadImageType, imageType));
        }

        // Gets the DocumentScanner image type corresponding to
        // the given EPIBUILDER image type

        private static DocImageType GetImageTypeForName(string stImageType)
        {
            // Every name written by GetNameForImageType is accepted on load.
            switch (stImageType.Trim())
            {
                case "visible":
                    return DocImageType.Visible;
                case "infrared":
                    return DocImageType.Infrared;
                case "ultraviolet":
                    return DocImageType.Ultraviolet;
                case "laminate":
                    return DocImageType.Laminate;
                case "tamper":
                    return DocImageType.Tamper;
                case "photo":
                    return DocImageType.Photo;
                case "patternreference":
                    return DocImageType.Patternreference;
                case "patternmatch":
                    return DocImageType.Patternmatch;
                case "pattern2reference":
                    return DocImageType.Pattern2reference;
                case "pattern2match":
                    return DocImageType.Pattern2match;
                case "confirmreference":
                    return DocImageType.Confirmreference;
                case "confirmmatch":
                    return DocImageType.Confirmmatch;
                case "blankarea":
                    return DocImageType.Blankarea;
                case "dullimage":
                    return DocImageType.Dullimage;
                case "signature":
                    return DocImageType.Signature;
                case "back":
                    return DocImageType.Back;
                case "backinfrared":
                    return DocImageType.BackInfrared;
                case "backultraviolet":
                    return DocImageType.BackUltraviolet;
                case "fingerprint":
                    return DocImageType.Fingerprint;
            }
            throw new Exception(
                String.Format(Resources.ErrBadImageType, stImageType));
        }

        // Public methods

        // Document type expected
        public DocumentType DocTypeExpected
        {
            get { return docTypeExpected; }
            set
            {
                docTypeExpected = value;
                fSetDocTypeExpected = true;
            }
        }

        // Erases all currently-defined image types
        public void ClearImageTypes()
        {
            ImageTypes = new List<DocImageType>();
        }

        // Adds an image type to the set
        public void AddImageType(DocImageType imageType)
        {
            ImageTypes.Add(imageType);
            fSetImageTypes = true;
        }

        // Sets the image string, with image types given in a comma-separated list.
        // If the list is empty, the default type  (visible, photo, and signature)
        // will be used.

        public void SetImageString(Object o)
        {
            String stImageString = (string)o;
            // A null or empty string restores the defaults and counts as not set, so Merge will
            // not copy it.
            if (String.IsNullOrEmpty(stImageString))
            {
                SetDefaultImages();
                fSetImageTypes = false;
            }
            else
            {
                ClearImageTypes();
                // Split on commas with each part trimmed; an empty part, as in "visible,", throws
                // through GetImageTypeForName.
                String[] astImageTypes = stImageString.ToLower().Split(',');
                foreach (String stImageType in astImageTypes)
                {
                    // A bad name throws part way through, leaving the list cleared and partly
                    // filled.
                    ImageTypes.Add(GetImageTypeForName(stImageType));
                }
                fSetImageTypes = true;
            }
        }

        // Retrieves the image string, with types in a comma-separated list
        public String GetImageString()
        {
            // Returns null for an empty list, which Load later treats like a missing value and so
            // restores the defaults.
            String ret = null;
            foreach (DocImageType imageType in ImageTypes)
            {
                String stImageType = GetNameForImageType(imageType);
                if (ret == null)
                { ret = stImageType; }
                else
                { ret += ("," + stImageType); }
            }
            return ret;
        } // Returns a string with the image types in the collection

        // Checks if the given image type is in the set
        public Boolean HasImageType(DocImageType imageType)
        {
            return ImageTypes.Contains(imageType);
        }

        // Returns a field set with the currently-defined image types.
        // The field names will be the standard EPIBUILDER names, and the
        // values will be the corresponding DocImageType enum values.
        public IGAFieldSet ImageTypeList
        {
            get
            {
                IGAFieldSet ret = new GAFieldSetClass();
                foreach (DocImageType imageType in ImageTypes)
                {
                    String stImageType = GetNameForImageType(imageType);
                    Object val = imageType;
                    // Image names serve as field names and the enum values as field values.
                    ret.Add(stImageType, ref val);
                }
                return ret;
            }
        }

        // Whether to validate data from the ID card

        public Boolean ShowValidationErrors
        {
            get { return fShowValidationErrors; }
            set
            {
                fShowValidationErrors = value;
                fSetShowValidationErrors = true;
            }
        }

        // Whether test results should be returned

        public Boolean ShowTestResults
        {
            get { return fShowTestResults; }
            set
            {
                fShowTestResults = value;
                fSetShowTestResults = true;
            }
        }

        // Loads settings from the registry

        public void Load(String stDeviceName)
        {
            IEPIConfig cfg = new EPIConfigClass();
            cfg.BaseKey = "Profiles\\Plug-ins\\";

            int iValue;

            // Every value read in Load goes through a setter, so after Load all settings count as
            // set for Merge.
            string stImageTypes = cfg.GetStringValue(stDeviceName, "ImageTypes", null);
            SetImageString(stImageTypes);

            iValue = cfg.GetIntValue(stDeviceName, "DocTypeExpected", 0);
            DocTypeExpected = (DocumentType)iValue;

            // Missing registry values default to 1 (on) for both display flags.
            iValue = cfg.GetIntValue(stDeviceName, "ShowValidationErrors", 1);
            ShowValidationErrors = (iValue != 0);

            iValue = cfg.GetIntValue(stDeviceName, "ShowTestResults", 1);
            ShowTestResults = (iValue != 0);
        }

        // Saves settings to the profile's registry

        public void Save(string stDeviceName)
        {
            IEPIConfig cfg = new EPIConfigClass();
            cfg.BaseKey = "Profiles\\Plug-ins\\";

            // Write the settings for this device.
            cfg.SetStringValue(stDeviceName, "ImageTypes", GetImageString());
            cfg.SetIntValue(stDeviceName, "DocTypeExpected",
                (int)DocTypeExpected);
            cfg.SetIntValue(stDeviceName, "ShowValidationErrors",
                ShowValidationErrors ? 1 : 0);
            cfg.SetIntValue(stDeviceName, "ShowTestResults",
                ShowTestResults ? 1 : 0);
        }

        // Merges another settings object into this one, taking parameters set
        // in the other one.

        public void Merge(IEPIDocumentScanSettings o)
        {
            // The cast throws if the other object implements the interface with a different class.
            DocumentScanSettings other = (DocumentScanSettings)o;

            // Copy the parameters which were set in the other object

            if (other.fSetDocTypeExpected)
            { DocTypeExpected = other.DocTypeExpected; }
            if (other.fSetImageTypes)
            {
                ClearImageTypes();
                // Copies the items, so later changes to the other object's list do not show up
                // here.
                ImageTypes.AddRange(other.ImageTypes);
            }
            if (other.fSetShowValidationErrors)
            { ShowValidationErrors = other.ShowValidationErrors; }
            if (other.fSetShowTestResults)
            { ShowTestResults = other.ShowTestResults; }
        }
    } // End DocumentScanSettings Implementation
}
