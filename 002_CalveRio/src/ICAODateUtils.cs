using System;
using System.Globalization;
using System.Linq;

// Utilities for dealing with ICAO 9303-style dates

internal static class ICAODateUtils
{
    // Static methods

    // Determines whether a date is valid
    public static Boolean IsValid(DateTime date)
    { return (date != DateTime.MinValue); }

    // Determines whether a date is in the past
    public static Boolean IsPast(DateTime date)
    { return (IsValid(date) && date.Date < DateTime.Today); }

    // Determines whether a date is in the future
    public static Boolean IsFuture(DateTime date)
    { return (IsValid(date) && date.Date > DateTime.Today); }

    // Converts an MRZ-style date, which has at most a two-digit year,
    // into a full DateTime object with a four-digit year

    public static DateTime ConvertMRZDate(
        int nYear,      // Last two-digits of date
        int nMonth,     // 1 to 12
        int nDay,       // 1 to 31
        Boolean fFuture // If date might be in the future, set to true
        )
    {
        // Check for a blank date
        if ((nYear + nMonth + nDay) == 0)
        { return DateTime.MinValue; }

        // Determine the correct century from the current year's century
        if (nYear < 100)
        {
            // The century is taken from today's year, so results shift as the clock crosses a
            // century; for 2031, century is 2000.
            int nCurrentYear = DateTime.Today.Year;
            int nCurrentCentury = nCurrentYear - (nCurrentYear % 100);
            nYear += nCurrentCentury; // Convert year to four-digit number
            // Future dates land in [this year - 50, this year + 50); in 2031, "81" becomes 1981
            // and "80" becomes 2080.
            if (fFuture)
            {
                // If date is in the future, the last two digits should
                // be in the range <this year,this year+50>
                // This wraps nicely from 81 to 31, for example.
                if (nYear >= (nCurrentYear + 50))
                { nYear -= 100; }
            }
            else
            {
                // If date is in the past, the last two digits should
                //be in the range <this year - 50, this year>
                if (nYear > nCurrentYear)
                { nYear -= 100; }
            }
        }
        // Month or day out of range (e.g. 13 or 32) makes the DateTime constructor throw; callers
        // of ParseMRZDate get false, other callers get the exception.
        return new DateTime(nYear, nMonth, nDay);
    }

    // Parses an MRZ-format date string (YYMMDD) into a DateTime object.
    // Returns false if a valid date could not be read.
    public static Boolean ParseMRZDate(
        string stDate,      // MRZ-format date string (YYMMDD)
        Boolean fFuture,    // True if the date may be in the future
        out DateTime date   // Receives the parsed date
        )
    {
        // The out value is DateTime.MinValue on every false return, which IsValid treats as "no
        // date".
        date = new DateTime();
        try
        {
            // Should be exactly 6 chars
            if ((stDate == null) || (stDate.Length != 6))
            { return false; }

            // First two chars are year, next two are month, last two are day
            int nYear;
            // Digits only: a sign or space, as in "-1", is rejected.
            if (!Int32.TryParse(stDate.Substring(0, 2), NumberStyles.None,
                CultureInfo.InvariantCulture, out nYear))
            { return false; }

            int nMonth;
            if (!Int32.TryParse(stDate.Substring(2, 2), out nMonth))
            { return false; }

            int nDay;
            if (!Int32.TryParse(stDate.Substring(4, 2), out nDay))
            { return false; }

            // An all-zero "000000" returns true with DateTime.MinValue, so a blank date still
            // counts as parsed.
            date = ConvertMRZDate(nYear, nMonth, nDay, fFuture);
            return true;
        }
        catch (Exception)
        { return false; }
    }

    // Fromats a DateTime object as an MRZ-format date (YYMMDD).

    public static string FormatMRZDate(DateTime date)
    {
        if (!IsValid(date))
        { return "000000"; }
        return String.Format("{0:00}{1:00}{2:00}", date.Year % 100, date.Month, date.Day);
    }
}
