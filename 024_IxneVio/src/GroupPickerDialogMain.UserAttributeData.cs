/*
 * Converts user records between a cache table and UsersInformation objects.
 * GenerateUserAttributeData flattens each user held by MailSuite.Support.FetchUsers into one row
 * per licence service plan, stamps every row with the next session index and one collection time,
 * and writes the batch to the Cache_UserAttributeMailbox table. GetUsersForAttributes maps the
 * rows of a records table into this class's userInfoColl. When at least one user was mapped, it
 * passes that collection to GetAdvancedUserAttributes. Both methods log exceptions to the module's
 * error log instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for GroupPickerDialogMain.xaml
    /// </summary>
    public partial class GroupPickerDialogMain : System.Windows.Window
    {
        /// <summary>
        /// Rebuilds userInfoColl with one UsersInformation per row of recordsTable. The first five
        /// columns are tested for null by position but read by name, so the table must keep the
        /// column order GenerateUserAttributeData writes: Display Name, E-mail Address,
        /// Distinguished Name, Alias, Identity.
        /// </summary>
        void GetUsersForAttributes(DataTable recordsTable)
        {

            try
            {
                UsersInformation aUsrInfo = new UsersInformation();
                aUsrInfo.ServiceInformation = new List<ServiceDetails>();
                // The collection is cleared so that repeated calls do not pile up users from
                // earlier tables.
                userInfoColl.Clear();
                // The column names are captured once so that each optional column can be tested
                // before it is read; a missing optional column is then skipped instead of
                // throwing.
                string[] colName = recordsTable.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray();

                foreach (DataRow dR in recordsTable.Rows)
                {

                    // Each row has its own try block. A row that throws, for example on a missing
                    // required column or a date that cannot be converted, is logged and left out,
                    // while later rows are still mapped.
                    try
                    {
                        // A new object for each row keeps values from the previous row from
                        // carrying over.
                        aUsrInfo = new UsersInformation();

                        if (!dR.IsNull(0))
                        {
                            aUsrInfo.DisplayName = dR["Display Name"].ToString();
                        }

                        if (!dR.IsNull(1))
                        {
                            aUsrInfo.EmailAddress = dR["E-mail Address"].ToString();
                        }
                        if (!dR.IsNull(2))
                        {
                            aUsrInfo.DistingName = dR["Distinguished Name"].ToString();
                        }
                        
                        // Index 3 (Alias) is not read; index 4 is Identity, which is stored as
                        // ObjectId.
                        if (!dR.IsNull(4))
                        {
                            aUsrInfo.ObjectId = dR["Identity"].ToString();
                        }

                        // For the optional text columns, a DBNull value becomes an empty string
                        // through ToString, not null.
                        if (colName.Contains("First Name"))
                        {
                            aUsrInfo.FirstName = dR["First Name"].ToString();
                        }

                        if (colName.Contains("Last Name"))
                        {
                            aUsrInfo.LastName = dR["Last Name"].ToString();
                        }

                        if (colName.Contains("Department"))
                        {
                            aUsrInfo.Department = dR["Department"].ToString();
                        }

                        if (colName.Contains("Title"))
                        {
                            aUsrInfo.Title = dR["Title"].ToString();
                        }

                        if (colName.Contains("City"))
                        {
                            aUsrInfo.City = dR["City"].ToString();
                        }

                        if (colName.Contains("State"))
                        {
                            aUsrInfo.State = dR["State"].ToString();
                        }

                        if (colName.Contains("Country"))
                        {
                            aUsrInfo.Country = dR["Country"].ToString();
                        }
                        if (colName.Contains("Usage Location"))
                        {
                            aUsrInfo.UsageLocation = dR["Usage Location"].ToString();
                        }

                        if (colName.Contains("Is Licensed"))
                        {
                            aUsrInfo.Licensed = dR["Is Licensed"].ToString();
                        }
                        if (colName.Contains("Licenses"))
                        {
                            aUsrInfo.AccountSKUId = dR["Licenses"].ToString();
                        }
                        if (colName.Contains("Service Name"))
                        {
                            aUsrInfo.ServiceName = dR["Service Name"].ToString();
                        }
                        if (colName.Contains("Service Type"))
                        {
                            aUsrInfo.ServiceType = dR["Service Type"].ToString();
                        }

                        if (colName.Contains("Service Status"))
                        {
                            aUsrInfo.ServiceStatus = dR["Service Status"].ToString();
                        }
                        // The date columns check for DBNull explicitly because Convert.ToDateTime
                        // throws on it. A null date therefore leaves the property at its default.
                        if (colName.Contains("Created Date"))
                        {
                            if (dR["Created Date"] != DBNull.Value)
                            {
                                aUsrInfo.CreatedDate = Convert.ToDateTime(dR["Created Date"]);
                            }
                            
                        }
                        if (colName.Contains("Last Password Change"))
                        {
                            if (dR["Last Password Change"] != DBNull.Value)
                            {
                                aUsrInfo.LastPasswordChange = Convert.ToDateTime(dR["Last Password Change"]);
                            }
                            
                        }

                        if (colName.Contains("Last Logon"))
                        {
                            if (dR["Last Logon"] != DBNull.Value)
                            {
                                aUsrInfo.LastLogonTime = Convert.ToDateTime(dR["Last Logon"]);
                            }
                            
                        }

                        // A user is added only if every read above it succeeded.
                        userInfoColl.Add(aUsrInfo);
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "GetuserForAttributes", ex.Message);

                    }
                }
                // An empty table, or one whose rows all failed, skips the advanced lookup
                // entirely.
                if (userInfoColl.Count > 0)

                {
                    GetAdvancedUserAttributes(userInfoColl);
                }

            }
            catch (Exception ex)
            {
                // This catches failures outside the row loop, such as a null recordsTable.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "GetUsersForAttributes", ex.Message);

            }

        }

        /// <summary>
        /// Caches the tenant's users with their attributes in Cache_UserAttributeMailbox, one row
        /// per user and licence service plan (a user without licence stands once), from the users
        /// and licences that FetchUsers read, and reads the new session back into recordsTable.
        /// </summary>
        private void GenerateUserAttributeData()
        {
            try
            {
                // The name is kept in the shared tableName field and also passed to TableCreate.
                tableName = "Cache_UserAttributeMailbox";
                TableCreate(tableName);
                // One timestamp serves every row's Current Date and is passed to WriteGroupstoDB,
                // so the whole batch carries the same collection time.
                DateTime collected = DateTime.Now;
                DataTable dbTable = new DataTable();
                // Columns added without a type hold strings. This order fixes the positions that
                // Rows.Add fills and that GetUsersForAttributes checks by index.
                foreach (string column in new[] { "Display Name", "E-mail Address", "Distinguished Name", "Alias", "Identity", "ObjectType", "Recipient Type", "First Name", "Last Name", "Department", "Title", "Is Licensed", "Licenses", "Service Name", "Service Type", "Service Status", "City", "State", "Country", "Usage Location" })
                {
                    dbTable.Columns.Add(column);
                }
                dbTable.Columns.Add("Created Date", typeof(DateTime));
                dbTable.Columns.Add("Last Password Change", typeof(DateTime));
                dbTable.Columns.Add("Last Logon", typeof(DateTime));
                dbTable.Columns.Add("Session Index", typeof(int));
                dbTable.Columns.Add("Current Date", typeof(DateTime));
                dbTable.Columns.Add("Context Login");
                // This reads FetchUsers' own userInfoColl, not this class's field of the same
                // name.
                foreach (MailSuite.Support.UsersInformation user in MailSuite.Support.FetchUsers.userInfoColl)
                {
                    // A user with three service plans yields three rows that repeat the user's
                    // fields. A user with none gets a list holding one null, so that user still
                    // gets exactly one row with empty service columns.
                    List<MailSuite.Support.ServiceDetails> plans = user.ServiceInformation != null && user.ServiceInformation.Count > 0 ? user.ServiceInformation : new List<MailSuite.Support.ServiceDetails> { null };
                    foreach (MailSuite.Support.ServiceDetails plan in plans)
                    {
                        // The values are positional, 26 for 26 columns. Distinguished Name and
                        // Alias are left null, both type columns are fixed to "User", Last Logon
                        // is DBNull, Session Index is sessionIndex + 1, and Context Login is the
                        // process user as domain\name.
                        dbTable.Rows.Add(user.DisplayName, user.EmailAddress, null, null, user.ObjectId, "User", "User", user.FirstName, user.LastName, user.Department, user.Title,
                            user.Licensed, user.AccountSKUId, plan == null ? null : plan.ServiceName, plan == null ? null : plan.ServiceType, plan == null ? null : plan.ServiceStatus,
                            user.City, user.State, user.Country, user.UsageLocation, user.CreatedDate, user.LastPasswordChange, DBNull.Value, sessionIndex + 1, collected,
                            Environment.UserDomainName + "\\" + Environment.UserName);
                    }
                }
                // The write must come before EnumerateUsersfromDB so that the read-back finds the
                // new session.
                WriteGroupstoDB(string.Empty, dbTable, collected);
                EnumerateUsersfromDB();
            }
            catch (Exception ex)
            {
                // Any failure here abandons the remaining steps, so a failed write is never
                // followed by a read-back.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "GenerateUserAttributeData", ex.Message);
            }
        }

    }
}
