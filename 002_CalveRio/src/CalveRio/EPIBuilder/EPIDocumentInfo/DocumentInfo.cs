using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EPIBUILDER;
using Microsoft.Win32;
using System.Threading;
using System.Globalization;
using CalveRio.EPIBuilder.EPIDocumentInfo.Properties;

namespace CalveRio.EPIBuilder.EPIDocumentInfo
{
    // Public class to store parsed data from a document, including type, validity, numbers, etc.
    [ProgId("EPIBUILDER.EPIDocumentInfo"),
    Guid("C978A367-B181-4f0d-AB63-ED3570E84BD1"),
    ClassInterface(ClassInterfaceType.None)]
    public class DocumentInfo : IEPIDocumentInfo, IGAFieldSet
    {
        // Length of an MRZ line
        public const int MRZLineLength = 44;

        /// <summary>
        /// The legacy field set is a snapshot; it is refreshed only when UpdateFieldSet is called.
        /// </summary>
        private IGAFieldSet m_setLegacy; // Legacy field set for older Task code

        // Internal storage

        private String m_stDocType;
        private String m_stDocNumber;
        private String m_stSurname;
        private String m_stGivenName;
        private String m_stGender;
        private String m_stNationality;
        private String m_stIssuingCountry;
        private String m_stOtherData;
        private String m_stFullName;
        private String m_stState;
        private String m_stAddress;
        private String m_stEyeColor;
        private String m_stHeight;
        private String m_stWeight;

        // Constructor
        public DocumentInfo()
        {
            // Set the UI locale from the configured language
            String stLanguage = (String)Registry.GetValue(
                @"HKEY_CURRENT_USER\SOFTWARE\CalveRio Systems\EPIBUILDER\6",
                "Language", null);
            // An empty HKCU value falls back to HKLM; anything but "FR", in any case, selects
            // en-US.
            if ((stLanguage == null) || (stLanguage == ""))
            {
                stLanguage = (String)Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6",
                    "Language", null);
            }
            if ((stLanguage != null) && (stLanguage.ToUpper() == "FR"))
            {
                // Sets the culture of the whole calling thread, not just this object, and affects
                // resource lookups such as DocTypeName.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-CA");
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }

            DocTypeKnown = false;

            // Initialize the legacy field set
            m_setLegacy = new GAFieldSetClass();
        }

        // Strips extraneous characters and blanks out of a document text string
        private String Strip(String stIn)
        {
            // '<' is the MRZ filler character; it becomes a space and the ends are trimmed. A null
            // value stays null.
            if (stIn == null)
            { return null; }
            String stOut = stIn.Replace('<', ' ');
            stOut = stOut.Trim();
            return stOut;
        }

        // Updates the legacy field set
        public void UpdateFieldSet()
        {
            // Rebuilt from scratch each time, which also discards any fields added through the
            // IGAFieldSet methods.
            m_setLegacy.RemoveAll();
            Object o;
            o = DocTypeKnown ? 1 : 0;
            m_setLegacy.Add("KNOWNDOCTYPE", ref o);
            o = DocType;
            m_setLegacy.Add("DOCTYPE", ref o);
            o = IsValid ? 1 : 0;
            m_setLegacy.Add("VALID", ref o);
            o = MRZ1;
            m_setLegacy.Add("MRZ1", ref o);
            o = MRZ2;
            m_setLegacy.Add("MRZ2", ref o);
            o = Surname;
            m_setLegacy.Add("SURNAME", ref o);
            o = GivenName;
            m_setLegacy.Add("GIVENNAME", ref o);
            o = Gender;
            m_setLegacy.Add("GENDER", ref o);
            // A date not set (MinValue) formats as "000000".
            o = ICAODateUtils.FormatMRZDate(BirthDate);
            m_setLegacy.Add("DOB", ref o);
            o = Nationality;
            m_setLegacy.Add("NATIONALITY", ref o);
            o = DocNumber;
            m_setLegacy.Add("DOCNO", ref o);
            o = ICAODateUtils.FormatMRZDate(ExpiryDate);
            m_setLegacy.Add("EXPIRY", ref o);
            o = IssuingCountry;
            m_setLegacy.Add("ISSUINGCOUNTRY", ref o);
            o = State;
            m_setLegacy.Add("STATE", ref o);
            o = OtherData;
            m_setLegacy.Add("OTHERDATA", ref o);
            o = TestsPassed;
            m_setLegacy.Add("TESTSPASSED", ref o);
            o = TestsFailed;
            m_setLegacy.Add("TESTSFAILED", ref o);
        }

        #region IEPIDocumentInfo Members

        // Whether the document's document type code is known
        public Boolean DocTypeKnown { get; set; }

