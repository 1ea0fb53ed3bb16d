using System;
using MMM.Readers;

internal static class ICAODateUtils
{
    /// <summary>
    /// returns true if the date has an allocated value, i.e. not Nullable or DateTime.MinValue
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static bool IsValid(DateTime date)
    {
        // DateTime.MinValue is the sentinel for "no date", as returned by ConvertMRZDate for
        // all-zero fields.
        return (date != DateTime.MinValue);
    }

    /// <summary>
    /// returns true if the test date has passed
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static bool IsPast(DateTime date)
    {
        // Only the date part is compared, so today counts as neither past nor future.
        return (IsValid(date) && (date.Date < DateTime.Today));
    }

    /// <summary>
    /// returns true if the test date is in the future
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static bool IsFuture(DateTime date)
    {
        return (IsValid(date) && (date.Date > DateTime.Today));
    }

    /// <summary>
    /// convert an ICAO date in Y2K format to C#; i.e. the 50 year window has to extend backwards or forwards.
    /// </summary>
    /// <param name="nYear"></param>
    /// <param name="nMonth"></param>
    /// <param name="nDay"></param>
    /// <param name="fFuture">if true, the date is forward-looking like a document expiry, else 
    /// it is a past date like a birthdate</param>
    /// <returns></returns>
    public static DateTime ConvertMRZDate(int nYear, int nMonth, int nDay, bool fFuture)
    {
        // All-zero fields mean no date. An out-of-range month or day makes the DateTime
        // constructor throw ArgumentOutOfRangeException.
        if (nYear + nMonth + nDay == 0)
            return DateTime.MinValue;
        if (nYear < 100)
        {
            int nCurrentYear = DateTime.Today.Year;
            int nCurrentCenturyYear = nCurrentYear - (nCurrentYear % 100);
            nYear += nCurrentCenturyYear;
            if (fFuture)
            {
                if (nYear >= nCurrentYear + 50)
                    nYear -= 100;
            }
            else if (nYear > nCurrentYear)
                nYear -= 100;
        }

        return new DateTime(nYear, nMonth, nDay);
    }

    /// <summary>
    /// Parse an ICAO date in y2k format into a .NET date object
    /// </summary>
    /// <param name="stDate"></param>
    /// <param name="fFuture"></param>
    /// <param name="date"></param>
    /// <returns></returns>
    public static bool ParseMRZDate(string stDate, bool fFuture, out DateTime date)
    {
        // date stays MinValue whenever false is returned. An impossible date such as month 13 is
        // caught here and reported as false.
        date = DateTime.MinValue;
        try
        {
            int nYear, nMonth, nDay;
            // If the string is null or not exactly 6 characters in length, abort
            if (stDate == null || stDate.Length != 6)
                return false;
            // Parse the date. If any substring fails to parse, abort.
            if (!Int32.TryParse(stDate.Substring(0, 2), out nYear))
                return false;
            if (!Int32.TryParse(stDate.Substring(2, 2), out nMonth))
                return false;
            if (!Int32.TryParse(stDate.Substring(4, 2), out nDay))
                return false;
            // Convert to a .NET date object
            date = ConvertMRZDate(nYear, nMonth, nDay, fFuture);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Format a C# date in the y2K calendar for MRZ reporting
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static string FormatMRZDate(DateTime date)
    {
        // Keeps only two year digits; for example, 5 July 2031 becomes "310705". The century is
        // lost and has to be restored by ConvertMRZDate.
        return string.Format("{0:00}{1:00}{2:00}", date.Year % 100, date.Month, date.Day);
    }
}
