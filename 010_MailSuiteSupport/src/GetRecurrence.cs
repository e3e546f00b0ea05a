/*
 * Turns an Exchange Web Services Recurrence into a compact XML string, with one branch per pattern
 * type: daily, weekly, relative monthly, absolute monthly, absolute yearly and relative yearly.
 * Every branch builds the same recurrence/rule skeleton. It holds a repeat child describing the
 * pattern, a firstDayOfWeek fixed to su, and at most one end element: repeatInstances, windowEnd
 * or repeatForever. The tree is then serialized on one line without indentation. A null
 * recurrence, or a subtype that matches none of the branches, returns the empty string. Any
 * exception is logged and also ends in the empty string, because the result is assigned only as
 * the last step of a branch.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Linq;
using System.Xml.Linq;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace MailSuite.Support
{
    /// <summary>
    /// Holds no fields; GetRecurrenceValue keeps everything in locals, so one instance can be
    /// reused for any number of calls.
    /// </summary>
    public class GetRecurrence
    {
        /// <summary>
        /// The is checks are tried in order and the first match wins. Each branch casts to the type
        /// it has just tested, so its cast cannot fail.
        /// </summary>
        public string GetRecurrenceValue(Recurrence recurrence)
        {
            // Stays empty unless a branch reaches its final serialization, so this is the value
            // returned for null input, unmatched types and the catch path.
            string stringRecurrence = string.Empty;
            try
            {
                if (recurrence != null)
                {
                    // Daily example: Interval 2 with 10 occurrences gives
                    // <recurrence><rule><repeat><daily dayFrequency="2"
                    // /></repeat><firstDayOfWeek>su</firstDayOfWeek><repeatInstances>10</repeatInstances></rule></recurrence>.
                    if (recurrence is Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)
                    {
                        XElement outrecurrence = new XElement("recurrence");
                        XElement outrule = new XElement("rule");
                        XElement outfirstDayOfWeek = new XElement("firstDayOfWeek", "su");
                        XElement uutrepeat = new XElement("repeat");
                        // dayFrequency is created empty so that it already holds its place on the
                        // element. It is filled from Interval at the end of the branch, after the
                        // end element has been added.
                        XElement outdaily = new XElement("daily", new XAttribute("dayFrequency", string.Empty));
                        uutrepeat.Add(outdaily);
                        outrule.Add(uutrepeat);
                        // Children go into rule in this order: repeat, firstDayOfWeek, then the
                        // end element appended below. The relative monthly branch puts
                        // firstDayOfWeek first instead.
                        outrule.Add(outfirstDayOfWeek);
                        outrecurrence.Add(outrule);
                        Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern DailyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)(Microsoft.Exchange.WebServices.Data.Recurrence.IntervalPattern)recurrence;
                        // End handling has the same shape in every branch. An occurrence count
                        // wins over an end date when both are present. If HasEnd is true but
                        // neither value is set, no end element is written at all.
                        if (DailyPattern.HasEnd)
                        {
                            if (DailyPattern.NumberOfOccurrences.HasValue)
                            {
                                XElement outNumOccurrences = new XElement("repeatInstances", DailyPattern.NumberOfOccurrences.Value.ToString());
                                outrule.Add(outNumOccurrences);
                            }
                            else if (DailyPattern.EndDate.HasValue)
                            {
                                // EndDate holds a value here and is written in the fixed XML date
                                // format, so the windowEnd text does not depend on the machine's
                                // regional settings.
                                XElement outEndDate = new XElement("windowEnd", DailyPattern.EndDate.Value);
                                outrule.Add(outEndDate);
                            }
                        }
                        else
                        {
                            XElement outNoEndDate = new XElement("repeatForever", "false");
                            outrule.Add(outNoEndDate);
                        }
                        // Interval is an int, so ToString gives plain digits, e.g. 3 for every
                        // third day.
                        outdaily.SetAttributeValue("dayFrequency", DailyPattern.Interval.ToString());
                        // DisableFormatting keeps the whole tree on one line with no indentation
                        // or line breaks between elements.
                        stringRecurrence = outrecurrence.ToString(SaveOptions.DisableFormatting);
                    }
                    else if (recurrence is Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)
                    {
                        XElement outrecurrence = new XElement("recurrence");
                        XElement outrule = new XElement("rule");
                        XElement outfirstDayOfWeek = new XElement("firstDayOfWeek", "su");
                        XElement uutrepeat = new XElement("repeat");
                        // This daily element is used only when the pattern lists no days.
                        // Otherwise it is never attached, and a weekly element is emitted in its
                        // place.
                        XElement outdaily = new XElement("daily", new XAttribute("weekday", string.Empty));
                        Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern WeeklyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)(Microsoft.Exchange.WebServices.Data.Recurrence.IntervalPattern)recurrence;
                        Microsoft.Exchange.WebServices.Data.DayOfTheWeekCollection daysOfTheWeek = WeeklyPattern.DaysOfTheWeek;
                        // The null check runs first, so the LINQ Count() extension is never called
                        // on a null collection.
                        if (daysOfTheWeek != null && daysOfTheWeek.Count() > 0)
                        {
                            //get weekday properties
                            string weekdaysproperties = string.Empty;

                            // Each listed day appends a two-letter flag fragment with a space on
                            // both sides. Those spaces are what later separates the fragments when
                            // the string is split.
                            for (int i = 0; i <= daysOfTheWeek.Count - 1; i++)
                            {
                                DayOfTheWeek day = daysOfTheWeek[i];
                                // The enum name in lower case is what the cases match, e.g. Monday
                                // becomes monday.
                                switch (day.ToString().ToLower())
                                {
                                    case "sunday":
                                        weekdaysproperties = weekdaysproperties + " su=\"TRUE\" ";
                                        break;
                                    case "monday":
                                        weekdaysproperties = weekdaysproperties + " mo=\"TRUE\" ";
                                        break;
                                    case "tuesday":
                                        weekdaysproperties = weekdaysproperties + " tu=\"TRUE\" ";
                                        break;
                                    case "wednesday":
                                        weekdaysproperties = weekdaysproperties + " we=\"TRUE\" ";
                                        break;
                                    case "thursday":
                                        weekdaysproperties = weekdaysproperties + " th=\"TRUE\" ";
                                        break;
                                    case "friday":
                                        weekdaysproperties = weekdaysproperties + " fr=\"TRUE\" ";
                                        break;
                                    case "saturday":
                                        weekdaysproperties = weekdaysproperties + " sa=\"TRUE\" ";
                                        break;
                                    // Any value that is not a single named day, such as Day,
                                    // Weekday or WeekendDay, is written as the Sunday flag.
                                    default:
                                        weekdaysproperties = weekdaysproperties + " su=\"TRUE\" ";
                                        break;
                                }
                            }

                            // The weekly element starts with no attributes; all of them come from
                            // the ReplaceAttributes call below.
                            XElement outweekly = new XElement("weekly");
                            uutrepeat.Add(outweekly);

                            // Example: Monday and Wednesday with Interval 2 yield mo="TRUE"
                            // we="TRUE" weekFrequency="2", padded with extra spaces. After
                            // splitting and parsing, these become three attributes on weekly, in
                            // that order.
                            string outwerkly_attributes = string.Format("{0} weekFrequency=\"{1}\"", weekdaysproperties, WeeklyPattern.Interval.ToString());
                            // The string is parsed into real XML attributes on the weekly element,
                            // with a repeated day flag written only once.
                            outweekly.ReplaceAttributes(XElement.Parse("<weekly " + string.Join(" ", outwerkly_attributes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct()) + " />").Attributes());
                        }
                        else
                        {
                            // With no listed days, the fallback is a daily element flagged
                            // weekday=true, and the weekly Interval is not written anywhere.
                            outdaily.SetAttributeValue("weekday", "true");
                            uutrepeat.Add(outdaily);
                        }

                        // repeat is attached to rule only now, once it already holds either the
                        // weekly or the daily child.
                        outrule.Add(uutrepeat);
                        outrule.Add(outfirstDayOfWeek);
                        outrecurrence.Add(outrule);
                        if (WeeklyPattern.HasEnd)
                        {
                            if (WeeklyPattern.NumberOfOccurrences.HasValue)
                            {
                                XElement outNumOccurrences = new XElement("repeatInstances", WeeklyPattern.NumberOfOccurrences.Value.ToString());
                                outrule.Add(outNumOccurrences);
                            }
                            else if (WeeklyPattern.EndDate.HasValue)
                            {
                                XElement outEndDate = new XElement("windowEnd", WeeklyPattern.EndDate.Value);
                                outrule.Add(outEndDate);
                            }
                        }
                        else
                        {
                            XElement outNoEndDate = new XElement("repeatForever", "false");
                            outrule.Add(outNoEndDate);
                        }
                        // Serialized only after the end element has been appended, so the end
                        // element is part of the returned text.
                        stringRecurrence = outrecurrence.ToString(SaveOptions.DisableFormatting);
                    }
                    else if (recurrence is Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)
                    {
                        // Relative monthly example: the second Tuesday of every month gives
                        // <monthlyByDay weekdayOfMonth="second" monthFrequency="1" tu="TRUE" />.
                        // The placeholder attributes keep their positions, and the day flag, added
                        // later, comes last.
                        Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern RelativeMonthlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)(Microsoft.Exchange.WebServices.Data.Recurrence.IntervalPattern)recurrence;
                        XElement outrecurrence = new XElement("recurrence");
                        XElement outrule = new XElement("rule");
                        XElement outfirstDayOfWeek = new XElement("firstDayOfWeek", "su");
                        XElement uutrepeat = new XElement("repeat");
                        XElement outmonthlybyDayOfWeek = new XElement("monthlyByDay", new XAttribute("weekdayOfMonth", string.Empty), new XAttribute("monthFrequency", string.Empty));
                        // Unlike the other branches, this one adds firstDayOfWeek to rule before
                        // repeat.
                        outrule.Add(outfirstDayOfWeek);
                        uutrepeat.Add(outmonthlybyDayOfWeek);
                        outrule.Add(uutrepeat);
                        outrecurrence.Add(outrule);
                        if (RelativeMonthlyPattern.HasEnd)
                        {
                            if (RelativeMonthlyPattern.NumberOfOccurrences.HasValue)
                            {
                                XElement outNumOccurrences = new XElement("repeatInstances", RelativeMonthlyPattern.NumberOfOccurrences.Value.ToString());
                                outrule.Add(outNumOccurrences);
                            }
                            else if (RelativeMonthlyPattern.EndDate.HasValue)
                            {
                                XElement outEndDate = new XElement("windowEnd", RelativeMonthlyPattern.EndDate.Value);
                                outrule.Add(outEndDate);
                            }
                        }
                        else
                        {
                            XElement outNoEndDate = new XElement("repeatForever", "false");
                            outrule.Add(outNoEndDate);
                        }
                        Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex weekdaynumber = RelativeMonthlyPattern.DayOfTheWeekIndex;
                        Microsoft.Exchange.WebServices.Data.DayOfTheWeek weekday = RelativeMonthlyPattern.DayOfTheWeek;
                        string day = string.Empty; string weekOfmonth = string.Empty;
                        // The index enum name in lower case gives the ordinal word, e.g. First
                        // becomes first and Last becomes last.
                        weekOfmonth = weekdaynumber.ToString().ToLower();

                        // Uses the same two-letter codes as the weekly branch, plus weekday,
                        // weekend_day and day for the grouped values.
                        switch (weekday)
                        {
                            case DayOfTheWeek.Weekday:
                                day = "weekday";
                                break;
                            case DayOfTheWeek.WeekendDay:
                                day = "weekend_day";
                                break;
                            case DayOfTheWeek.Day:
                                day = "day";
                                break;
                            case DayOfTheWeek.Monday:
                                day = "mo";
                                break;
                            case DayOfTheWeek.Sunday:
                                day = "su";
                                break;
                            case DayOfTheWeek.Tuesday:
                                day = "tu";
                                break;
                            case DayOfTheWeek.Wednesday:
                                day = "we";
                                break;
                            case DayOfTheWeek.Thursday:
                                day = "th";
                                break;
                            case DayOfTheWeek.Friday:
                                day = "fr";
                                break;
                            case DayOfTheWeek.Saturday:
                                day = "sa";
                                break;
                            default:
                                break;
                        }

                        // The mapped code is used as an attribute name rather than a value, so
                        // Friday becomes fr="TRUE" on the element.
                        outmonthlybyDayOfWeek.SetAttributeValue(day, "TRUE");
                        outmonthlybyDayOfWeek.SetAttributeValue("weekdayOfMonth", weekOfmonth);
                        outmonthlybyDayOfWeek.SetAttributeValue("monthFrequency", RelativeMonthlyPattern.Interval.ToString());

                        stringRecurrence = outrecurrence.ToString(SaveOptions.DisableFormatting);
                    }
                    else if (recurrence is Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)
                    {
                        // Absolute monthly example: day 15 every 3 months gives <monthly
                        // monthFrequency="3" day="15" />.
                        Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern MonthlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)(Microsoft.Exchange.WebServices.Data.Recurrence.IntervalPattern)recurrence;
                        XElement outrecurrence = new XElement("recurrence");
                        XElement outrule = new XElement("rule");
                        XElement outfirstDayOfWeek = new XElement("firstDayOfWeek", "su");
                        XElement uutrepeat = new XElement("repeat");
                        XElement outabsoluteMonthly = new XElement("monthly", new XAttribute("monthFrequency", string.Empty), new XAttribute("day", string.Empty));
                        uutrepeat.Add(outabsoluteMonthly);
                        outrule.Add(uutrepeat);
                        outrule.Add(outfirstDayOfWeek);
                        outrecurrence.Add(outrule);
                        if (MonthlyPattern.HasEnd)
                        {
                            if (MonthlyPattern.NumberOfOccurrences.HasValue)
                            {
                                XElement outNumOccurrences = new XElement("repeatInstances", MonthlyPattern.NumberOfOccurrences.Value.ToString());
                                outrule.Add(outNumOccurrences);
                            }
                            else if (MonthlyPattern.EndDate.HasValue)
                            {
                                XElement outEndDate = new XElement("windowEnd", MonthlyPattern.EndDate.Value);
                                outrule.Add(outEndDate);
                            }
                        }
                        else
                        {
                            XElement outNoEndDate = new XElement("repeatForever", "false");
                            outrule.Add(outNoEndDate);
                        }
                        // Interval and DayOfMonth are passed as ints. SetAttributeValue turns them
                        // into the same digit text that the ToString calls produce in the other
                        // branches.
                        outabsoluteMonthly.SetAttributeValue("monthFrequency", MonthlyPattern.Interval);
                        outabsoluteMonthly.SetAttributeValue("day", MonthlyPattern.DayOfMonth);
                        stringRecurrence = outrecurrence.ToString(SaveOptions.DisableFormatting);

                    }
                    else if (recurrence is Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)
                    {
                        Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern YearlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)recurrence;
                        XElement outrecurrence = new XElement("recurrence");
                        XElement outrule = new XElement("rule");
                        XElement outfirstDayOfWeek = new XElement("firstDayOfWeek", "su");
                        XElement uutrepeat = new XElement("repeat");
                        // The attribute order yearFrequency, month, day is fixed here by the
                        // constructor, even though the values are set later in a different order.
                        XElement outabsoluteYearly = new XElement("yearly", new XAttribute("yearFrequency", string.Empty), new XAttribute("month", string.Empty), new XAttribute("day", string.Empty));

                        uutrepeat.Add(outabsoluteYearly);
                        outrule.Add(uutrepeat);
                        outrule.Add(outfirstDayOfWeek);
                        outrecurrence.Add(outrule);
                        if (YearlyPattern.HasEnd)
                        {
                            if (YearlyPattern.NumberOfOccurrences.HasValue)
                            {
                                XElement outNumOccurrences = new XElement("repeatInstances", YearlyPattern.NumberOfOccurrences.Value.ToString());
                                outrule.Add(outNumOccurrences);
                            }
                            else if (YearlyPattern.EndDate.HasValue)
                            {
                                XElement outEndDate = new XElement("windowEnd", YearlyPattern.EndDate.Value);
                                outrule.Add(outEndDate);
                            }
                        }
                        else
                        {
                            XElement outNoEndDate = new XElement("repeatForever", "false");
                            outrule.Add(outNoEndDate);
                        }
                        // This switch has no default, so month stays empty if Month holds a value
                        // outside January to December.
                        string month = string.Empty;
                        switch (YearlyPattern.Month)
                        {
                            case Month.January:
                                month = "1";
                                break;
                            case Month.February:
                                month = "2";
                                break;
                            case Month.March:
                                month = "3";
                                break;
                            case Month.April:
                                month = "4";
                                break;
                            case Month.May:
                                month = "5";
                                break;
                            case Month.June:
                                month = "6";
                                break;
                            case Month.July:
                                month = "7";
                                break;
                            case Month.August:
                                month = "8";
                                break;
                            case Month.September:
                                month = "9";
                                break;
                            case Month.October:
                                month = "10";
                                break;
                            case Month.November:
                                month = "11";
                                break;
                            case Month.December:
                                month = "12";
                                break;
                        }


                        // yearFrequency is always the constant 1; no value from the pattern feeds
                        // it. Example: 10 March gives <yearly yearFrequency="1" month="3" day="10"
                        // />.
                        outabsoluteYearly.SetAttributeValue("yearFrequency", "1");
                        outabsoluteYearly.SetAttributeValue("day", YearlyPattern.DayOfMonth);
                        outabsoluteYearly.SetAttributeValue("month", month);

                        stringRecurrence = outrecurrence.ToString(SaveOptions.DisableFormatting);

                    }
                    else if (recurrence is Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)
                    {
                        // Relative yearly example: the last Friday of November gives <yearlyByDay
                        // yearFrequency="1" month="11" fr="TRUE" weekdayOfMonth="last" />.
                        Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern relativeYearlyPattern = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)recurrence;
                        XElement outrecurrence = new XElement("recurrence");
                        XElement outrule = new XElement("rule");
                        XElement outfirstDayOfWeek = new XElement("firstDayOfWeek", "su");
                        XElement uutrepeat = new XElement("repeat");
                        // The element is yearlyByDay despite the variable name. weekdayOfMonth has
                        // no placeholder here, so it lands after the day flag.
                        XElement outmonthlyByDayOfWeek = new XElement("yearlyByDay", new XAttribute("yearFrequency", string.Empty), new XAttribute("month", string.Empty));
                        uutrepeat.Add(outmonthlyByDayOfWeek);
                        outrule.Add(uutrepeat);
                        outrule.Add(outfirstDayOfWeek);
                        outrecurrence.Add(outrule);
                        if (relativeYearlyPattern.HasEnd)
                        {
                            if (relativeYearlyPattern.NumberOfOccurrences.HasValue)
                            {
                                XElement outNumOccurrences = new XElement("repeatInstances", relativeYearlyPattern.NumberOfOccurrences.Value.ToString());
                                outrule.Add(outNumOccurrences);
                            }
                            else if (relativeYearlyPattern.EndDate.HasValue)
                            {
                                XElement outEndDate = new XElement("windowEnd", relativeYearlyPattern.EndDate.Value);
                                outrule.Add(outEndDate);
                            }
                        }
                        else
                        {
                            XElement outNoEndDate = new XElement("repeatForever", "false");
                            outrule.Add(outNoEndDate);
                        }
                        string day = string.Empty;
                        string month = string.Empty;
                        Microsoft.Exchange.WebServices.Data.DayOfTheWeek weekday = relativeYearlyPattern.DayOfTheWeek;
                        // Same weekday-to-code mapping as the relative monthly branch.
                        switch (weekday)
                        {
                            case DayOfTheWeek.Weekday:
                                day = "weekday";
                                break;
                            case DayOfTheWeek.WeekendDay:
                                day = "weekend_day";
                                break;
                            case DayOfTheWeek.Day:
                                day = "day";
                                break;
                            case DayOfTheWeek.Monday:
                                day = "mo";
                                break;
                            case DayOfTheWeek.Sunday:
                                day = "su";
                                break;
                            case DayOfTheWeek.Tuesday:
                                day = "tu";
                                break;
                            case DayOfTheWeek.Wednesday:
                                day = "we";
                                break;
                            case DayOfTheWeek.Thursday:
                                day = "th";
                                break;
                            case DayOfTheWeek.Friday:
                                day = "fr";
                                break;
                            case DayOfTheWeek.Saturday:
                                day = "sa";
                                break;
                            default:
                                break;
                        }
                        // Same month-to-number mapping as the absolute yearly branch; the default
                        // leaves month empty.
                        switch (relativeYearlyPattern.Month)
                        {
                            case Month.January:
                                month = "1";
                                break;
                            case Month.February:
                                month = "2";
                                break;
                            case Month.March:
                                month = "3";
                                break;
                            case Month.April:
                                month = "4";
                                break;
                            case Month.May:
                                month = "5";
                                break;
                            case Month.June:
                                month = "6";
                                break;
                            case Month.July:
                                month = "7";
                                break;
                            case Month.August:
                                month = "8";
                                break;
                            case Month.September:
                                month = "9";
                                break;
                            case Month.October:
                                month = "10";
                                break;
                            case Month.November:
                                month = "11";
                                break;
                            case Month.December:
                                month = "12";
                                break;
                            default:
                                break;
                        }
                        outmonthlyByDayOfWeek.SetAttributeValue("yearFrequency", "1");
                        outmonthlyByDayOfWeek.SetAttributeValue(day, "TRUE");
                        // The index is written as its lower-case enum name, the same way as in the
                        // relative monthly branch.
                        outmonthlyByDayOfWeek.SetAttributeValue("weekdayOfMonth", relativeYearlyPattern.DayOfTheWeekIndex.ToString().ToLower());
                        outmonthlyByDayOfWeek.SetAttributeValue("month", month);

                        stringRecurrence = outrecurrence.ToString(SaveOptions.DisableFormatting);

                    }
                }
                else
                {
                    stringRecurrence = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Only the message text is logged, under the names BusinessLogic.Mapping and
                // GetRecurrence. The exception is not rethrown, so callers see just the empty
                // string.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("BusinessLogic.Mapping", "GetRecurrence", ex.Message);
            }
            return stringRecurrence;
        }

    }
}
