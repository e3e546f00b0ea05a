using System;
using System.Data;
using System.Collections.Generic;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
namespace IxneVio
	{
		/// <summary>
		/// Represents the strongly named ExternalShareTable class.
		/// </summary>
		public class ExternalShareTable : DataTable
		{
			/// <summary>
			/// Initializes a new instance of the ExternalShareTable class.
			/// </summary>
			public ExternalShareTable() 
			{
                // Every column is a string, including the dates and the levels, so sorting follows
                // text order. For example, "10" sorts before "9".
                Columns.Add(new DataColumn("URL", typeof(string)));
                 Columns.Add(new DataColumn("SharingStatus", typeof(string)));
                 Columns.Add(new DataColumn("Owner", typeof(string)));
                 Columns.Add(new DataColumn("Title", typeof(string)));
                 Columns.Add(new DataColumn("ModifiedDate", typeof(string)));
                 Columns.Add(new DataColumn("Status", typeof(string)));
                 Columns.Add(new DataColumn("Template", typeof(string)));
                 Columns.Add(new DataColumn("MaxLevel", typeof(string)));
                 Columns.Add(new DataColumn("UsedContent", typeof(string)));
                Columns.Add(new DataColumn("WarnLevel", typeof(string)));
            }
					/// <summary>
					/// Raised after each base RowChanged, carrying the typed row.
					/// </summary>
					public event IxneVio.ExternalShareRowChangedDlgt ExternalShareRowChanged;
			
			/// <summary>
			/// Gets the type of the current row.
			/// </summary>
			protected override Type GetRowType() 
			{
				// Returns the Type of the ExternalShareRow
				return typeof(IxneVio.ExternalShareRow);
			}
			
			/// <summary>
			/// Creates a new ExternalShareRow with the same schema as the table.
			/// </summary>
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) 
			{
				// Returns the ExternalShareRow
				return new IxneVio.ExternalShareRow(builder);
			}
			
			/// <summary>
			/// Raises the <see cref="E:RowChanged"/> event.
			/// </summary>
			protected override void OnRowChanged(DataRowChangeEventArgs e) 
			{
    			// The base call runs first, so plain RowChanged subscribers hear of the change
    			// before typed ones.
    			base.OnRowChanged(e);
				// The cast holds because NewRowFromBuilder always builds ExternalShareRow.
				IxneVio.ExternalShareRowChangedEventArgs args = new IxneVio.ExternalShareRowChangedEventArgs(e.Action, ((IxneVio.ExternalShareRow)(e.Row)));
				OnExternalShareRowChanged(args);
			}
			
			/// <summary>
			/// Fires the ExternalShareRowChanged event.
			/// </summary>
			protected virtual void OnExternalShareRowChanged(IxneVio.ExternalShareRowChangedEventArgs args)
			{
				// Copying the handler to a local before the null check keeps a concurrent
				// unsubscribe from causing a null call.
				IxneVio.ExternalShareRowChangedDlgt handler = this.ExternalShareRowChanged;
				if ((handler != null))
				{
					handler(this, args);
				}
			}
			
			/// <summary>
			/// The cast throws if a row of another type was added through Rows directly.
			/// </summary>
			public IxneVio.ExternalShareRow this[int idx]
			{
				get {
					return ((IxneVio.ExternalShareRow)(this.Rows[idx]));
				}
			}
			public void Add(IxneVio.ExternalShareRow row)
			{
			    this.Rows.Add(row);
			}
			public void Remove(IxneVio.ExternalShareRow row)
			{
			    this.Rows.Remove(row);
			}
			/// <summary>
			/// Returns a detached row. It joins the table only through Add.
			/// </summary>
			public ExternalShareRow GetNewRow()
			{
			    return ((IxneVio.ExternalShareRow)(this.NewRow()));
			}

        /// <summary>
        /// Adds a row for every site collection of the tenant that the admin site's context reaches:
        /// its sharing status, owner, title, dates, template and storage levels.
        /// </summary>
        public void AddSites(ClientContext adminContext)
        {
            ExternalShareTable extSharetbl = this;
                SPOSitePropertiesEnumerable spOSitePropertiesEnumerable = null;

                var tenant = new Tenant(adminContext);

                // Starting at index 0 with detailed properties requested; only the first page the
                // service returns is enumerated below.
                spOSitePropertiesEnumerable = tenant.GetSiteProperties(0, true);
                adminContext.Load(spOSitePropertiesEnumerable);
                adminContext.ExecuteQuery();

                // Each site needs two more round trips, one for storage and modified date and one
                // for the owner, so a large tenant makes many server calls here.
                foreach (var siteCollection in spOSitePropertiesEnumerable)
                {

                    // A failure on one site is logged and that site is left out, so the report
                    // still lists the rest.
                    try
                    {
                        var siteProperties = tenant.GetSitePropertiesByUrl(siteCollection.Url, true);
                        adminContext.Load(siteProperties);
                        adminContext.ExecuteQuery();

                        var consite = tenant.GetSiteByUrl(siteCollection.Url);
                        // Only the owner's email and title are requested; touching any other owner
                        // field afterwards would throw because it was never loaded.
                        adminContext.Load(consite, s => s.Owner.Email, s => s.Owner.Title);
                        adminContext.ExecuteQuery();

                        ExternalShareRow row = extSharetbl.GetNewRow();

                        var SharingStatus = siteCollection.SharingCapability;
                        switch (SharingStatus)
                        {
                            case Microsoft.Online.SharePoint.TenantManagement.SharingCapabilities.Disabled:
                                row.SharingStatus = "External sharing is disabled";
                                break;
                            case Microsoft.Online.SharePoint.TenantManagement.SharingCapabilities.ExternalUserSharingOnly:
                                row.SharingStatus = "External sharing set only for authenticated users";
                                break;
                            case Microsoft.Online.SharePoint.TenantManagement.SharingCapabilities.ExternalUserAndGuestSharing:
                                row.SharingStatus = "External sharing for authenticated and guest users";
                                break;
                            // Any capability not matched above, including values added to the enum
                            // later, is reported as anonymous link sharing.
                            default:
                                row.SharingStatus = "External sharing set with anonymous access link";
                                break;

                        }
                        row.ModifiedDate = siteProperties.LastContentModifiedDate.ToString("yyyy-MM-dd HH:mm:ss");
                        // This value is always overwritten by the email or title from the loaded
                        // owner just below.
                        row.Owner = siteCollection.Owner;
                        if (!string.IsNullOrEmpty(consite.Owner.Email))
                        {
                            row.Owner = consite.Owner.Email;
                        }
                        else
                        {
                            row.Owner = consite.Owner.Title;
                        }

                        row.Status = siteCollection.Status;
                        // Trimmed and upper-cased to match the case labels; codes such as
                        // "PPSMASite#0" or "SAPWorkflowSite#0" contain lower case and so never
                        // match and fall through to the raw code.
                        row.Template = GetTemplateName(siteCollection.Template.Trim().ToUpper());
                        // Sites without a title show their URL instead, so the column is not left
                        // blank.
                        if (!string.IsNullOrEmpty(siteProperties.Title))
                            row.Title = siteProperties.Title;
                        else row.Title = siteProperties.Url;
                        row.URL = siteCollection.Url;
                        row.MaxLevel = FormatBytes(siteProperties.StorageMaximumLevel);
                        row.UsedContent = FormatBytes(siteProperties.StorageUsage);
                        row.WarnLevel = FormatBytes(siteProperties.StorageWarningLevel);
                        extSharetbl.Add(row);



                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExternalShareTable", "AllSiteConfigurationSettings - I", ex.Message);
                    }
                }
        }

        /// <summary>
        /// Formats a storage figure from the site properties with a unit suffix; the number is
        /// scaled by powers of 1024.
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblBytes = bytes;

            // Each pass divides the integer count by 1024 while dblBytes keeps the unrounded
            // quotient, so 1536 gives 1.5 and "{0:0.##}" keeps at most two decimals.
            for (i = 0; i < Suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblBytes = bytes / 1024.0;
            }

            // The suffix is taken two places past the loop count, so 0 bytes prints as "0 MB" and
            // 2048 bytes, one division, as "2 GB"; a value of 1024 TB or more divides five times
            // and indexes past the end of the array.
            return String.Format("{0:0.##} {1}", dblBytes, Suffix[i + 2]);
        }

        /// <summary>
        /// Maps a site template code to a readable name; an unknown code is returned as given, so
        /// the column is never empty.
        /// </summary>
        public static string GetTemplateName(string StatusCode)
        {
            string returnString = string.Empty;
            switch (StatusCode)
            {
                case "GLOBAL#0":
                    returnString = @"Global template";
                    break;
                case "STS#0":
                    returnString = @"Team Site";
                    break;
                case "STS#1":
                    returnString = @"Blank Site";
                    break;
                case "STS#2":
                    returnString = @"Document Workspace";
                    break;
                case "MPS#0":
                    returnString = @"Basic Meeting Workspace";
                    break;
                case "MPS#1":
                    returnString = @"Blank Meeting Workspace";
                    break;
                case "MPS#2":
                    returnString = @"Decision Meeting Workspace";
                    break;
                case "MPS#3":
                    returnString = @"Social Meeting Workspace";
                    break;
                case "MPS#4":
                    returnString = @"Multipage Meeting Workspace";
                    break;
                case "CENTRALADMIN#0":
                    returnString = @"Central Admin Site";
                    break;
                case "POLICYCTR#0":
                    returnString = @"Compliance Policy Center";
                    break;
                case "WIKI#0":
                    returnString = @"Wiki Site";
                    break;
                case "BLOG#0":
                    returnString = @"Blog";
                    break;
                case "SGS#0":
                    returnString = @"Group Work Site";
                    break;
                case "TENANTADMIN#0":
                    returnString = @"Tenant Admin Site";
                    break;
                case "APP#0":
                    returnString = @"App Template";
                    break;
                case "APPCATALOG#0":
                    returnString = @"App Catalog Site";
                    break;
                case "ACCSRV#0":
                    returnString = @"Access Services Site";
                    break;
                case "ACCSVC#0":
                    returnString = @"Access Services Site Internal";
                    break;
                case "ACCSVC#1":
                    returnString = @"Access Services Site";
                    break;
                case "ACCSRV#6":
                    returnString = @"Issues Web Database";
                    break;
                case "ACCSRV#4":
                    returnString = @"Contacts Web Database";
                    break;
                case "ACCSRV#3":
                    returnString = @"Charitable Contributions Web Database";
                    break;
                case "ACCSRV#1":
                    returnString = @"Assets Web Database";
                    break;
                case "BDR#0":
                    returnString = @"Document Center";
                    break;
                case "DEV#0":
                    returnString = @"Developer Site";
                    break;
                case "DOCMARKETPLACESITE#0":
                    returnString = @"Academic Library";
                    break;
                case "EDISC#0":
                    returnString = @"Discovery Center";
                    break;
                case "EDISC#1":
                    returnString = @"Discovery Case";
                    break;
                case "OFFILE#0":
                    returnString = @"(obsolete)Records Center";
                    break;
                case "OFFILE#1":
                    returnString = @"Records Center";
                    break;
                case "OSRV#0":
                    returnString = @"Shared Services Administration Site";
                    break;
                case "EHS#1":
                    returnString = @"Team Site – SharePoint Online configuration";
                    break;
                case "EHS#2":
                    returnString = @"Public Publishing Portal";
                    break;
                case "EHS#0":
                    returnString = @"Express Hosted Site";
                    break;
                case "PPSMASite#0":
                    returnString = @"PerformancePoint";
                    break;
                case "BICENTERSITE#0":
                    returnString = @"Business Intelligence Center";
                    break;
                case "SPS#0":
                    returnString = " SharePoint Portal Server Site";
                    break;
                case "SPSPERS#0":
                    returnString = @"SharePoint Portal Server Personal Space";
                    break;
                case "SPSPERS#2":
                    returnString = @"Storage And Social SharePoint Portal";
                    break;
                case "SPSPERS#3":
                    returnString = @"Storage Only SharePoint Portal Server";
                    break;
                case "SPSPERS#4":
                    returnString = @"Social Only SharePoint Portal Server";
                    break;
                case "SPSPERS#5":
                    returnString = @"Empty SharePoint Portal Server Person";
                    break;
                case "SPSPERS#6":
                    returnString = @"Storage And Social SharePoint Portal Server Personal Space";
                    break;
                case "SPSPERS#7":
                    returnString = @"Storage And Social SharePoint Portal Server Personal Space";
                    break;
                case "SPSPERS#8":
                    returnString = @"Storage And Social SharePoint Portal Server Personal Space";
                    break;
                case "SPSPERS#9":
                    returnString = @"Storage And Social SharePoint Portal Server Personal Space";
                    break;
                case "SPSPERS#10":
                    returnString = @"Storage And Social SharePoint Portal Server Personal Space";
                    break;
                case "SPSMSITE#0":
                    returnString = @"Personalization Site";
                    break;
                case "SPSTOC#0":
                    returnString = @"Contents area Template";
                    break;
                case "SPSTOPIC#0":
                    returnString = @"Topic area template";
                    break;
                case "CMSPUBLISHING#0":
                case "BLANKINTERNET#0":
                    returnString = @"Publishing Site";
                    break;
                case "BLANKINTERNET#1":
                    returnString = @"Press Releases Site";
                    break;
                case "BLANKINTERNET#2":
                    returnString = @"Publishing Site with Workflow";
                    break;
                case "SPSNHOME#0":
                case "SPSNEWS#0":
                    returnString = @"News Site";
                    break;
                case "SPSSITES#0":
                    returnString = @"Site Directory";
                    break;
                case "SPSCOMMU#0":
                    returnString = @"Community area template";
                    break;
                case "SPSREPORTCENTER#0":
                    returnString = @"Report Center";
                    break;
                case "SPSPORTAL#0":
                    returnString = @"Collaboration Portal";
                    break;
                case "SRCHCEN#0":
                    returnString = @"Enterprise Search Center";
                    break;
                case "PROFILES#0":
                    returnString = @"Profiles";
                    break;
                case "ENTERWIKI#0":
                    returnString = @"Enterprise Wiki";
                    break;
                case "PROJECTSITE#0":
                    returnString = @"Project Site";
                    break;
                case "PRODUCTCATALOG#0":
                    returnString = @"Product Catalog";
                    break;
                case "COMMUNITY#0":
                    returnString = @"Community Site";
                    break;
                case "COMMUNITYPORTAL#0":
                    returnString = @"Community Portal";
                    break;
                case "PWA#0":
                    returnString = @"Project Web App Site";
                    break;
                case "PWS#0":
                    returnString = @"Microsoft Project Site";
                    break;
                case "SRCHCENTERLITE#0":
                case "SRCHCENTERLITE#1":
                    returnString = @"Basic Search Center";
                    break;
                case "SRCHCENTERFAST#0":
                    returnString = @"FAST Search Center";
                    break;
                case "SPSMSITEHOST#0":
                    returnString = @"My Site Host";
                    break;
                case "VISPRUS#0":
                    returnString = @"Visio Process Repository";
                    break;
                case "BLANKINTERNETCONTAINER#0":
                    returnString = @"Publishing Portal";
                    break;
                case "GROUP#0":
                    returnString = @"Group";
                    break;
                case "SAPWorkflowSite#0":
                    returnString = @"SAP Workflow Site";
                    break;
                case "POINTPUBLISHINGTOPIC#0":
                    returnString = @"PointPublishing Topic";
                    break;
                case "POINTPUBLISHINGPERSONAL#0":
                    returnString = @"PointPublishing Personal";
                    break;
                case "POINTPUBLISHINGHUB#0":
                    returnString = @"PointPublishing Hub";
                    break;
                default:
                    returnString = StatusCode;
                    break;
            }
            return returnString;
        }
		}
	}
