/*
 * Shows a growth chart of counts by created date for one report, and lets the user regenerate,
 * refresh, export, email or save it. An options dialog comes first; if it is confirmed, connection
 * settings are copied from the shared static Valuestore, a database connection is opened, and
 * modal status and output forms run. The output form supplies a two-column DataTable, which is
 * turned into key/value pairs and plotted as a bar, column or line series with matching axes. The
 * summarize-by choices depend on the static date range fields. Before each action, the report
 * identifiers are written back into Valuestore.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.DataVisualization.Charting;
using Microsoft.Win32;
using Page = System.Windows.Controls.Page;
using System.Windows.Media.Imaging;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;

namespace Mail_Analytics.User_Control
{
	public partial class GrowthChartDisplay : System.Windows.Controls.UserControl
	{
		#region Variables

		/// <summary>
		/// Static tag passed as the module name to most error-log writes in this class.
		/// </summary>
		public static string ModuleName = "GrowthChartView";
		public string strReportName = string.Empty;
		public string strReportId = string.Empty;
		public string strReportCategory = string.Empty;
		public string ExportQuery = string.Empty;
		public string UserName;
		public string Password;
		public string TenantName;
        public string SqlServerName;
        public string SqlUserName;
        public string SqlPassword;
        /// <summary>
        /// Copied from Valuestore.SqlAuthentication and passed unchanged to
        /// Common.OpenSQLConnection.
        /// </summary>
        public short SqlAthentication;
		public bool SpecificMailbox;
		public bool AllMailbox;
        public short DBType;
		public Dictionary<string, string[]> RecipientCollection;
		/// <summary>
		/// These three connections are out arguments of Common.OpenSQLConnection, so each load
		/// replaces all of them.
		/// </summary>
		public SqlConnection Sqlconnection;
        public OleDbConnection oledbconn;
        public SQLiteConnection SqliteConnection;
		/// <summary>
		/// Text of the selected cmbType item. setMinWidth and SetValueAxis compare it with "Bar
		/// Chart", "Column Chart" and "Line Chart", so it must be set first by
		/// GetSummarizedbyAnalyticsGrowth.
		/// </summary>
		public string ChartType = string.Empty;

		/// <summary>
		/// Column 0 is read as the category label and column 1 as the count. The table is replaced
		/// each time FrmOutputDisplay runs, and exports use whatever it holds.
		/// </summary>
		public DataTable dtGrowthChart = new DataTable();

		/// <summary>
		/// Summarize-by text taken from cmbChartSummarize when a chart is generated;
		/// SelectCurrentSummarizedby maps it back to a combo index.
		/// </summary>
		public static string GrowthReportType = string.Empty;
		/// <summary>
		/// True when the chart has 7 or more points; picks the column or line axis variant that
		/// applies a label style to the category axis.
		/// </summary>
		public bool Columnstyle;
		/// <summary>
		/// Static range description and its value. The label shows them as "format (value)", and
		/// LoadSummarizebyTimeValues lowercases the format to choose the summarize-by options.
		/// </summary>
		public static string StrDateRangeFormat = string.Empty;
		public static string StrDateRangeValue = string.Empty;
		/// <summary>
		/// Passed as ChkShared to the options dialog on refresh, only for the mailboxgrowth report.
		/// </summary>
		public static bool blnSharedMailbox = false;
		#endregion

		#region   CONSTRUCTOR
		/// <summary>
		/// constructor for passing the values to the reports to be given
		/// </summary>
		public GrowthChartDisplay(string ReportName, string ReportId, string ReportCategory)
		{
			// The three identifiers are kept per control, because Valuestore is shared and is
			// overwritten with them before each action.
			InitializeComponent();
			this.strReportName = ReportName;
			this.strReportId = ReportId;
			this.strReportCategory = ReportCategory;
		}
		#endregion

		#region growthreports
		/// <summary>
		/// The current report is growth report and load the growth report options
		/// </summary>
		public void GrowthReportsLoadContent()
		{
			// The shared-mailbox option is only offered when the report id, compared
			// case-insensitively, is mailboxgrowth.
			GrowthReportsList growth = new GrowthReportsList();
			if (strReportId.ToLower() == "mailboxgrowth") { growth.IncludeShared = true; } else { growth.IncludeShared = false; }
			growth.Owner = Application.Current.MainWindow;
			growth.ShowDialog();
			// If the dialog is not confirmed, the primary grid is collapsed and no chart is shown.
			if (growth.blnAnalyticsGrowth)
			{
				GrowthReportsDataLoad();
			}
			else {
				this.grdPrimary.Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// setting the values and load the growth reports
		/// </summary>
		void GrowthReportsDataLoad()
		{
            try
            {
                // The connection fields must be filled before GetInformationForTabControl runs,
                // because it opens the database from them.
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                Valuestore.ReportId = this.strReportId;
                Valuestore.ReportName = this.strReportName;
                Valuestore.ReportCategory = this.strReportCategory;

                AllMailbox = Valuestore.AllMailbox;
                SpecificMailbox = Valuestore.SpecificMailbox;
                RecipientCollection = Valuestore.RecipientCollection;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                this.DBType = Valuestore.DBType;
                this.GetInformationForTabControl();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "MailAnalyticsInputdetails", ex.Message);
            }
        }
		/// <summary>
		/// Opening the database and fetching the data
		/// </summary>
		void GetInformationForTabControl()
        {
            try
            {
                // The database name comes from the tenant name. If OpenSQLConnection returns
                // false, nothing more happens and the grid keeps its current visibility.
                string DBName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                if (Common.OpenSQLConnection(this.SqlServerName, this.SqlUserName, this.SqlPassword, this.SqlAthentication, DBName, out this.Sqlconnection, out this.oledbconn, out this.SqliteConnection, DBType, "", Valuestore.accessdblocation))
                {
                    // The status form runs modally before the output form. GrowthChartTable is
                    // read only after the output form closes.
                    FrmAnalyticsStatus frmstatus = new FrmAnalyticsStatus();
                    frmstatus.ShowDialog();

                    FrmOutputDisplay ShowKPI = new FrmOutputDisplay();
                    ShowKPI.ShowDialog();
                    this.dtGrowthChart = ShowKPI.GrowthChartTable;

					// The handler is detached while the chart type is reset to the first item, so
					// the reset raises no event, and is then reattached.
					cmbType.SelectionChanged -= cmbType_SelectionChanged;
					cmbType.SelectedIndex = 0;
					cmbType.SelectionChanged += cmbType_SelectionChanged;

					// The summarize combo has to be filled before the chart is drawn, because its
					// text becomes the category axis title.
					LoadSummarizebyTimeValues();
                    FillMailAnalyticsChart();
                    lblRangedate.Content=String.Format("{0} ({1})", StrDateRangeFormat, StrDateRangeValue);
					this.grdPrimary.Visibility = Visibility.Visible;
                    this.lblResultTime.Text = AnalyticsDataCollection.dateCollectionTime.ToString();
                    // The output form is disposed only after its table has been taken.
                    ShowKPI.Dispose();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "GetInformationForTabControl()", ex.Message);
            }
        }

		/// <summary>
		/// Fill the data to growth chart
		/// </summary>
		void FillMailAnalyticsChart()
		{
			try
			{
				// Removes the previous series and axes so a regenerated chart does not stack on
				// the old one.
				clearPieChart();
				GetSummarizedbyAnalyticsGrowth();
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "FillMailAnalyticsChart()", ex.Message);
			}
		}
		void clearPieChart()
		{
			this.mcChart.Series.Clear();
			mcChart.Axes.Clear();
		}
		/// <summary>
		/// Fill the data to the selected chart type
		/// </summary>
		void GetSummarizedbyAnalyticsGrowth()
		{
			try
			{
				// If nothing is selected, selectedItem is null; the exception is caught below and
				// logged, and the chart stays cleared.
				ComboBoxItem selectedItem = cmbType.SelectedItem as ComboBoxItem;
				ChartType = selectedItem.Content.ToString();

				// Category axis title, e.g. "Summarize by : Week" when Week is chosen.
				string strSummarizedby = string.Format("Summarize by : {0}", cmbChartSummarize.Text.Trim());
				string strTitle = string.Empty;
				// The title is chosen by an exact, case-sensitive match on Valuestore.ReportId.
				// Any other id leaves the title empty.
				if (Valuestore.ReportId == "usergrowth")
				{
					strTitle = "Count of Active Users based on Created Date";
				}
				else if (Valuestore.ReportId == "groupgrowth")
				{
					strTitle = "Count of Groups based on Created Date";
				}
				else if (Valuestore.ReportId == "distgroupgrowth")
				{
					strTitle = "Count of Distribution Groups based on Created Date";
				}
				else if (Valuestore.ReportId == "secgroupgrowth")
				{
					strTitle = "Count of Security Groups based on Created Date";
				}
				else if (Valuestore.ReportId == "mailboxgrowth")
				{
					strTitle = "Count of Mailboxes based on Created Date";
				}
				else if (Valuestore.ReportId == "sharedmailboxgrowth")
				{
					strTitle = "Count of Shared Mailboxes based on Created Date";
				}
                else if (Valuestore.ReportId == "publicfoldergrowth")
                {
                    strTitle = "Count of Public Folders based on Created Date";
                }
                List<KeyValuePair<string, object>> ms = new List<KeyValuePair<string, object>>();

				// An empty table leaves the chart cleared, with no series and no axes.
				if (dtGrowthChart.Rows.Count > 0)
				{
					ms = new List<KeyValuePair<string, object>>();
					foreach (DataRow item in dtGrowthChart.Rows)
					{
						// Each row becomes a (label, count) pair, e.g. a row ("Week 3", 12) plots
						// as category "Week 3" with value 12.
						ms.Add(new KeyValuePair<string, object>(item[0].ToString(), item[1]));
					}
					// A chart type not listed here adds no series, but sizing and axes are still
					// applied.
					switch (ChartType)
					{
						case "Bar Chart":
							barChart(ms);
							break;
						case "Column Chart":
							columnChart(ms);
                            break;
						case "Line Chart":
							LineChart(ms);
							break;
					}
					setMinWidth(ms.Count);
					// The threshold is the point count, e.g. 6 points use the plain axes and 7
					// points switch to the styled category labels.
					if (ms.Count >= 7)
					{
						Columnstyle = true;
					}
					else
					{
						Columnstyle = false;
					}
					// "Total Count" is the value axis title and the summarize text is the category
					// axis title, whatever the chart's orientation.
					SetValueAxis("Total Count", strSummarizedby, strTitle);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "GetSummarizedbyAnalyticsGrowth()", ex.Message);
			}
		}
		void barChart(List<KeyValuePair<string, object>> data)
		{
			// Key binds to the category and Value to the plotted number. This series gets no
			// custom legend or point style.
			BarSeries barData= new BarSeries();
			barData.IndependentValueBinding = new Binding("Key");
			barData.DependentValueBinding = new Binding("Value");
			barData.ItemsSource = data;
			mcChart.Series.Add(barData);

		}
		void columnChart(List<KeyValuePair<string, object>> data)
		{
			ColumnSeries columnData = new ColumnSeries();
			((DataPointSeries)columnData).IndependentValueBinding = new Binding("Key");
			((DataPointSeries)columnData).DependentValueBinding = new Binding("Value");
			((DataPointSeries)columnData).ItemsSource = data;
			((DataPointSeries)columnData).LegendItemStyle = (System.Windows.Style)grdPrimary.Resources["LegendItemStyle1"];
			((DataPointSeries)columnData).DataPointStyle = (System.Windows.Style)grdPrimary.Resources["RecipientDataStylePoint"];

			mcChart.Series.Add(columnData);
		}
		void LineChart(List<KeyValuePair<string, object>> data)
		{
			LineSeries LineData= new LineSeries();
			LineData.IndependentValueBinding = new Binding("Key");
			LineData.DependentValueBinding = new Binding("Value");
			LineData.ItemsSource = data;
			LineData.LegendItemStyle = (System.Windows.Style)grdPrimary.Resources["LegendItemStyle1"];
			// Uses its own point style key, while the legend style is shared with the column
			// chart.
			LineData.DataPointStyle = (System.Windows.Style)grdPrimary.Resources["LineDataStylePoint"];
			mcChart.Series.Add(LineData);
		}
		/// <summary>
		/// Bar charts get a fixed 1200 height. Column and line charts get 40 px per point with a
		/// 1200 minimum, e.g. 50 points give a width of 2000, while 10 points ask for 400 but are
		/// kept at 1200 by MinWidth.
		/// </summary>
		void setMinWidth(int key)
		{
			if (ChartType == "Bar Chart")
			{
				mcChart.Height = 1200;
			}
			else if (ChartType == "Column Chart" || ChartType == "Line Chart")
			{
				mcChart.MinWidth = 1200;
				mcChart.Width = key * 40;
			}
		}
		/// <summary>
		/// Setting the value axis
		/// </summary>
		void SetValueAxis(string XAxis, string YAxis, string title)
		{
			try
			{
				// The title and its style are set for every chart type before the axes are added.
				mcChart.Title = title;
				mcChart.TitleStyle = (System.Windows.Style)grdPrimary.Resources["TitleStyle"];
				// For bars the value axis is horizontal at the bottom and the categories run down
				// the left.
				if (ChartType == "Bar Chart")
				{
					this.mcChart.Axes.Add(new BarSeriesAxis()
					{
						Orientation = AxisOrientation.X,
						Location = AxisLocation.Bottom,
						Title = Environment.NewLine + XAxis,
						TitleStyle = (Style)grdPrimary.Resources["LinearAxisXStyle"],
						ShowGridLines = true
					}); 
					
					mcChart.Axes.Add(new CategoryAxis()
					{
						Orientation = AxisOrientation.Y,
						Location = AxisLocation.Left,
						Title = YAxis + "      \n",
						TitleStyle = (Style)grdPrimary.Resources["LinearAxisXStyle"],						
					});
                }
				else if (Columnstyle)
				{
					// Used when Columnstyle is set: it differs from the plain branch only by the
					// LinearAxisLabelStyle on the category labels.
					this.mcChart.Axes.Add(new CategoryAxis()
					{
						Orientation = AxisOrientation.X,
						Location = AxisLocation.Bottom,
						Title = Environment.NewLine + YAxis,
						AxisLabelStyle = (Style)grdPrimary.Resources["LinearAxisLabelStyle"],
						TitleStyle = (Style)grdPrimary.Resources["LinearAxisXStyle"],
					});
					this.mcChart.Axes.Add(new LinearAxis()
					{
						Orientation = AxisOrientation.Y,
						Location = AxisLocation.Left,
						Title = XAxis + "  \n",
						TitleStyle = (Style)grdPrimary.Resources["LinearAxisXStyle"],
						ShowGridLines = true,
					});
				}
				else
				{
					this.mcChart.Axes.Add(new CategoryAxis()
					{
						Orientation = AxisOrientation.X,
						Location = AxisLocation.Bottom,
						Title = Environment.NewLine + YAxis,						
						TitleStyle = (Style)grdPrimary.Resources["LinearAxisXStyle"],
					});
					this.mcChart.Axes.Add(new LinearAxis()
					{
						Orientation = AxisOrientation.Y,
						Location = AxisLocation.Left,
						Title = XAxis + "  \n",
						TitleStyle = (Style)grdPrimary.Resources["LinearAxisXStyle"],
						ShowGridLines = true,
					});
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Has no body; a new chart type takes effect only when the chart is next filled, which
		/// reads cmbType then.
		/// </summary>
		void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}
		/// <summary>
		/// load the time duration
		/// </summary>
		void LoadSummarizebyTimeValues()
		{
			try
			{
				// Cleared first; a range format not listed below leaves the combo empty.
				cmbChartSummarize.Items.Clear();
				string strResult = StrDateRangeFormat.ToLower();
				switch (strResult)
				{
					case "last 7 days":
					case "last week":
					case "this week":
						LoadDefaultValues(1);
						break;
					case "last month":
					case "this month":
						LoadDefaultValues(2);
						break;
					case "last 3 months":
					case "last 6 months":
						LoadDefaultValues(3);
						break;
					case "between":
						// The value is split on "to", dropping empty pieces, and both halves are
						// parsed with the invariant culture. If there are fewer than two pieces or
						// a piece does not parse, the exception is logged and the combo stays
						// empty.
						string[] strDateRangeValue = StrDateRangeValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        DateTime dtStartingDate = DateTime.Parse(strDateRangeValue[0], System.Globalization.CultureInfo.InvariantCulture);
                        DateTime dtEndDate = DateTime.Parse(strDateRangeValue[1], System.Globalization.CultureInfo.InvariantCulture);

                        // Counts whole days from start to end, e.g. an end 10 days after the start
                        // gives 10.
                        long daterange = Microsoft.VisualBasic.DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Day, dtStartingDate, dtEndDate, Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1);
						// 0 days gives key 4 (Day only), 1 to 7 give key 1, 8 to 31 give key 2, 32
						// to 365 give key 3, and more than 365 give key 5. A negative difference
						// (end before start) falls into the first range check and gives key 1.
						if (daterange == 0)
						{
							LoadDefaultValues(4);
						}
						else if (daterange <= 7)
						{
							LoadDefaultValues(1);
						}
						else if (daterange <= 31)
						{
							LoadDefaultValues(2);
						}
						else if (daterange > 31 && daterange <= 365)
						{
							LoadDefaultValues(3);
						}
						else
						{
							LoadDefaultValues(5);
						}
						break;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "LoadSummarizebyTimeValues()", ex.Message);
			}
		}
		
		#region set and load the summarizeby values
		/// <summary>
		/// load selected time duration values in combobox
		/// </summary>
		void LoadDefaultValues(int key)
		{
			// Items are always added in the order Day, Week, Day of week, Month, Year, Month of
			// Year. SelectCurrentSummarizedby relies on these fixed positions, so new items must
			// keep the order.
			if (key == 1)
			{
				cmbChartSummarize.Items.Add("Day");
				cmbChartSummarize.Items.Add("Week");
				cmbChartSummarize.Items.Add("Day of Week");
			}
			else if (key == 2)
			{
				cmbChartSummarize.Items.Add("Day");
				cmbChartSummarize.Items.Add("Week");
				cmbChartSummarize.Items.Add("Day of week");
				cmbChartSummarize.Items.Add("Month");
			}
			else if (key == 3)
			{
				cmbChartSummarize.Items.Add("Day");
				cmbChartSummarize.Items.Add("Week");
				cmbChartSummarize.Items.Add("Day of week");
				cmbChartSummarize.Items.Add("Month");
				cmbChartSummarize.Items.Add("Year");
			}
			else if (key == 4)
			{
				cmbChartSummarize.Items.Add("Day");
			}
			else if (key == 5)
			{
				cmbChartSummarize.Items.Add("Day");
				cmbChartSummarize.Items.Add("Week");
				cmbChartSummarize.Items.Add("Day of week");
				cmbChartSummarize.Items.Add("Month");
				cmbChartSummarize.Items.Add("Year");
				cmbChartSummarize.Items.Add("Month of Year");
			}
			// The stored choice is reselected after each refill.
			SelectCurrentSummarizedby();
		}
		/// <summary>
		/// Setting the selected grid summarize by
		/// </summary>
		void SelectCurrentSummarizedby()
		{
			// The comparison is lowercase, so "Day of Week" in set 1 still matches index 2.
			// Unknown text falls back to index 0.
			if (GrowthReportType.ToLower() == "day")
			{
				cmbChartSummarize.SelectedIndex = 0;
			}
			else if (GrowthReportType.ToLower() == "week")
			{
				cmbChartSummarize.SelectedIndex = 1;
			}
			else if (GrowthReportType.ToLower() == "day of week")
			{
				cmbChartSummarize.SelectedIndex = 2;
			}
			else if (GrowthReportType.ToLower() == "month")
			{
				cmbChartSummarize.SelectedIndex = 3;
			}
			else if (GrowthReportType.ToLower() == "year")
			{
				cmbChartSummarize.SelectedIndex = 4;
			}
			else if (GrowthReportType.ToLower() == "month of year")
			{
				cmbChartSummarize.SelectedIndex = 5;
			}
			else
			{
				cmbChartSummarize.SelectedIndex = 0;
			}
		}
		#endregion
		#endregion

		#region Evaluation
		public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
		{
			// Sets up the evaluator's paths and names, then registers or evaluates. It stores
			// limits and license details in Valuestore and returns false when the evaluation has
			// expired, the type is VSS_ET_ALLOVER, or any step throws.
			ZalvaVik.Vss_LicEvaluation _oLicEval = new ZalvaVik.Vss_LicEvaluation();
			string pPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
			short iEvalDays;
			short iCorp = 0;
			bool result = true;
			try
			{
				if (_oLicEval != null)
				{
					// Called for its side effect of creating the config and log folders before the
					// evaluator is given the path.
					getLogFOlder();
					_oLicEval.SetAppPath(pPath);
					_oLicEval.ProductLongName = "Pelvera Office 365 Management Suite";
					_oLicEval.ProductShortName = "Office 365 Suite";
					_oLicEval.ProductVersion = "6.3";
					_oLicEval.ModuleName = strModuleName;
					string Logfolder = getLogFOlder();
					_oLicEval.ModuleVersion = strModuleVersion;
					_oLicEval.ProductLogFilePath = string.Format(@"{0}\Log\Pelvera Office 365 Management Suite ErrorLog.txt", Logfolder);
					_oLicEval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
					bool b = false;
					_oLicEval.SetProductTitle("Pelvera Office 365 Management Suite", ref b);
					if (blnRegisterProduct)
					{
						// A zero result from RegisterProduct leaves the previous
						// Valuestore.gVssEvalType unchanged.
						iEvalDays = (short)_oLicEval.RegisterProduct();
						if (iEvalDays != 0)
						{
							Valuestore.gVssEvalType = (Valuestore.VSSEvalType)iEvalDays;
						}
					}
					else
					{
						iCorp = 1;
						Valuestore.gVssEvalType = (Valuestore.VSSEvalType)_oLicEval.Evaluation("Office 365 Suite", "6.3", iCorp);
					}
					try
					{
						// Limits are read only for the module named. A missing key or non-numeric
						// value sets every limit of that module to 0, including ones already
						// parsed in the same block.
						if (strModuleName == "Exchange Reports")
						{
							try
							{
								Valuestore.ExchgEvalLimit = int.Parse(_oLicEval.LicenseLimit["records"]);
							}
							catch
							{
								Valuestore.ExchgEvalLimit = 0;
							}
						}
						else if (strModuleName == "SharePoint Reports")
						{
							try
							{
								Valuestore.SPEvalLimit = int.Parse(_oLicEval.LicenseLimit["records"]);
							}
							catch
							{
								Valuestore.SPEvalLimit = 0;
							}
						}
						else if (strModuleName == "Microsoft Teams Reports")
						{
							try
							{
								Valuestore.TeamsRecordsLimit = int.Parse(_oLicEval.LicenseLimit["records"]);
							}
							catch
							{
								Valuestore.TeamsRecordsLimit = 0;
							}
						}
						else if (strModuleName == "Office 365 Export")
						{
							try
							{
								Valuestore.ExportMailBoxLimit = int.Parse(_oLicEval.LicenseLimit["mailboxes"]);
								Valuestore.ExportPublicFolderLimit = int.Parse(_oLicEval.LicenseLimit["public folders"]);
								Valuestore.ExportSubFolderLimit = int.Parse(_oLicEval.LicenseLimit["subfolders"]);
							}
							catch
							{
								Valuestore.ExportMailBoxLimit = 0;
								Valuestore.ExportPublicFolderLimit = 0;
								Valuestore.ExportSubFolderLimit = 0;
								
							}
						}
						else if (strModuleName == "Office 365 Manager")
						{
							try
							{
								Valuestore.MgrMailboxLimit = int.Parse(_oLicEval.LicenseLimit["mailboxes"]);
								Valuestore.MgrAdminRolesLimit = int.Parse(_oLicEval.LicenseLimit["admin roles"]);
								Valuestore.MgrGroupLimit = int.Parse(_oLicEval.LicenseLimit["groups"]);
								Valuestore.MgrRecordsLimit = int.Parse(_oLicEval.LicenseLimit["records"]);
								Valuestore.MgrUserAccountLimit = int.Parse(_oLicEval.LicenseLimit["user accounts"]);
							}
							catch
							{
								Valuestore.MgrMailboxLimit = 0;
								Valuestore.MgrAdminRolesLimit = 0;
								Valuestore.MgrGroupLimit = 0;
								Valuestore.MgrRecordsLimit = 0;
								Valuestore.MgrUserAccountLimit = 0;
							}
						}
					}
					catch
					{
					}
					// Copied for every module, after the limit lookup, whatever the evaluation
					// path.
					Valuestore.gstrLicenseType = _oLicEval.LicenseType;
					Valuestore.gstrLicenseDisplayName = _oLicEval.LicenseDisplayName;
					Valuestore.gstrLicenseDescription = _oLicEval.LicenseDescription;
					Valuestore.gstrCustomerName = _oLicEval.CustomerName;
					// An expired evaluation makes the result false even if the switch below
					// succeeds.
					Valuestore.gblnEvalExpired = _oLicEval.IsEvalPeriodExpired;
					if (Valuestore.gblnEvalExpired)
					{
						result = false;
					}
					switch (Valuestore.gVssEvalType)
					{
						// VSS_ET_ALLOVER forces the expired flag and a false result.
						case Valuestore.VSSEvalType.VSS_ET_ALLOVER:
							Valuestore.giMaxEvalDays = _oLicEval.GetTotalPeriod();
							Valuestore.gblnEvalExpired = true;
							result = false;
							break;
						case Valuestore.VSSEvalType.VSS_ET_EVALEXPRIED:
							Valuestore.giMaxEvalDays = _oLicEval.GetTotalPeriod();
							if (Valuestore.gblnEvalExpired == false)
							{
								Valuestore.giNthEvalDay = _oLicEval.GetNthDay();
							}
							// Built from the total period, e.g. 30 gives "This is a 30-day
							// evaluation version of" followed by the product title.
							Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
							Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
							break;
						case Valuestore.VSSEvalType.VSS_ET_TIMELIMITED:
							Valuestore.giMaxEvalDays = _oLicEval.GetTotalPeriod();
							if (Valuestore.gblnEvalExpired == false)
							{
								Valuestore.giNthEvalDay = _oLicEval.GetNthDay();
							}
							break;
						case Valuestore.VSSEvalType.VSS_ET_CORPORATE:
							Valuestore.GB_IsCorporate = true;
							break;
						case Valuestore.VSSEvalType.VSS_ET_FULLVERSION:
							Valuestore.GB_FullVersion = true;
							break;
					}
					_oLicEval = null;
					// Recomputed after the switch, so GB_FullVersion ends up true for the
					// corporate, distribution, enterprise and full types and false for all others.
					if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_ET_CORPORATE ||
							Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_ET_DISTRIBUTION ||
							 Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_ET_ENTERPRISE ||
							 Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_ET_FULLVERSION)
					{
						Valuestore.GB_FullVersion = true;
					}
					else
					{
						Valuestore.GB_FullVersion = false;
					}
				}
			}
			catch (Exception)
			{
				// Any failure shows a configuration message and makes the method return false.
				System.Windows.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				if (_oLicEval != null)
				{
					_oLicEval = null;
				}
				result = false;
			}
			return result;
		}
		public static string getLogFOlder()
		{
			string folderPath = string.Empty;
			try
			{
				// The config folder under the common application data folder is created on demand.
				string defaultSettings = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
				if (!Directory.Exists(defaultSettings))
				{
					Directory.CreateDirectory(defaultSettings);
				}
				string strFilePath = string.Format(@"{0}\settings.xml", defaultSettings);
				// Without settings.xml, the folder falls back to one under the common documents
				// folder.
				if (!File.Exists(strFilePath))
				{
					folderPath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
				}
				else
				{
					System.Xml.Linq.XDocument locationSetting = System.Xml.Linq.XDocument.Load(strFilePath);
					// Each AppdataFolder element overwrites folderPath, so the last Location found
					// wins.
					foreach (System.Xml.Linq.XElement item in locationSetting.Descendants("AppdataFolder"))
					{
						try
						{
							// An element without Location throws here; it is logged and the loop
							// goes on.
							folderPath = item.Element("Location").Value;
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
						}
					}
				}
				// If no Location was found, folderPath is still empty; creating it throws, which
				// is logged, and the empty string is returned.
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
			}
			return folderPath;
		}
		#endregion

		#region Button Events
		/// <summary>
		/// generate chart buttonclick event selecting the growth chart combobox attributes
		/// </summary>
		void btnGenerateChart_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				
				
				// Writes this control's identifiers into the shared store before the output form
				// runs.
				Valuestore.ReportCategory = this.strReportCategory;
				Valuestore.ReportId = this.strReportId;
				Valuestore.ReportName = this.strReportName;
				// Stored before the output form is shown. The combo items are not reloaded, so the
				// same choices stay available.
				GrowthReportType= cmbChartSummarize.Text.Trim();
				FrmOutputDisplay ShowKPI = new FrmOutputDisplay();
				ShowKPI.ShowDialog();
				this.dtGrowthChart = ShowKPI.GrowthChartTable;
				FillMailAnalyticsChart();

			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "btnGenerateChart_Click()", ex.Message);
			}
		}
		#region Export chart button click
		/// <summary>
		/// Exports the chart and its table through a file dialog, after writing this control's
		/// identifiers back into Valuestore.
		/// </summary>
		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			string path = string.Empty;
			string file = string.Empty;
			string strFileName = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";
			Valuestore.ReportCategory = this.strReportCategory;
			Valuestore.ReportId = this.strReportId;
			Valuestore.ReportName = this.strReportName;
			try
			{
				file = MailSuite.Support.Valuestore.ReportName;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // Replaces ':', '/' and '=' with '-', e.g. "A/B=C" becomes "A-B-C".
                file = file.Replace(":","-");
			file = file.Replace("/", "-");
			file = file.Replace("=", "-");
			Dictionary<string, string> eventArgs = new Dictionary<string, string>();
			eventArgs.Add("Tenant Name", Valuestore.TenantName);
			eventArgs.Add("Report Name", file);
            eventArgs.Add("Source", this.UserName);

            // Both paths are resolved through Product.CurrentPath, which takes them by reference;
            // strFileName becomes the log path handed to the export dialog.
            path = Product.CurrentPath(ref path);
			strFileName = Product.CurrentPath(ref strFileName);

					ExportAnalyticsFile ExportOptions = new ExportAnalyticsFile(strReportName
						, this.mcChart,strFileName);
					ExportOptions.blnChartReport = true;
					if (ExportOptions.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						string FilePath = ExportOptions.filePath;
						try
						{
							// An existing file at the chosen path is deleted first; if deletion
							// fails, the error is ignored and the export still runs.
							if (System.IO.File.Exists(FilePath))
							{
								System.IO.File.Delete(FilePath);
							}
						}
						catch { }
						ExportData(dtGrowthChart, FilePath);
					}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "btnExport_Click", ex.Message);
			}
		}
		void ExportData(DataTable dtData, string strDataFilePath)
		{
			try
			{
				ExportAnalyitcsExch export = new ExportAnalyitcsExch();
				// The condition passed to the export ends as rename.
				OverwriteCondition ReportOverwriteCondition = OverwriteCondition.overwrite;
				ReportOverwriteCondition = OverwriteCondition.rename;
				bool IsEval = false;
                // Refreshes the evaluation state so the export knows whether the evaluation has
                // expired; the return value is not used.
                CheckEval(false, "Exchange Reports", "6.3");
				// Only VSS_ET_EVALEXPRIED marks the export as an evaluation copy.
				if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VSS_ET_EVALEXPRIED)
				{
					IsEval = true;
				}
				else
				{
					IsEval = false;
				}
				export.blnChartReport = true;
				export.ExporttoLocal(dtData, this.mcChart, strDataFilePath, ReportOverwriteCondition, strReportName, IsEval,"");
				// Success is reported only when the target file exists after the export.
				if (File.Exists(strDataFilePath))
				{
					System.Windows.MessageBox.Show("Exported successfully", "Report Export", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
			}
		}

		#endregion
		/// <summary>
		/// email button click
		/// </summary>
		void btnEmail_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Valuestore.ReportCategory = this.strReportCategory;
				Valuestore.ReportId = this.strReportId;
				Valuestore.ReportName = this.strReportName;
				// Passes the live chart control, with null as the first argument, and marks the
				// form as a chart mail.
				FrmAnalyticsEmail frmK = new FrmAnalyticsEmail(null, this.mcChart, Valuestore.ReportName, "");
				frmK.blnchart = true;
				frmK.ShowDialog();
				frmK.Dispose();
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "btnEmail_Click", ex.Message);
			}
		}
		/// <summary>
		/// refresh buttonclick event
		/// </summary>
		void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Valuestore.ReportCategory = this.strReportCategory;
				Valuestore.ReportId = this.strReportId;
				Valuestore.ReportName = this.strReportName;
				// Reopens the options dialog in edit mode, prefilled with the current range label
				// text and summarize choice.
				GrowthReportsList growth = new GrowthReportsList();
				if (strReportId.ToLower() == "mailboxgrowth") { growth.IncludeShared = true;growth.ChkShared = blnSharedMailbox; } else { growth.IncludeShared = false; growth.ChkShared = false; }
				growth.Owner = Application.Current.MainWindow;
				growth.blneditmode = true;
				growth.Selecteddaterange = lblRangedate.Content.ToString();
				growth.summarizetime = cmbChartSummarize.Text.Trim();
				growth.ShowDialog();
				// On confirmation, the full load runs again, including reopening the connection
				// and the status and output forms.
				if (growth.blnAnalyticsGrowth)
				{
					GrowthReportsDataLoad();
					this.lblResultTime.Text = AnalyticsDataCollection.dateCollectionTime.ToString();
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "btnRefresh_Click", ex.Message);
			}
		}
		/// <summary>
		/// Save chart
		/// </summary>
		void btnSaveChart_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Valuestore.ReportCategory = this.strReportCategory;
				Valuestore.ReportId = this.strReportId;
				Valuestore.ReportName = this.strReportName;
				System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
				dlg.OverwritePrompt = true;
				dlg.Filter = "JPEG Image Files (*.JPG)|*.JPG|PNG Image Files (*.PNG)|*.PNG|Bitmap Image Files (*.BMP)|*.BMP|GIF Image Files (*.GIF)|*.GIF|TIFF Image Files (*.TIF;*.TIFF)|*.TIF;*.TIFF|All Files (*.*)|*.*";
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					string fileName = dlg.FileName;
					try
					{
						// The bitmap is 60 px larger than the chart in each direction at 96 DPI,
						// e.g. a 1200 by 400 chart gives 1260 by 460.
						RenderTargetBitmap bmp = new RenderTargetBitmap((int)mcChart.ActualWidth + 60, (int)mcChart.ActualHeight + 60, 96, 96, System.Windows.Media.PixelFormats.Default);
						bmp.Render(mcChart);
						// FileMode.Create overwrites any existing file, and the data is always
						// PNG-encoded whatever extension was chosen.
						using (FileStream fileStream = new System.IO.FileStream(fileName, FileMode.Create))
						{
							PngBitmapEncoder encoder = new PngBitmapEncoder();
							encoder.Frames.Add(BitmapFrame.Create(bmp));
							encoder.Save(fileStream);
						}
					}
					catch (Exception ex)
					{
						// A render or write failure is both logged and shown to the user.
						ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "btnSaveChart_Click", ex.Message);
						System.Windows.MessageBox.Show(ex.Message, "Save Chart", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(GrowthChartDisplay.ModuleName, "btnSaveChart_Click", ex.Message);
			}
		}
		#endregion


	}
}
