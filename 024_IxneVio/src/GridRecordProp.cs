/*
 * Converts the rows of a report DataTable into lists of grid record objects and marks changed
 * cells by colour. ToList<T> matches each column to a property of T by stripping whitespace and
 * the listed punctuation from the column name. It copies the cell value into that property,
 * converted by the private helpers by property type. Each record class pairs every data property
 * with a Brush property of the same name plus "1". Its constructor makes all of those brushes
 * transparent. ToList then paints Cornsilk the brushes for the columns that a row's "Change Type"
 * text lists in square brackets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Extension and conversion helpers shared by every record class below. No state is kept
    /// between calls.
    /// </summary>
    public static class GridRecordProp
    {
        /// <summary>
        /// Builds one T per row, in table order. strDateValue must hold two values separated by
        /// '$'. The part before the '$' and the part after it are written into the row's "Report
        /// Instance DateTime" cell before the row is copied. The DataTable passed in is changed:
        /// for rows it handles, "Change Type" and "Report Instance DateTime" are overwritten.
        /// Failures are logged at three levels. A bad cell leaves that property at its default. A
        /// bad row is dropped from the result. A failure before the loop returns an empty list.
        /// </summary>
        public static List<T> ToList<T>(this DataTable dataTable, string strDateValue) where T : new()
        {

            var dataList = new List<T>();
            try
            {
                int counter = 0;
                // With no '$' in strDateValue, the [1] index on the next split throws and the
                // outer catch returns the empty list. A null strDateValue ends the same way.
                string strInsDatex = strDateValue.Split('$')[0].Trim();

                string strInsDatex2 = strDateValue.Split('$')[1].Trim();
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;

                // Only the Name of each public instance property is used later, to check that T
                // has a property for a column.
                var objectProperties = typeof(T).GetProperties(flags).Cast<PropertyInfo>().Select(item => new
                {
                    Name = item.Name,
                    Type = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType
                }).ToList();

                // Column names are kept unaltered, because the row indexer below needs the exact
                // original name while the property lookup uses the stripped one.
                var dataTableType = dataTable.Columns.Cast<DataColumn>().Select(item => new
                {
                    Name = item.ColumnName,
                    Type = item.DataType
                }).ToList();

               
                
                // counter lives across rows, so the date given to a modified row depends on how
                // many modified rows came before it. Rows whose "Change Type" access throws, for
                // example when the column is missing, are logged under "III" and skipped.
                foreach (var dataRow in dataTable.AsEnumerable().ToList())
                {
                    try
                    {
                        var classObj = new T();

                        // The match is a case-sensitive substring test, so any text containing
                        // "Modified" takes this branch.
                        if (dataRow["Change Type"].ToString().Contains("Modified"))
                        {
                            // Each comma-separated token names one changed column in brackets.
                            // Example: "Modified [First Name], [City]" gives tokens "Modified
                            // [First Name]" and " [City]".
                            foreach (string strCh in dataRow["Change Type"].ToString().Split(','))
                            {
                                try
                                {
                                    // Takes the text after the first '[' and trims spaces and
                                    // brackets. "Modified [First Name]" becomes "First Name". A
                                    // token with no '[' throws here, and only that token is logged
                                    // and skipped.
                                    string strValue = strCh.Split('[')[1].Trim(' ', '[', ']');
                                    string strRepalceWithSpa = Regex.Replace(strValue + "1", @"[\s-\(\)]+", "");
                                    // If T has no property of that name, GetProperty returns null
                                    // and the call throws. Setting a non-Brush property this way
                                    // also throws. Either way the log entry "I" records it and the
                                    // next token is tried.
                                    classObj.GetType().GetProperty(strRepalceWithSpa).SetValue(classObj, new SolidColorBrush(Colors.Cornsilk), null);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("GridRecordProp", "ToList<T> - I", ex.Message);
                                }
                            }

                            // Overwritten before the column copy below, so the ChangeType property
                            // receives just "Modified" and not the bracketed list.
                            dataRow["Change Type"] = "Modified";
                            // Modified rows alternate between the two dates, starting with the
                            // first. Trace for rows Modified, Added, Modified, Modified: first
                            // date, second, second, first. This is because the Added row gets the
                            // second date without resetting counter.
                            if (counter == 0)
                            {
                                
                                dataRow["Report Instance DateTime"] = strInsDatex;
                                counter = 1;
                            }
                            else
                            {
                               
                                dataRow["Report Instance DateTime"] = strInsDatex2;
                                counter = 0;
                            }
                        }
                        else
                        {
                            // Rows not marked as modified always get the second date and leave
                            // counter unchanged.
                            dataRow["Report Instance DateTime"] = strInsDatex2;
                        }

                        // Iterates columns rather than properties. Properties with no matching
                        // column keep their constructor or default values.
                        foreach (var objProperty in dataTableType)
                        {
                            try
                            {
                                string strFieldName = Regex.Replace(objProperty.Name, @"[\s-\(\)]+", "");
                                PropertyInfo propertyInfo = classObj.GetType().GetProperty(strFieldName);
                                // Only the name is compared here. propertyInfo comes from the same
                                // type T, so it is non-null whenever this check passes.
                                if (objectProperties.Find(x => x.Name == strFieldName) != null)
                                {
                                    // Only exact DateTime, int and string property types are
                                    // filled. A Brush property matched by a column name ending in
                                    // "1" falls through every branch and is left as is.
                                    if (propertyInfo.PropertyType == typeof(DateTime))
                                    {
                                        // A DBNull cell makes Convert.ToDateTime throw. The catch
                                        // below logs it under "II", and the property keeps
                                        // DateTime's default.
                                        propertyInfo.SetValue(classObj, ConvertToDateTime(dataRow[objProperty.Name]), null);
                                    }
                                    else if (propertyInfo.PropertyType == typeof(int))
                                    {
                                        propertyInfo.SetValue(classObj, ConvertToInt(dataRow[objProperty.Name]), null);
                                    }
                                    else if (propertyInfo.PropertyType == typeof(string))
                                    {
                                        // A string property fed from a DateTime column is
                                        // formatted through ConvertToDateString. All other cell
                                        // types go through Convert.ToString, which gives "" for
                                        // DBNull.
                                        if (dataRow[objProperty.Name].GetType() == typeof(DateTime))
                                        {
                                            propertyInfo.SetValue(classObj, ConvertToDateString(dataRow[objProperty.Name]), null);
                                        }
                                        else
                                        {
                                            propertyInfo.SetValue(classObj, ConvertToString(dataRow[objProperty.Name]), null);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("GridRecordProp", "ToList<T> - II", ex.Message);
                            }
                            
                        }
                        // Added even when some cells failed, so a record can carry a mix of copied
                        // and default values.
                        dataList.Add(classObj);
                        
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("GridRecordProp", "ToList<T> - III", ex.Message);
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GridRecordProp", "ToList<T> - IV", ex.Message);
            }
            // Holds every row that got through the row-level try. It is empty if setup failed.
            return dataList;
        }
        /// <summary>
        /// Formats with DateTime.ToString() and so uses the current culture's general date and time
        /// pattern.
        /// </summary>
        private static string ConvertToDateString(object date)
        {
            if (date == null)
                return string.Empty;
            return Convert.ToDateTime(date).ToString();
        }
        /// <summary>
        /// Parses the value's text with int.TryParse and the current culture. A failed parse yields
        /// 0: "42" gives 42, while "4.5", "1,024" and DBNull (whose text is "") give 0.
        /// </summary>
        private static int ConvertToInt(object iValue)
        {
            if (iValue == null)
                return (int)iValue;
            int.TryParse(iValue.ToString(), out int iValue1);
            return iValue1;
        }
        /// <summary>
        /// Convert.ToString turns DBNull into an empty string and formats other values with their
        /// own ToString.
        /// </summary>
        private static string ConvertToString(object value)
        {
            return Convert.ToString(value);
        }

        /// <summary>
        /// Non-null values go to Convert.ToDateTime. That parses strings in the current culture and
        /// throws for text it cannot read and for DBNull.
        /// </summary>
        private static DateTime ConvertToDateTime(object date)
        {
            if (date == null)
                return DateTime.MinValue;
            return Convert.ToDateTime(date);
        }

    }

    /// <summary>
    /// Record for one grid row. Each data property's name matches a stripped column name. Its Brush
    /// partner, the same name with "1" added, is the cell colour that ToList may set to Cornsilk.
    /// </summary>
    public class CallU1Class
    {
        /// <summary>
        /// Every brush starts as a new transparent SolidColorBrush per instance. Cells not named in
        /// the row's change list therefore stay uncoloured, and painting one record never affects
        /// another.
        /// </summary>
        public CallU1Class()
        {
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent);
            ChangeType1 = new SolidColorBrush(Colors.Transparent);
            UserName1 = new SolidColorBrush(Colors.Transparent);
            Identity1 = new SolidColorBrush(Colors.Transparent);
            FirstName1 = new SolidColorBrush(Colors.Transparent);
            LastName1 = new SolidColorBrush(Colors.Transparent);
            Mobile1 = new SolidColorBrush(Colors.Transparent);
            Company1 = new SolidColorBrush(Colors.Transparent);
            Designation1 = new SolidColorBrush(Colors.Transparent);
            Department1 = new SolidColorBrush(Colors.Transparent);
            ReportingManager1 = new SolidColorBrush(Colors.Transparent);
            Office1 = new SolidColorBrush(Colors.Transparent);
            Notes1 = new SolidColorBrush(Colors.Transparent);
            City1 = new SolidColorBrush(Colors.Transparent);
            Country1 = new SolidColorBrush(Colors.Transparent);
            AccountDisabled1 = new SolidColorBrush(Colors.Transparent);
            CreatedDate1 = new SolidColorBrush(Colors.Transparent);
            ModifiedDate1 = new SolidColorBrush(Colors.Transparent);
            RecipientType1 = new SolidColorBrush(Colors.Transparent);
            RecipientTypeDetails1 = new SolidColorBrush(Colors.Transparent);
        }
        public string ReportInstanceDateTime { get; set; }
        public Brush ReportInstanceDateTime1 { get; set; }
        public string ChangeType { get; set; }
        public Brush ChangeType1 { get; set; }
        public string UserName { get; set; }
        public Brush UserName1 { get; set; }
        public string Identity { get; set; }
        public Brush Identity1 { get; set; }
        public string FirstName { get; set; }
        public Brush FirstName1 { get; set; }
        public string LastName { get; set; }
        public Brush LastName1 { get; set; }

        public string Mobile { get; set; }
        public Brush Mobile1 { get; set; }
        public string Company { get; set; }
        public Brush Company1 { get; set; }

        public string Designation { get; set; }
        public Brush Designation1 { get; set; }

        public string Department { get; set; }
        public Brush Department1 { get; set; }
        public string ReportingManager { get; set; }
        public Brush ReportingManager1 { get; set; }
        public string Office { get; set; }
        public Brush Office1 { get; set; }

        public string Notes { get; set; }
        public Brush Notes1 { get; set; }

        public string City { get; set; }
        public Brush City1 { get; set; }

        public string Country { get; set; }
        public Brush Country1 { get; set; }

        public string AccountDisabled { get; set; }
        public Brush AccountDisabled1 { get; set; }
        /// <summary>
        /// DateTime properties are filled through ConvertToDateTime, so a missing or unreadable
        /// cell leaves DateTime.MinValue's default rather than text.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public Brush CreatedDate1 { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Brush ModifiedDate1 { get; set; }
        public string RecipientType { get; set; }
        public Brush RecipientType1 { get; set; }
        public string RecipientTypeDetails { get; set; }
        public Brush RecipientTypeDetails1 { get; set; }
    }
    /// <summary>
    /// Same pairing scheme as CallU1Class, with one transparent Brush per string property. Here all
    /// data properties are strings, so every matched cell goes through the string branch of ToList.
    /// </summary>
    public class CallR1Class
    {
        public CallR1Class()
        {
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent);
            ChangeType1 = new SolidColorBrush(Colors.Transparent);
            ObjectName1 = new SolidColorBrush(Colors.Transparent);
            DisplayName1 = new SolidColorBrush(Colors.Transparent);
            FirstName1 = new SolidColorBrush(Colors.Transparent);
            LastName1 = new SolidColorBrush(Colors.Transparent);
            Initials1 = new SolidColorBrush(Colors.Transparent);
            Office1 = new SolidColorBrush(Colors.Transparent);
            Manager1 = new SolidColorBrush(Colors.Transparent);
            AssistantName1 = new SolidColorBrush(Colors.Transparent);
            Department1 = new SolidColorBrush(Colors.Transparent);
            Company1 = new SolidColorBrush(Colors.Transparent);
            Phone1 = new SolidColorBrush(Colors.Transparent);
            HomePhone1 = new SolidColorBrush(Colors.Transparent);
            MobilePhone1 = new SolidColorBrush(Colors.Transparent);
            Fax1 = new SolidColorBrush(Colors.Transparent);
            Pager1 = new SolidColorBrush(Colors.Transparent);
            OtherHomePhone1 = new SolidColorBrush(Colors.Transparent);
            OtherMobilePhone1 = new SolidColorBrush(Colors.Transparent);
            OtherFax1 = new SolidColorBrush(Colors.Transparent);
            Email1 = new SolidColorBrush(Colors.Transparent);
            Notes1 = new SolidColorBrush(Colors.Transparent);
            WebPage1 = new SolidColorBrush(Colors.Transparent);
            StreetAddress1 = new SolidColorBrush(Colors.Transparent);
            StateorProvince1 = new SolidColorBrush(Colors.Transparent);
            PostalCode1 = new SolidColorBrush(Colors.Transparent);
            PostOfficeBox1 = new SolidColorBrush(Colors.Transparent);
            City1 = new SolidColorBrush(Colors.Transparent);
            CountryorRegion1 = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Renaming any property here or in its Brush partner breaks the name match with the
        /// stripped column text, and that cell is then silently ignored.
        /// </summary>
        public string ReportInstanceDateTime { get; set; }
        public Brush ReportInstanceDateTime1 { get; set; }
        public string ChangeType { get; set; }
        public Brush ChangeType1 { get; set; }
        public string ObjectName { get; set; }
        public Brush ObjectName1 { get; set; }
        public string DisplayName { get; set; }
        public Brush DisplayName1 { get; set; }
        public string FirstName { get; set; }
        public Brush FirstName1 { get; set; }
        public string LastName { get; set; }
        public Brush LastName1 { get; set; }
        public string Initials { get; set; }
        public Brush Initials1 { get; set; }
        public string Office { get; set; }
        public Brush Office1 { get; set; }
        public string Manager { get; set; }
        public Brush Manager1 { get; set; }
        public string AssistantName { get; set; }
        public Brush AssistantName1 { get; set; }
        public string Department { get; set; }
        public Brush Department1 { get; set; }
        public string Company { get; set; }
        public Brush Company1 { get; set; }
        public string Phone { get; set; }
        public Brush Phone1 { get; set; }
        public string HomePhone { get; set; }
        public Brush HomePhone1 { get; set; }
        public string MobilePhone { get; set; }
        public Brush MobilePhone1 { get; set; }
        public string Fax { get; set; }
        public Brush Fax1 { get; set; }
        public string Pager { get; set; }
        public Brush Pager1 { get; set; }
        public string OtherHomePhone { get; set; }
        public Brush OtherHomePhone1 { get; set; }
        public string OtherMobilePhone { get; set; }
        public Brush OtherMobilePhone1 { get; set; }
        public string OtherFax { get; set; }
        public Brush OtherFax1 { get; set; }
        public string Email { get; set; }
        public Brush Email1 { get; set; }
        public string Notes { get; set; }
        public Brush Notes1 { get; set; }
        public string WebPage { get; set; }
        public Brush WebPage1 { get; set; }
        public string StreetAddress { get; set; }
        public Brush StreetAddress1 { get; set; }
        public string StateorProvince { get; set; }
        public Brush StateorProvince1 { get; set; }
        public string PostalCode { get; set; }
        public Brush PostalCode1 { get; set; }
        public string PostOfficeBox { get; set; }
        public Brush PostOfficeBox1 { get; set; }
        public string City { get; set; }
        public Brush City1 { get; set; }
        public string CountryorRegion { get; set; }
        public Brush CountryorRegion1 { get; set; }
    }
    
    /// <summary>
    /// Smaller record using the same name-plus-"1" brush pairing. Created and Modified are strings,
    /// so a DateTime column arriving here is formatted through ConvertToDateString.
    /// </summary>
    public class CallR2Class
    {
        public CallR2Class()
        {
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent);
            ChangeType1 = new SolidColorBrush(Colors.Transparent);
            ObjectName1 = new SolidColorBrush(Colors.Transparent);
            DisplayName1 = new SolidColorBrush(Colors.Transparent);
            FirstName1 = new SolidColorBrush(Colors.Transparent);
            LastName1 = new SolidColorBrush(Colors.Transparent);
            Created1 = new SolidColorBrush(Colors.Transparent);
            Modified1 = new SolidColorBrush(Colors.Transparent);
        }
        public string ReportInstanceDateTime { get; set; }
        public Brush ReportInstanceDateTime1 { get; set; }
        public string ChangeType { get; set; }
        public Brush ChangeType1 { get; set; }
        public string ObjectName { get; set; }
        public Brush ObjectName1 { get; set; }
        public string DisplayName { get; set; }
        public Brush DisplayName1 { get; set; }
        public string FirstName { get; set; }
        public Brush FirstName1 { get; set; }
        public string LastName { get; set; }
        public Brush LastName1 { get; set; }
        public string Created { get; set; }
        public Brush Created1 { get; set; }
        public string Modified { get; set; }
        public Brush Modified1 { get; set; }
    }
    /// <summary>
    /// Record with the common identity columns plus alias and address fields. It uses the same
    /// brush pairing and transparent start as the other record classes.
    /// </summary>
    public class CallR3Class
    {
        public CallR3Class()
        {
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent);
            ChangeType1 = new SolidColorBrush(Colors.Transparent);
            ObjectName1 = new SolidColorBrush(Colors.Transparent);
            DisplayName1 = new SolidColorBrush(Colors.Transparent);
            FirstName1 = new SolidColorBrush(Colors.Transparent);
            LastName1 = new SolidColorBrush(Colors.Transparent);
            Alias1 = new SolidColorBrush(Colors.Transparent);
            EmailAddressType1 = new SolidColorBrush(Colors.Transparent);
            EmailAddress1 = new SolidColorBrush(Colors.Transparent);
        }
        public string ReportInstanceDateTime { get; set; }
        public Brush ReportInstanceDateTime1 { get; set; }
        public string ChangeType { get; set; }
        public Brush ChangeType1 { get; set; }
        public string ObjectName { get; set; }
        public Brush ObjectName1 { get; set; }
        public string DisplayName { get; set; }
        public Brush DisplayName1 { get; set; }
        public string FirstName { get; set; }
        public Brush FirstName1 { get; set; }
        public string LastName { get; set; }
        public Brush LastName1 { get; set; }
        public string Alias { get; set; }
        public Brush Alias1 { get; set; }
        public string EmailAddressType { get; set; }
        public Brush EmailAddressType1 { get; set; }
        public string EmailAddress { get; set; }
        public Brush EmailAddress1 { get; set; }
    }
    /// <summary>
    /// Widest record, mixing string and int properties. The int ones are filled through
    /// ConvertToInt.
    /// </summary>
    public class CallR4Class
    {
        public CallR4Class()
        {
            ReportInstanceDateTime1 = new SolidColorBrush(Colors.Transparent);
            ChangeType1 = new SolidColorBrush(Colors.Transparent);
            ObjectName1 = new SolidColorBrush(Colors.Transparent);
            DisplayName1 = new SolidColorBrush(Colors.Transparent);
            FirstName1 = new SolidColorBrush(Colors.Transparent);
            LastName1 = new SolidColorBrush(Colors.Transparent);
            Alias1 = new SolidColorBrush(Colors.Transparent);
            ManagedFolderMailboxPolicy1 = new SolidColorBrush(Colors.Transparent);
            RetentionStartDate1 = new SolidColorBrush(Colors.Transparent);
            RetentionEndDate1 = new SolidColorBrush(Colors.Transparent);
            OutgoingMessageSizeKB1 = new SolidColorBrush(Colors.Transparent);
            IncomingMessageSizeKB1 = new SolidColorBrush(Colors.Transparent);
            AcceptMessagesFrom1 = new SolidColorBrush(Colors.Transparent);
            RejectMessagesFrom1 = new SolidColorBrush(Colors.Transparent);
            RequireThatAllSendersAreAuthenticated1 = new SolidColorBrush(Colors.Transparent);
            HomeServer1 = new SolidColorBrush(Colors.Transparent);
            IssuewarningatKB1 = new SolidColorBrush(Colors.Transparent);
            ProhibitsendatKB1 = new SolidColorBrush(Colors.Transparent);
            ProhibitsendandreceiveatKB1 = new SolidColorBrush(Colors.Transparent);
            DeletedItemRetentionSettings1 = new SolidColorBrush(Colors.Transparent);
            KeepDeletedItemFordays1 = new SolidColorBrush(Colors.Transparent);
            ForwardingAddressTo1 = new SolidColorBrush(Colors.Transparent);
            GiveSendOnBehalfOfPermissionTo1 = new SolidColorBrush(Colors.Transparent);
            DoNotPermanentlyDeleteItems1 = new SolidColorBrush(Colors.Transparent);
            DeliverMessagesToBothForwardingAddressAndMailbox1 = new SolidColorBrush(Colors.Transparent);
            RecipientLimits1 = new SolidColorBrush(Colors.Transparent);
        }
        public string ReportInstanceDateTime { get; set; }
        public Brush ReportInstanceDateTime1 { get; set; }
        public string ChangeType { get; set; }
        public Brush ChangeType1 { get; set; }
        public string ObjectName { get; set; }
        public Brush ObjectName1 { get; set; }
        public string DisplayName { get; set; }
        public Brush DisplayName1 { get; set; }
        public string FirstName { get; set; }
        public Brush FirstName1 { get; set; }
        public string LastName { get; set; }
        public Brush LastName1 { get; set; }
        public string Alias { get; set; }
        public Brush Alias1 { get; set; }
        public string ManagedFolderMailboxPolicy { get; set; }
        public Brush ManagedFolderMailboxPolicy1 { get; set; }
        public string RetentionStartDate { get; set; }
        public Brush RetentionStartDate1 { get; set; }
        public string RetentionEndDate { get; set; }
        public Brush RetentionEndDate1 { get; set; }
        /// <summary>
        /// An int property: any cell text int.TryParse rejects, such as "Unlimited" or "10 MB",
        /// becomes 0 without any log entry.
        /// </summary>
        public int OutgoingMessageSizeKB { get; set; }
        public Brush OutgoingMessageSizeKB1 { get; set; }
        public int IncomingMessageSizeKB { get; set; }
        public Brush IncomingMessageSizeKB1 { get; set; }
        public string AcceptMessagesFrom { get; set; }
        public Brush AcceptMessagesFrom1 { get; set; }
        public string RejectMessagesFrom { get; set; }
        public Brush RejectMessagesFrom1 { get; set; }
        public string RequireThatAllSendersAreAuthenticated { get; set; }
        public Brush RequireThatAllSendersAreAuthenticated1 { get; set; }
        public string HomeServer { get; set; }
        public Brush HomeServer1 { get; set; }
        /// <summary>
        /// Parsed like the other KB limits. Values above int.MaxValue fail TryParse and also become
        /// 0.
        /// </summary>
        public int IssuewarningatKB { get; set; }
        public Brush IssuewarningatKB1 { get; set; }
        public int ProhibitsendatKB { get; set; }
        public Brush ProhibitsendatKB1 { get; set; }
        public int ProhibitsendandreceiveatKB { get; set; }
        public Brush ProhibitsendandreceiveatKB1 { get; set; }
        public string DeletedItemRetentionSettings { get; set; }
        public Brush DeletedItemRetentionSettings1 { get; set; }
        /// <summary>
        /// Kept as a string, so whatever text the column holds is copied without numeric parsing.
        /// </summary>
        public string KeepDeletedItemFordays { get; set; }
        public Brush KeepDeletedItemFordays1 { get; set; }
        public string ForwardingAddressTo { get; set; }
        public Brush ForwardingAddressTo1 { get; set; }
        public string GiveSendOnBehalfOfPermissionTo { get; set; }
        public Brush GiveSendOnBehalfOfPermissionTo1 { get; set; }
        public string DoNotPermanentlyDeleteItems { get; set; }
        public Brush DoNotPermanentlyDeleteItems1 { get; set; }
        public string DeliverMessagesToBothForwardingAddressAndMailbox { get; set; }
        public Brush DeliverMessagesToBothForwardingAddressAndMailbox1 { get; set; }
        public string RecipientLimits { get; set; }
        public Brush RecipientLimits1 { get; set; }
    }
}
