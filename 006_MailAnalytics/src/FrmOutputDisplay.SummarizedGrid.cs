/*
 * Builds a summary DataTable from a per-message table, with one row per distinct mailbox name,
 * email address and type, counting messages into time buckets chosen by
 * Valuestore.strAnalyticsTimeValue: hour of day, day of week, calendar day, week ranges, or a
 * plain total. Only groups whose address is a key in Valuestore.RecipientCollection get rows. Each
 * bucket count is a fresh scan of every input row, so the work grows with groups times buckets
 * times input rows. Any exception is logged, and the table built so far is returned.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using MailSuite.Support;

using Pelvera.Office.Application.Logging;

using Exchange = Microsoft.Exchange.WebServices.Data;

using System.Runtime;
using System.Data.SQLite;

namespace Mail_Analytics
{
	public partial class FrmOutputDisplay : Form
	{
		/// <summary>
		/// Expects dt to hold "Mailbox Name", "Email Address" and "Type" columns, plus "Received
		/// Date" for the day and week modes.
		/// </summary>
		private DataTable GetSummarizedGridViewDatasFromDataTable(DataTable dt)
		{
			DataTable dtable = new DataTable();
			try
			{
				// Distinct on an anonymous type compares all three properties by value, so each
				// triple appears once; the query is deferred and runs again on each enumeration
				// below.
				var MailboxObject = dt.AsEnumerable().Select(row => new
				{
					MailboxName = row.Field<string>("Mailbox Name"),
					EmailAddr = row.Field<string>("Email Address"),
					FType = row.Field<string>("Type")
				}).Distinct();

				//Adding Header
				dtable.Columns.Add("Mailbox Name", typeof(string));
				dtable.Columns.Add("Email Address", typeof(string));
				dtable.Columns.Add("Type", typeof(string));

				// Mode matching ignores case; any unrecognised value falls to the final branch,
				// which only adds a total column.
				if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
				{
					for (int i = 0; i <= 23; i++)
					{
						// Produces names such as "0:00 to 0:59" and "13:00 to 13:59", which the
						// counting loop below rebuilds to address the same columns.
						dtable.Columns.Add(i + ":00 to " + i + ":59", typeof(double));
					}
					dtable.Columns.Add("Total Mail Count", typeof(int));

					if (MailboxObject.ToList().Count > 0)
					{
						foreach (var Mail in MailboxObject)
						{
							// Groups with a null address or one absent from RecipientCollection
							// are skipped entirely, so they get no row.
							if (Mail.EmailAddr != null && Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr))
							{
								DataRow drow = dtable.NewRow();

								drow["Mailbox Name"] = Mail.MailboxName;
								drow["Email Address"] = Mail.EmailAddr;
								drow["Type"] = Mail.FType;

								int totalmailcount = 0;
								for (int i = 0; i <= 23; i++)
								{
									int temp = 0;
									// An input row counts toward hour i when its three key cells
									// match this group and isTrueForTime(i, row) returns true.
									temp = (from DataRow row in dt.Rows
											where (row["Mailbox Name"].ToString() == Mail.MailboxName &&
											row["Email Address"].ToString() == Mail.EmailAddr &&
											row["Type"].ToString() == Mail.FType && isTrueForTime(i, row)
											)
											select row).Count<DataRow>();

									drow[i + ":00 to " + i + ":59"] = temp;
									totalmailcount = totalmailcount + temp;
								}

								// The total is the sum of the 24 bucket counts, not a separate
								// count of the group's rows.
								drow["Total Mail Count"] = totalmailcount;

								dtable.Rows.Add(drow);
							}
						}
					}
				}
				else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
				{
					// Columns run Sunday first, and the names double as the keys handed to
					// isTrueForDay.
					string[] strDay = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
					foreach (string day in strDay)
					{
						dtable.Columns.Add(day, typeof(int));
					}
					dtable.Columns.Add("Total Mail Count", typeof(int));

					if (MailboxObject.ToList().Count > 0)
					{
						foreach (var Mail in MailboxObject)
						{
							if (Mail.EmailAddr != null && Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr))
							{
								var drow = dtable.NewRow();

								drow["Mailbox Name"] = Mail.MailboxName;
								drow["Email Address"] = Mail.EmailAddr;
								drow["Type"] = Mail.FType;

								int totalmailcount = 0;
								foreach (var day in strDay)
								{
									int temp = 0;
									temp = (from DataRow row in dt.Rows
											where (row["Mailbox Name"].ToString() == Mail.MailboxName &&
											row["Email Address"].ToString() == Mail.EmailAddr &&
											row["Type"].ToString() == Mail.FType && isTrueForDay(day, row)
											)
											select row).Count<DataRow>();
									drow[day] = temp;
									totalmailcount = totalmailcount + temp;
								}

								drow["Total Mail Count"] = totalmailcount;

								dtable.Rows.Add(drow);
							}
						}
					}
				}
				else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day")
				{
					dtable.Columns.Add("Date", typeof(string));
					dtable.Columns.Add("Total Mail Count", typeof(int));

					if (MailboxObject.ToList().Count > 0)
					{
						foreach (var Mail in MailboxObject)
						{
							if (Mail.EmailAddr != null && Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr))
							{
								// Day mode emits one row per distinct calendar date per group; for
								// example a received value of 2014-09-03 14:25 becomes the key
								// "09/03/2014".
								var datedetail = (from dr in dt.AsEnumerable()
												 where (dr.Field<string>("Mailbox Name") == Mail.MailboxName &&
												 dr.Field<string>("Email Address") == Mail.EmailAddr &&
												 dr.Field<string>("Type") == Mail.FType)
												 select new
												 {
													 // The day key is the date as MM/dd/yyyy, so any
													 // time part is dropped.
													 ReceivedDate = Convert.ToDateTime(dr["Received Date"]).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)
												 }).AsEnumerable();

								datedetail = datedetail.Distinct();
								if (datedetail.ToList().Count > 0)
								{
									foreach (var Date in datedetail)
									{
										int totalmailcount = 0;

										// Counts the group's rows whose received date formats to
										// the same MM/dd/yyyy key, so all times within that day
										// fall together.
										totalmailcount = (from DataRow row in dt.Rows
														  where (row["Mailbox Name"].ToString() == Mail.MailboxName &&
														  row["Email Address"].ToString() == Mail.EmailAddr &&
														  row["Type"].ToString() == Mail.FType &&
														  Convert.ToDateTime(row["Received Date"]).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) == Date.ReceivedDate.ToString()
														  )
														  select row).Count<DataRow>();

										var row_temp = dtable.NewRow();

										row_temp["Mailbox Name"] = Mail.MailboxName;
										row_temp["Email Address"] = Mail.EmailAddr;
										row_temp["Type"] = Mail.FType;

										row_temp["Date"] = Date.ReceivedDate.ToString();

										row_temp["Total Mail Count"] = totalmailcount;

										dtable.Rows.Add(row_temp);
									}
								}
							}
						}
					}
				}
				else if (Valuestore.strAnalyticsTimeValue.ToLower() == "week")
				{
					dtable.Columns.Add("Date", typeof(string));
					dtable.Columns.Add("Total Mail Count", typeof(int));

					if (MailboxObject.ToList().Count > 0)
					{
						DateTime dtStartDateValue = DateTime.Now, dtEndDateValue = DateTime.Now;
						// The week split runs only when the date range text contains "to";
						// otherwise the table keeps its header and has no rows.
						if (Valuestore.strAnalyticsDateValue.Contains("to"))
						{
							string[] arrDateStr = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

							//converting this type of formate (3-Sep-14)
							dtStartDateValue = DateTime.Parse(arrDateStr[0], CultureInfo.InvariantCulture);
							dtEndDateValue = DateTime.Parse(arrDateStr[1], CultureInfo.InvariantCulture);
							// A bare end date is stretched to 23:59:59 so the whole last day is
							// inside the range.
							if (dtEndDateValue.TimeOfDay == TimeSpan.Zero)
								dtEndDateValue = dtEndDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);

							// Weeks close on Saturday; a start that is already a Saturday yields a
							// one-day first window.
							DayOfWeek wStartDay = DayOfWeek.Saturday;
							DateTime dtTemp = dtStartDateValue;

							foreach (var Mail in MailboxObject)
							{
								if (Mail.EmailAddr != null && Valuestore.RecipientCollection.ContainsKey(Mail.EmailAddr))
								{
									// The start is parsed again for each group because the loop
									// below advances it.
									dtStartDateValue = DateTime.Parse(arrDateStr[0], CultureInfo.InvariantCulture);
									dtTemp = dtStartDateValue;

									// Example: range Wed 3 Sep 2014 to Wed 10 Sep 2014 gives
									// windows 3 Sep to Sat 6 Sep 23:59:59, then 7 Sep to 10 Sep
									// (clipped to the range end), after which the start is 11 Sep
									// and the loop stops.
									while (dtStartDateValue < dtEndDateValue)
									{
										//Calculate Date...
										while (dtStartDateValue.DayOfWeek != wStartDay)
										{
											dtStartDateValue = dtStartDateValue.AddDays(1);
										}
										DateTime dtWeekStart = dtTemp;
										DateTime dtEndDate = dtStartDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
										if (dtEndDate >= dtEndDateValue)
											dtEndDate = dtEndDateValue;

										//Calculate Total Mail Count
										int totalmailcount = 0;

										// Both window ends are inclusive, and "Received Date" is
										// reparsed from its string form with the current culture.
										totalmailcount = (from DataRow row in dt.Rows
														  where (row["Mailbox Name"].ToString() == Mail.MailboxName &&
														  row["Email Address"].ToString() == Mail.EmailAddr &&
														  row["Type"].ToString() == Mail.FType &&
														  (DateTime.Parse(row["Received Date"].ToString()) >= dtWeekStart &&
														  DateTime.Parse(row["Received Date"].ToString()) <= dtEndDate))
														  select row).Count<DataRow>();

										//insert it into dataTable
										DataRow drow = dtable.NewRow();

										drow["Mailbox Name"] = Mail.MailboxName;
										drow["Email Address"] = Mail.EmailAddr;
										drow["Type"] = Mail.FType;
										// The label uses dd-MMM-yy with two spaces around "To",
										// such as "07-Sep-14  To  10-Sep-14".
										string strDate = String.Format("{0}  To  {1}", dtWeekStart.Date.ToString("dd-MMM-yy"), dtEndDate.Date.ToString("dd-MMM-yy"));
										drow["Date"] = strDate;
										drow["Total Mail Count"] = totalmailcount;
										dtable.Rows.Add(drow);

										// One second past the window end is midnight of the
										// following Sunday, which becomes the next window's start.
										dtStartDateValue = dtEndDate.AddSeconds(1);
										dtTemp = dtStartDateValue;
									}
								}
							}
						}
					}
				}
				else
				{
					// Fallback mode: one total per group with no time split.
					dtable.Columns.Add("Total Mail Count", typeof(int));

					if (MailboxObject.ToList().Count > 0)
					{
						foreach (var fold in MailboxObject)
						{
							if (fold.EmailAddr != null && Valuestore.RecipientCollection.ContainsKey(fold.EmailAddr))
							{
								int totalmailcount = 0;
								totalmailcount = (from DataRow row in dt.Rows
												  where (row["Mailbox Name"].ToString() == fold.MailboxName &&
												  row["Email Address"].ToString() == fold.EmailAddr &&
												  row["Type"].ToString() == fold.FType
												  )
												  select row).Count<DataRow>();

								DataRow drow = dtable.NewRow();

								drow["Mailbox Name"] = fold.MailboxName;
								drow["Email Address"] = fold.EmailAddr;
								drow["Type"] = fold.FType;
								drow["Total Mail Count"] = totalmailcount;

								dtable.Rows.Add(drow);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Only the exception message is logged; the caller still receives the partly
				// filled table.
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetSummarizedGridViewDatasFromDataTable", e.Message);
			}
			// The table is never null, but it can have no rows or only some of its columns.
			return dtable;
		}
	}
}
