using System;
using System.Collections.Generic;
using EPIBUILDER;

namespace CalveRio.EPIBuilder.EPIDocumentInfo
{
    // Stores all data and image data found on a document
    public class ScannedDoc
    {
        // Images, as a collection of DocImageType->IGAImage
        public Dictionary<DocImageType, IGAImage> Images;

        // Data
        public DocumentInfo Data;

        // Chip BAC data, used for rescanning the document.

        public String BACDocNum;
        public String BACDateBirth;
        public String BACDateExpiry;

        // Flags
        public Boolean HasData;
        public Boolean HasChipData;

        // Default constructor
        public ScannedDoc()
        {
            // The constructor goes through Clear, so a new object and a cleared one start in the
            // same state.
            Clear();
        }

        // Clears document data
        public void Clear()
        {
            Images = new Dictionary<DocImageType, IGAImage>();
            // A new DocumentInfo changes the thread UI culture from the registry on every Clear.
            Data = new DocumentInfo();
            BACDocNum = null;
            BACDateBirth = null;
            BACDateExpiry = null;
            HasData = false;
            HasChipData = false;
        }

        // Check if a specific image exists
        public Boolean HasImage(DocImageType imageType)
        { return Images.ContainsKey(imageType); }

        // Retrieves a specific image
        public IGAImage GetImage(DocImageType imageType)
        {
            if (HasImage(imageType))
            { return Images[imageType]; }
            return null;
        }

        // Sets a specific image
        public void AddImage(DocImageType imageType, IGAImage image)
        { Images[imageType] = image; }

        // Tracks the result of a test
        public void TestResult(String stTestName, Boolean fPassed)
        {
            String stList;
            if (fPassed)
            {
                stList = Data.TestsPassed;
                if (stList == null)
                { stList = ""; }
                if (stList.Length > 0)
                { stList += "\r\n"; }
                stList += stTestName;
                Data.TestsPassed = stList;
            }
            else
            {
                stList = Data.TestsFailed;
                if (stList == null)
                { stList = ""; }
                if (stList.Length > 0)
                { stList += "\r\n"; }
                stList += stTestName;
                Data.TestsFailed = stList;

                // If any tests fail, mark the document as invalid.
                Data.IsValid = false;
            }
        } // End ScannedDoc Implementation
    } // End ScannedDoc
}
