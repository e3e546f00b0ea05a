/*
 * Converts raw mailbox property values into the text or typed values used to build database
 * statements, and supplies the date-range, folder, filter and connection helpers used by the rest
 * of the analytics collection class. ConvertValueToDbtype switches on a .NET type name to parse,
 * reformat or quote a value, and returns a SqlTypes null when the input is null. GetRequiredDate
 * relies on GetDateRange, which turns a range label into one date or a "start to end" string;
 * GetRequiredDate then widens the end to 23:59:59. GetSelectedFolders filters folder names into a
 * fixed order, and folderObjectType maps such names to Exchange Web Services well-known folders.
 * CheckImpersonation changes the impersonation state of the ExchangeService it is given, so later
 * calls on that service act as the probed mailbox.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Globalization;
using System.Data.SQLite;
using System.Data;
using System.Data.SqlTypes;
using System.Text;

namespace Mail_Analytics
{
    ///<summary>
    ///To Fetch all the required properties from the mailboxes
    ///</summary>

    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Convert the value to Database datatype
        /// </summary>
        /// <returns>returnValue</returns>
        public static object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            // The result starts as the input itself. When parsing or formatting later throws, the
            // catch only logs, so the caller gets back the value as it stood at the second
            // assignment below, not a partly converted one.
            System.Object returnValue = fieldValue;

            // Single quotes are doubled only when the declared type is "System.String". That type
            // has no case of its own, so it falls to the default case, where the doubled text is
            // then wrapped in quotes; for example O'Neil becomes N'O''Neil' on SQL Server.
            try
            {
                if (fieldValue != null && dbfldType == "System.String" && fieldValue.ToString().Contains("'"))
                {
                    fieldValue = fieldValue.ToString().Replace("'", "''");
                }
            }
            catch (Exception e)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote",
                e.Message);
            }

            // This captures the quote-doubled value. Later edits inside a case, such as removing
            // commas, reassign fieldValue and are not reflected here, so a failed parse returns
            // this value.
            returnValue = fieldValue;
            try
            {
                // Each case parses with the matching .NET type and returns either a typed value or
                // a preformatted string. Some cases wrap the result in single quotes for direct
                // insertion into SQL text, and the others leave it unquoted.
                switch (dbfldType)
                {
                    case "System.Int64":
                        if (fieldValue != null)
                        {
                            // Group and decimal separators are both removed before parsing. For
                            // example "1,234.5" becomes "1234.5" and then "12345", so the
                            // fractional part is folded into the digits rather than rounded or
                            // dropped.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            // long.Parse uses the current culture because none is passed. Text
                            // that still is not numeric, or that exceeds the Int64 range, throws;
                            // the catch then returns the value captured earlier.
                            returnValue = long.Parse(fieldValue.ToString());
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlInt64.Null;
                        }

                        break;

                    case "System.Byte[]":
                        if (fieldValue != null)
                        {
                            // The value's text is turned into ASCII bytes and then into an
                            // unseparated hexadecimal string inside quotes. For example "AB" gives
                            // bytes 41 and 42, BitConverter yields "41-42", and after the dashes
                            // are removed the result is '4142'.
                            returnValue = Encoding.ASCII.GetBytes(fieldValue.ToString());
                            returnValue = string.Format("'{0}'", BitConverter.ToString((byte[])returnValue).Replace("-", ""));
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlBytes.Null;
                        }

                        break;

                    case "System.Boolean":
                        if (fieldValue != null)
                        {
                            // Before bool.Parse, yes/no and 1/0 are mapped to true/false without
                            // regard to case. Any other text must already be "true" or "false" in
                            // some casing, or bool.Parse throws and the original value is
                            // returned.
                            if (fieldValue.ToString().ToLower() == "yes")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "no")
                                fieldValue = "false";
                            if (fieldValue.ToString().ToLower() == "1")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "0")
                                fieldValue = "false";
                            returnValue = bool.Parse(fieldValue.ToString());
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }

                        break;

                    case "System.DateTime":
                        // The value is read with the invariant culture and rewritten as
                        // "yyyy-MM-dd HH:mm:ss" without quotes. The string.Format call leaves the
                        // text as it is. A null input has no else branch here, so it comes back as
                        // plain null, not a SqlTypes null.
                        if (fieldValue != null)
                        {
                            returnValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString(
                                "yyyy-MM-dd HH:mm:ss");
                            returnValue = string.Format("{0}", returnValue);
                        }

                        break;

                    case "System.DateTimeOffset":
                        if (fieldValue != null)
                        {
                            // This case converts the value the same way as DateTime. Unlike that
                            // case, it returns SqlDateTime.Null when the input is null.
                            returnValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString(
                                "yyyy-MM-dd HH:mm:ss");
                            returnValue = string.Format("{0}", returnValue);
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }

                        break;
                    case "System.Decimal":
                        if (fieldValue != null)
                        {
                            // Only commas are stripped here and the decimal point is kept, so
                            // "1,234.50" parses to 1234.50. No culture is passed, so the current
                            // culture's rules apply.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            returnValue = decimal.Parse(fieldValue.ToString());
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }

                        break;

                    case "System.Double":
                        if (fieldValue != null)
                        {
                            // This case works the same way as the decimal case. Commas are
                            // removed, the point is kept, and the text is parsed with the current
                            // culture into a double.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            returnValue = double.Parse(fieldValue.ToString());
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlDouble.Null;
                        }

                        break;

                    case "System.Int32":
                        if (fieldValue != null)
                        {
                            // This case strips separators the same way as the Int64 case. For
                            // example "2.5" becomes 25, and values beyond the Int32 range throw,
                            // which returns the captured value.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            returnValue = int.Parse(fieldValue.ToString());
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlInt32.Null;
                        }

                        break;

                    case "System.Single":
                        if (fieldValue != null)
                        {
                            // The value is parsed to float and then turned back into its unquoted
                            // string form.
                            returnValue = float.Parse(fieldValue.ToString());
                            returnValue = string.Format("{0}", returnValue);
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlSingle.Null;
                        }

                        break;

                    case "System.Int16":
                        if (fieldValue != null)
                        {
                            // Separators are removed as for the other integer types. With Int16, a
                            // value such as "40,000" becomes 40000, which exceeds short.MaxValue;
                            // the parse then throws, and the captured value "40,000" is returned.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            returnValue = short.Parse(fieldValue.ToString());
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlInt16.Null;
                        }

                        break;

                    case "System.TimeSpan":
                        if (fieldValue != null)
                        {
                            // The parsed TimeSpan is returned quoted. A null input yields
                            // TimeSpan.Zero rather than a SQL null, so an absent value is stored
                            // as a zero duration.
                            returnValue = TimeSpan.Parse(fieldValue.ToString());
                            returnValue = string.Format("'{0}'", returnValue);
                        }
                        else
                        {
                            returnValue = TimeSpan.Zero;
                        }

                        break;
                    case "System.Byte":
                        if (fieldValue != null)
                        {
                            // The text must be a whole number from 0 to 255 for byte.Parse to
                            // succeed. The result is returned inside single quotes.
                            returnValue = byte.Parse(fieldValue.ToString());
                            returnValue = string.Format("'{0}'", returnValue);
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlByte.Null;
                        }

                        break;
                    case "System.Guid":
                        if (fieldValue != null)
                        {
                            // Guid.Parse checks that the text is a GUID, and the GUID is then
                            // returned inside single quotes.
                            returnValue = Guid.Parse(fieldValue.ToString());
                            returnValue = string.Format("'{0}'", returnValue);
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlGuid.Null;
                        }

                        break;

                    default:
                        if (fieldValue != null)
                        {
                            // Every type not listed above, including "System.String", is treated
                            // as text and quoted. The quote-doubling step before the switch only
                            // ran for "System.String", so other unlisted types are quoted without
                            // escaping.
                            returnValue = fieldValue;

                            //If DB is Sql Server, append  Unicode format in query for value format
                            if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_SQL)
                            {
                                // For SQL Server the N prefix marks the literal as Unicode text;
                                // every other database type gets a plain quoted literal.
                                returnValue = string.Format("N'{0}'", returnValue);
                            }
                            else
                            {
                                returnValue = string.Format("'{0}'", returnValue);
                            }
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlString.Null;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// This maps bucket keys "H1" through "H24" to one-hour labels, where key Hn covers hour
        /// n-1. For example "H13" gives "12:00 to 12:59". Any other key, including "H0" or "H25",
        /// gives an empty string.
        /// </summary>
        private string GetColumnName(string colName)
        {
            var retValue = string.Empty;
            try
            {
                switch (colName)
                {
                    case "H1":
                        retValue = "00:00 to 00:59";
                        break;
                    case "H2":
                        retValue = "01:00 to 01:59";
                        break;
                    case "H3":
                        retValue = "02:00 to 02:59";
                        break;
                    case "H4":
                        retValue = "03:00 to 03:59";
                        break;
                    case "H5":
                        retValue = "04:00 to 04:59";
                        break;
                    case "H6":
                        retValue = "05:00 to 05:59";
                        break;
                    case "H7":
                        retValue = "06:00 to 06:59";
                        break;
                    case "H8":
                        retValue = "07:00 to 07:59";
                        break;
                    case "H9":
                        retValue = "08:00 to 08:59";
                        break;
                    case "H10":
                        retValue = "09:00 to 09:59";
                        break;
                    case "H11":
                        retValue = "10:00 to 10:59";
                        break;
                    case "H12":
                        retValue = "11:00 to 11:59";
                        break;
                    case "H13":
                        retValue = "12:00 to 12:59";
                        break;
                    case "H14":
                        retValue = "13:00 to 13:59";
                        break;
                    case "H15":
                        retValue = "14:00 to 14:59";
                        break;
                    case "H16":
                        retValue = "15:00 to 15:59";
                        break;
                    case "H17":
                        retValue = "16:00 to 16:59";
                        break;
                    case "H18":
                        retValue = "17:00 to 17:59";
                        break;
                    case "H19":
                        retValue = "18:00 to 18:59";
                        break;
                    case "H20":
                        retValue = "19:00 to 19:59";
                        break;
                    case "H21":
                        retValue = "20:00 to 20:59";
                        break;
                    case "H22":
                        retValue = "21:00 to 21:59";
                        break;
                    case "H23":
                        retValue = "22:00 to 22:59";
                        break;
                    case "H24":
                        retValue = "23:00 to 23:59";
                        break;
                    default:
                        retValue = "";
                        break;                   
                }                 
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetColumnName", ex.Message);
            }

            return retValue;
        }

        public static Dictionary<string, string[]> GetRequiredDate(string DateRangeValues)
        {
            // The result holds at most one entry. Its key is the range start and its value is a
            // one-element array with the range end at 23:59:59. Both are formatted with the
            // current culture by ToString(). An unrecognised label leaves the dictionary empty.
            Dictionary<string, string[]> _dict = new Dictionary<string, string[]>();
            try
            {
                DateTime start, end, end1;                
                string[] start_end;
                // The labels are compared in lower case, and only one if block can match because
                // the labels are distinct. A null label throws at ToLower inside the try, so the
                // error is logged and an empty dictionary is returned.
                if (DateRangeValues.ToLower() == "today")
                {
                    // For single-day labels GetDateRange returns one midnight timestamp. Adding 23
                    // hours, 59 minutes and 59 seconds gives the last second of that same day.
                    start = DateTime.Parse(AnalyticsDataCollection.GetDateRange(DateRangeValues), CultureInfo.InvariantCulture);
                    end = start.AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "yesterday")
                {
                    start = DateTime.Parse(AnalyticsDataCollection.GetDateRange(DateRangeValues), CultureInfo.InvariantCulture);
                    end = start.AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "last 7 days")
                {
                    // Splitting the "start to end" string on "to" gives two parts with spaces
                    // around them. DateTime.Parse accepts those spaces, and the date text itself
                    // contains no "to", so there are always exactly two entries.
                    start_end = AnalyticsDataCollection.GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    start = DateTime.Parse(start_end[0], CultureInfo.InvariantCulture);
                    // The end date arrives at midnight, so 23:59:59 is added to make the range
                    // include the whole final day.
                    end = DateTime.Parse(start_end[1], CultureInfo.InvariantCulture).AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "this week")
                {
                    start_end = AnalyticsDataCollection.GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    start = DateTime.Parse(start_end[0], CultureInfo.InvariantCulture);
                    end = DateTime.Parse(start_end[1], CultureInfo.InvariantCulture).AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "last week")
                {
                    start_end = AnalyticsDataCollection.GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    start = DateTime.Parse(start_end[0], CultureInfo.InvariantCulture);
                    end = DateTime.Parse(start_end[1], CultureInfo.InvariantCulture).AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "this month")
                {
                    start_end = AnalyticsDataCollection.GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    start = DateTime.Parse(start_end[0], CultureInfo.InvariantCulture);
                    end = DateTime.Parse(start_end[1], CultureInfo.InvariantCulture).AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "last month")
                {
                    start_end = AnalyticsDataCollection.GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    start = DateTime.Parse(start_end[0], CultureInfo.InvariantCulture);
                    end = DateTime.Parse(start_end[1], CultureInfo.InvariantCulture).AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "last 3 months")
                {
                    start_end = AnalyticsDataCollection.GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    start = DateTime.Parse(start_end[0], CultureInfo.InvariantCulture);
                    end = DateTime.Parse(start_end[1], CultureInfo.InvariantCulture).AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
                if (DateRangeValues.ToLower() == "last 6 months")
                {
                    start_end = AnalyticsDataCollection.GetDateRange(DateRangeValues).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    start = DateTime.Parse(start_end[0], CultureInfo.InvariantCulture);
                    end = DateTime.Parse(start_end[1], CultureInfo.InvariantCulture).AddHours(23);
                    end = end.AddMinutes(59);
                    end1 = end.AddSeconds(59);
                    _dict.Add(start.ToString(), new string[] { end1.ToString() });
                }
            }
            catch (Exception ex)
            {
                // A parse failure in any branch is only logged. The dictionary is returned empty,
                // because Add runs only after both ends have parsed.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRequiredDate()", ex.Message);
            }
            
            return _dict;
        }

        /// <summary>
        /// This turns a range label into text that GetRequiredDate parses. Single-day labels give
        /// one "MM/dd/yyyy HH:mm:ss" value, and range labels give "start to end". Every value is
        /// truncated to midnight with .Date. There is no try here, so a null label throws to the
        /// caller.
        /// </summary>
        public static string GetDateRange(string dtrange)
        {
            var path = string.Empty;
            var selectedOption = dtrange.ToLower();
            
            switch (selectedOption)
            {
                case "yesterday":
                    path = DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                    break;
                case "today":
                    path = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    break;
                case "last 7 days":
                    // Going back six days and including today makes a seven-day range.
                    var start7 = DateTime.Now.AddDays(-6);
                    var end7 = DateTime.Now;
                    path = string.Format("{0} to {1}", start7.Date.ToString("MM/dd/yyyy HH:mm:ss"), end7.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "last week":
                    // The loop walks back from today to the most recent Sunday, which is today
                    // itself when today is Sunday. Seven more days back gives the previous Sunday,
                    // and adding six days gives the Saturday that ends that week.
                    var previousWeek = DayOfWeek.Sunday;

                    var prevDate = DateTime.Today;
                    while (prevDate.DayOfWeek != previousWeek)
                    {
                        prevDate = prevDate.AddDays(-1);
                    }
                    prevDate = prevDate.AddDays(-7);
                    var prevWeekFirstDate = prevDate;
                    var prevToDate = prevDate.AddDays(6);
                    path = string.Format("{0} to {1}", prevWeekFirstDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), prevToDate.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "this week":
                    // The week is taken to start on Sunday. The range runs from the most recent
                    // Sunday through today, so on a Sunday it covers a single day.
                    var thisWeek = DayOfWeek.Sunday;
                    var today = DateTime.Today;
                    while (today.DayOfWeek != thisWeek)
                    {
                        today = today.AddDays(-1);
                    }
                    var todate1 = DateTime.Today;
                    path = string.Format("{0} to {1}", today.Date.ToString("MM/dd/yyyy HH:mm:ss"), todate1.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "last month":
                    var lastmonthstart = DateTime.Now;
                    // AddMonths(-1) also handles January by moving to December of the previous
                    // year. DaysInMonth then gives the last day of that month, including 29 in a
                    // leap-year February.
                    lastmonthstart = lastmonthstart.AddMonths(-1);
                    var startDate = new DateTime(lastmonthstart.Year, lastmonthstart.Month, 1);
                    var endDate = new DateTime(lastmonthstart.Year, lastmonthstart.Month, DateTime.DaysInMonth(lastmonthstart.Year, lastmonthstart.Month));
                    path = "" + string.Format("{0} to {1}", startDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), endDate.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "this month":
                    var startDateofCurrMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);//current month startdate
                    // The range normally ends today. For the "lstResourceMailbox" report category
                    // it runs to the last day of the current month instead, which includes days
                    // that have not yet come.
                    if(MailSuite.Support.Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        var endDateofCurrMonth = DateTime.Today;
                        path = "" + string.Format("{0} to {1}", startDateofCurrMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"), endDateofCurrMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else
                    {
                        var endDateofCurrMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        path = "" + string.Format("{0} to {1}", startDateofCurrMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"), endDateofCurrMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    
                    break;
                case "last 3 months":
                    var currMonthStartDate = DateTime.Now;
                    var currdate = new DateTime(currMonthStartDate.Year, currMonthStartDate.Month, 1);//current month startdate
                    // Both this range and the six-month one below leave out the current month.
                    // They start at the first day of the month three (or six) months back and end
                    // the day before the current month begins.
                    var lastThreeMonthStartDate = currdate.AddMonths(-3);
                    var lastThreeMonthEndDate = currdate.AddDays(-1);
                    path = "" + string.Format("{0} to {1}", lastThreeMonthStartDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), lastThreeMonthEndDate.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "last 6 months":
                    var currntMonthStartDate = DateTime.Now;
                    var currentMonthstartdate = new DateTime(currntMonthStartDate.Year, currntMonthStartDate.Month, 1);//current month startdate
                    var lastSixMonthStartDate = currentMonthstartdate.AddMonths(-6);
                    var lastSixMonthEndDate = currentMonthstartdate.AddDays(-1);
                    path = "" + string.Format("{0} to {1}", lastSixMonthStartDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), lastSixMonthEndDate.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                default:
                    // An unrecognised label returns the current date and time in the current
                    // culture's default format, not in the "MM/dd/yyyy" format the other cases
                    // use.
                    path = "" + DateTime.Now;
                    break;
            }

            return path;
        }

        /// <summary>
        ///To get the selected mailbox folders
        /// </summary>
        /// <returns>foldersList</returns>
        public List<string> GetSelectedFolders(List<string> SelectedMailboxFolders)
        {
            // The output lists only the twelve recognised names, in this fixed order, whatever the
            // input order. Duplicates collapse to one entry, and the match is case-sensitive. For
            // example ["calendar","inbox","Inbox","foo"] gives ["inbox","calendar"]. A null list
            // is logged and gives an empty list.
            List<string> foldersList = new List<string>();
            try
            {
                if (SelectedMailboxFolders.Contains("publicfolders"))
                {
                    foldersList.Add("publicfolders");
                }
                if (SelectedMailboxFolders.Contains("messagefolders"))
                {
                    foldersList.Add("messagefolders");
                }
                if (SelectedMailboxFolders.Contains("inbox"))
                {
                    foldersList.Add("inbox");
                }
                if (SelectedMailboxFolders.Contains("drafts"))
                {
                    foldersList.Add("drafts");
                }
                if (SelectedMailboxFolders.Contains("sentitems"))
                {
                    foldersList.Add("sentitems");
                }
                if (SelectedMailboxFolders.Contains("deleteditems"))
                {
                    foldersList.Add("deleteditems");
                }
                if (SelectedMailboxFolders.Contains("contacts"))
                {
                    foldersList.Add("contacts");
                }
                if (SelectedMailboxFolders.Contains("tasks"))
                {
                    foldersList.Add("tasks");
                }
                if (SelectedMailboxFolders.Contains("calendar"))
                {
                    foldersList.Add("calendar");
                }
                if (SelectedMailboxFolders.Contains("journal"))
                {
                    foldersList.Add("journal");
                }
                if (SelectedMailboxFolders.Contains("custom"))
                {
                    foldersList.Add("custom");
                }
                if (SelectedMailboxFolders.Contains("other"))
                {
                    foldersList.Add("other");
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedFolders()", ex.Message);
            }

            return foldersList;
        }

        /// <summary>
        /// To Check Folder Type
        /// </summary>
        /// <param name="folderType"></param>
        /// <returns></returns>
        public Microsoft.Exchange.WebServices.Data.WellKnownFolderName folderObjectType(string folderType)
        {
            // Folder names are matched in lower case, and the "recursive" variants map to the same
            // root as their plain names. Names with no mapping, such as "custom" or "other" from
            // GetSelectedFolders, fall back to the message folder root. A null name throws here.
            switch (folderType.ToLower())
            {
                case "publicfolders":
                case "publicfoldersrecursive":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.PublicFoldersRoot;
                case "messagefolders":
                case "messagefoldersrecursive":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot;
                case "inbox":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Inbox;
                case "drafts":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Drafts;
                case "sentitems":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.SentItems;
                case "deleteditems":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.DeletedItems;
                case "contacts":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Contacts;
                case "tasks":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Tasks;
                case "calendar":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar;
                case "journal":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Journal;
                case "junk":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.JunkEmail;
                case "search":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.SearchFolders;
                case "sync":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.SyncIssues;
                case "notes":
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Notes;
                default:
                    return Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot;
            }
        }

        /// <summary>
        /// To Select the logical operands
        /// </summary>
        /// <param name="logicalCondition"></param>
        /// <returns></returns>
        public Microsoft.Exchange.WebServices.Data.LogicalOperator selectedFilterSettings(string logicalCondition)
        {
            // Only "and", in any casing, selects And; every other string, including an empty one,
            // selects Or. A null string throws.
            if (logicalCondition.ToLower() == "and")
            {
                return Microsoft.Exchange.WebServices.Data.LogicalOperator.And;
            }
            else
            {
                return Microsoft.Exchange.WebServices.Data.LogicalOperator.Or;
            }
        }

        /// <summary>
        /// Accepts any value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static bool CheckValue(string value)
        {
            return true;
        }

        /// <summary>
        /// To Validate the SSL Policy Error
        /// </summary>
        /// <returns></returns>
        public bool Validate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors ssPolicy)
        {
            // The method has the RemoteCertificateValidationCallback signature, and it accepts a
            // server certificate only when the SSL policy check reported no errors.
            return ssPolicy == SslPolicyErrors.None;
        }

        /// <summary>
        /// To Check the Impersonation
        /// </summary>
        /// <param name="exchgService"></param>
        /// <param name="smtpAddress"></param>
        /// <returns></returns>
        public bool CheckImpersonation(Microsoft.Exchange.WebServices.Data.ExchangeService exchgService, string smtpAddress)
        {
            try
            {
                // This sets impersonation on the service passed in and leaves it set afterwards,
                // whether the probe succeeds or not. Later requests on that service run as this
                // mailbox.
                exchgService.ImpersonatedUserId = new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(Microsoft.Exchange.WebServices.Data.ConnectingIdType.SmtpAddress,
                smtpAddress);
                try
                {
                    // The header is removed before it is added, so a repeated call replaces the
                    // anchor mailbox instead of failing on a duplicate key. Any header error is
                    // ignored, so the probe still runs.
                    exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchgService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                }
                catch { }
                
                // Binding the Junk Email folder acts as the access test. The method returns true
                // when the bind succeeds as the impersonated user, and any exception is logged
                // with the address and gives false.
                Microsoft.Exchange.WebServices.Data.Folder.Bind(exchgService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkimpersonation", new object[] { smtpAddress, ex.Message });
                return false;
            }
        }

        /// <summary>
        /// To verifying the Proxy Settings
        /// </summary>
        /// <returns>status </returns>
        public static bool getproxy()
        {
            bool status = false;

            try
            {
                // The default proxy's address is read. When no address is set, reading AbsoluteUri
                // throws, and the catch turns that into false, so true means a non-empty proxy URI
                // was found.
                string proxyurl = WebProxy.GetDefaultProxy().Address.AbsoluteUri;
                if (proxyurl != string.Empty)
                {
                    status = true;
                }
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }
    }
}