        // Type code of document, such as "P", "P(N)", "P(L)", "LIC", etc.;
        // corresponds to the first chars of  the first MRZ line
        public String DocType {
            get { return m_stDocType; }
            set { m_stDocType = Strip(value);
                // Setting DocType also sets DocTypeKnown, overriding any earlier explicit value.
                DocTypeKnown = !String.IsNullOrEmpty(m_stDocType); }
        }

        // US-English description of the document type, derived from the type code
        public String DocTypeName {
            get {
                String stCode = DocType;
                if (stCode != null)
                {
                    // Only 1 or 2 character codes are mapped, so "P(N)" or "LIC" come back as the
                    // raw code.
                    if ((stCode.Length == 1) || (stCode.Length == 2))
                    {
                        if (stCode[0] == 'P')
                        { return Resources.DocTypePassport; }
                        else if (stCode[0] == 'V')
                        { return Resources.DocTypeVisa; }
                        else if (stCode == "DL")
                        { return Resources.DocTypeDriversLicense; }
                    }
                }
                // Unmatched codes, and null, are returned unchanged.
                return stCode;
            }
        }
            // Whether the document passed validation checks

        public Boolean IsValid { get; set; }

        // Document number
        public String DocNumber { get { return m_stDocNumber; } set {
            m_stDocNumber = Strip(value); } }

        // Surname (family name)
        public String Surname { get { return m_stSurname; } set {
          m_stSurname = Strip(value); } }

        // Given names
        public String GivenName { get { return m_stGivenName; } set {
            m_stGivenName = Strip(value); } }

        // Gender or sex
        public String Gender { get { return m_stGender; } set {
            m_stGender = Strip(value); } }

        // Nationality code from MRZ chars 12-13
        public String Nationality { get { return m_stNationality; }
        // Unlike most setters, no filler stripping is done, so '<' characters are kept.
        set { m_stNationality = value; } }

        // Birth date
        public DateTime BirthDate { get; set; }

        // Document expiry date
        public DateTime ExpiryDate { get; set; }

        // Issuing country code from MRZ chars 3-4
        public String IssuingCountry { get { return m_stIssuingCountry; }
        set { m_stIssuingCountry = value; } }

        // Other data, such as personal identification number
        public String OtherData { get { return m_stOtherData; }
        set { m_stOtherData = Strip(value); } }

        // First line of MRZ data, if available
        public String MRZ1 { get; set; }

        // Second line of MRZ data, if available
        public String MRZ2 { get; set; }

        // Display list of tests passed, if so configured
        public String TestsPassed { get; set; }

        // Displays list tests failed, if so configured
        public String TestsFailed { get; set; }

        // Full name
        public String FullName { get { return m_stFullName; } set {
            m_stFullName = Strip(value); } }

        // State or province issuing the license
        public String State { get { return m_stState; } set { m_stState = Strip(value); } }

        // Date the license was issued
        public DateTime IssueDate { get; set; }

        // Address
        public String Address { get { return m_stAddress; } set {
            m_stAddress = Strip(value); } }

        // Eye color
        public String EyeColor { get { return m_stEyeColor; } set {
            m_stEyeColor = Strip(value); } }

        // Height
        public String Height { get { return m_stHeight; } set {
            m_stHeight = Strip(value); } }

        // Weight
        public String Weight { get { return m_stWeight; } set {
            m_stWeight = Strip(value); } }
        #endregion
        #region IGAFieldSet Members

        /// <summary>
        /// The IGAFieldSet members all forward to the legacy set, so COM clients can read this
        /// object as a field set.
        /// </summary>
        public void Add(string bstrName, ref object pvarValue)
        { m_setLegacy.Add(bstrName, ref pvarValue); }

        public void AddField(IGAField pfield)
        { m_setLegacy.AddField(pfield); }

        public void AddUnique(string bstrName, ref object pvarValue)
        { m_setLegacy.AddUnique(bstrName, ref pvarValue); }

        public IGAFieldSet Clone()
        { return m_setLegacy.Clone(); }

        public int Count
        { get { return m_setLegacy.Count; } }

        public IGAField Item(int iitem)
        { return m_setLegacy.Item(iitem); }

        public void Remove(string bstrName)
        { m_setLegacy.Remove(bstrName); }

        public void RemoveAll()
        { m_setLegacy.RemoveAll(); }

        public void RemoveIndex(int iitem)
        { m_setLegacy.RemoveIndex(iitem); }

        public object _NewEnum
        { get { return m_setLegacy._NewEnum; } }

        public object get_Value(string bstrName)
        { return m_setLegacy.get_Value(bstrName); }

        public void set_Value(string bstrName, ref object pvarValue)
        { m_setLegacy.set_Value(bstrName, ref pvarValue); }

        #endregion
    }
}
