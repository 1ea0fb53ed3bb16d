// Stand-in for the page-reader SDK's machine-readable-zone data (MMM.Readers): the fields of an
// ICAO 9303 zone of two 44-character (passport) or two 36-character lines, and whether its check
// digits hold.
namespace MMM.Readers
{
    public class CodelineData
    {
        public string Line1;
        public string Line2;
        public string IssuingState;
        public string Surname;
        public string Forenames;
        public string DocNumber;
        public string Nationality;
        public Date DateOfBirth;
        public Date ExpiryDate;
        public char ShortSex;
        public CheckDigitResult CodelineValidationResult = CheckDigitResult.IS_INCORRECT;

        // Lines of any other length keep only Line1 and Line2 and fail validation.
        public CodelineData(string stLine1, string stLine2)
        {
            Line1 = stLine1;
            Line2 = stLine2;
            int n = stLine1.Length;
            if ((n != 44 && n != 36) || stLine2.Length != n)
                return;

            IssuingState = stLine1.Substring(2, 3);
            string stName = stLine1.Substring(5);
            int iSplit = stName.IndexOf("<<");
            Surname = (iSplit < 0) ? stName : stName.Substring(0, iSplit);
            Forenames = (iSplit < 0) ? "" : stName.Substring(iSplit + 2);
            DocNumber = stLine2.Substring(0, 9);
            Nationality = stLine2.Substring(10, 3);
            DateOfBirth = ParseDate(stLine2.Substring(13, 6));
            ShortSex = stLine2[20];
            ExpiryDate = ParseDate(stLine2.Substring(21, 6));

            bool fOK = Holds(stLine2, 0, 9) && Holds(stLine2, 13, 6) && Holds(stLine2, 21, 6);
            if (n == 44)
            {
                fOK = fOK && Holds(stLine2, 28, 14) &&
                    CheckDigit(stLine2.Substring(0, 10) + stLine2.Substring(13, 7) + stLine2.Substring(21, 22)) == stLine2[43];
            }
            if (fOK)
                CodelineValidationResult = CheckDigitResult.IS_CORRECT;
        }

        private static Date ParseDate(string st)
        {
            int y, m, d;
            int.TryParse(st.Substring(0, 2), out y);
            int.TryParse(st.Substring(2, 2), out m);
            int.TryParse(st.Substring(4, 2), out d);
            return new Date { Year = y, Month = m, Day = d };
        }

        // Whether the field of nLength characters at iStart is followed by its check digit.
        private static bool Holds(string stLine, int iStart, int nLength)
        {
            return CheckDigit(stLine.Substring(iStart, nLength)) == stLine[iStart + nLength];
        }

        // ICAO 9303 check digit: digits count as themselves, A-Z as 10-35 and the filler '<' as 0,
        // weighted 7, 3, 1 in turn, sum modulo 10.
        private static char CheckDigit(string st)
        {
            int[] weights = { 7, 3, 1 };
            int sum = 0;
            for (int i = 0; i < st.Length; i++)
            {
                char c = st[i];
                int v = char.IsDigit(c) ? c - '0' : (c >= 'A' && c <= 'Z') ? c - 'A' + 10 : 0;
                sum += v * weights[i % 3];
            }
            return (char)('0' + sum % 10);
        }
    }
}
