/*
 * Sends each owner a share of a report by email. For every entry in the shared recipient
 * collection, SendMailToOwner narrows the report table to that owner's rows and hands the copy to
 * GetOneDriveUserOwnerInformation. That method signs in to SharePoint Online, looks up the owner's
 * personal site and collects the emails of that site's admins. It then passes the rows and those
 * addresses to ManagerEmailFile for export and sending. Credentials travel through the static
 * Valuestore, so SendMailToOwner must set them before the per-owner calls read them.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using SPOnlineReporter;
using Microsoft.Graph;
using Pelvera.Office.Application.Logging;
using Microsoft.PowerShell;
using Microsoft.PowerShell.Commands;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Xml.XPath;
using System.Security.Principal;
using System.Web.UI.WebControls;

namespace ManagerTaskRunner
{
	public partial class ManagerTaskRunner : System.Windows.Forms.Form
	{
		/// <summary>
		/// Handler holder that copies a fixed set of cookies onto every SharePoint client request
		/// it is attached to.
		/// </summary>
		private sealed class CookieCopier
		{
			/// <summary>
			/// Must be assigned before ApplyCookies runs, because a foreach over a null collection
			/// throws.
			/// </summary>
			public System.Net.CookieCollection coll;

			public CookieCopier()
			{
			}

			/// <summary>
			/// Gives each outgoing request a fresh CookieContainer holding only the cookies in
			/// coll. The proxy is also given the current Windows network credentials.
			/// </summary>
			internal void ApplyCookies(object sender, Microsoft.SharePoint.Client.WebRequestEventArgs e)
			{
				e.WebRequestExecutor.WebRequest.CookieContainer = new System.Net.CookieContainer();
				e.WebRequestExecutor.WebRequest.Proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
				foreach (System.Net.Cookie cookie in this.coll)
				{
					e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
				}
			}
		}

		private async System.Threading.Tasks.Task SendMailToOwner(System.Data.DataTable datatable)
		{
			try
			{
				// Read once here and passed to every owner's export, so all mails in one run share
				// the same compression choice.
				bool compressEmail = this.XML.EmailOwnerCompressChecked;
				bool evalEnabled = false;
				this.CheckEval(false, "Office 365 Manager", "6.2");
				// Only the smtpsExpired evaluation state sets the flag, and the flag is forwarded
				// as evalVersion to each export.
				if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.smtpsExpired)
				{
					evalEnabled = true;
				}
				else
				{
					evalEnabled = false;
				}
				if (this.InvokeRequired)
				{
					this.Invoke(new System.Windows.Forms.MethodInvoker(() => { this.lblHeader.Text = "Sending E-mail to owner..."; this.pbarExport.Style = System.Windows.Forms.ProgressBarStyle.Marquee; }));
				}
				else
				{
					this.lblHeader.Text = "Sending E-mail to owner...";
					this.pbarExport.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
				}
				// For authentication type 0, the stored profile credential for the destination
				// user is copied into Valuestore. GetOneDriveUserOwnerInformation reads it from
				// there. For other types, the existing Valuestore user name becomes the sender.
				if (this.XML.DestSpAuthenticationType == 0)
				{
					System.Net.NetworkCredential credential = new SPOnlineReporter.ProfileManager().GetNetworkCredential(this.XML.DestWndUserName);
					this.XML.EmailFrom = this.XML.DestWndUserName;
					MailSuite.Support.Valuestore.UserName = credential.UserName;
					MailSuite.Support.Valuestore.Password = credential.Password;
				}
				else
				{
					this.XML.EmailFrom = MailSuite.Support.Valuestore.UserName;
				}
				// An exception anywhere in this loop is caught below, so processing stops for all
				// recipients that have not been handled yet.
				foreach (KeyValuePair<string, string[]> recipient in MailSuite.Support.Valuestore.RecipientCollection)
				{
					string UserEmailAddr = recipient.Key;
					// The first element of the recipient's value array is used as the display name
					// in the subject and the row filter.
					string displayName = recipient.Value[0];
					this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
					{
						this.lblHeader.Text = "Sending '" + UserEmailAddr + "' report to owner...";
					}));
					this.XML.EmailSubject = string.Format("{0} for {1}", this.XML.ReportHeader, displayName);
					if (this.XML.ReportName == "MOD1" || this.XML.ReportName == "MODF1")
					{
						datatable.DefaultView.RowFilter = string.Format("[Header1] = '{0} ({1})'", (displayName ?? string.Empty).Replace("'", "''"), UserEmailAddr.Replace("'", "''"));
					}
					else
					{
						datatable.DefaultView.RowFilter = string.Format("[Personal Site Email] = '{0}'", UserEmailAddr.Replace("'", "''"));
					}
					// ToTable copies only the rows that pass the current filter. The next
					// iteration can then change the shared filter without affecting rows already
					// handed off.
					System.Data.DataTable ownerTable = datatable.DefaultView.ToTable();
					await this.GetOneDriveUserOwnerInformation(UserEmailAddr, ownerTable, compressEmail, evalEnabled);
				}
			}
			catch (System.Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(this._scriptname, "SendMailtoOwner", ex.Message);
			}
		}

		private async System.Threading.Tasks.Task GetOneDriveUserOwnerInformation(string EmailAddress, System.Data.DataTable datatable, bool ZipNeeded, bool evalVersion)
		{
			string destinationUrl = this.XML.DestinationUrl;
			Microsoft.SharePoint.Client.ClientContext context = new Microsoft.SharePoint.Client.ClientContext(destinationUrl);
			System.Security.SecureString securePassword = new System.Security.SecureString();
			string password = MailSuite.Support.Valuestore.Password;
			// The plain password from Valuestore is copied character by character into a
			// SecureString, as SharePointOnlineCredentials expects.
			for (int index = 0; index < password.Length; index++)
			{
				char character = password[index];
				securePassword.AppendChar(character);
			}
			context.Credentials = new Microsoft.SharePoint.Client.SharePointOnlineCredentials(MailSuite.Support.Valuestore.UserName, securePassword);
			try
			{
				string loginName = string.Empty;
				try
				{
					if (string.IsNullOrEmpty(loginName))
					{
						// EnsureUser resolves the email to a site user. If it fails, the error is
						// logged and loginName stays empty so the fallback below applies.
						Microsoft.SharePoint.Client.User user = context.Web.EnsureUser(EmailAddress);
						context.Load<Microsoft.SharePoint.Client.User>(user, new System.Linq.Expressions.Expression<System.Func<Microsoft.SharePoint.Client.User, object>>[0]);
						MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "ManagerTaskRunner-GetOneDriveUserOwnerInformation");
						loginName = user.LoginName;
					}
				}
				catch (System.Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(this._scriptname, "getonedriveuserownerinformation - not found", ex.Message);
				}
				try
				{
					if (string.IsNullOrEmpty(loginName))
					{
						loginName = string.Format("i:0#.f|membership|{0}", EmailAddress);
						ErrorLog.ActiveErrorLogWriter.WriteToLog(this._scriptname, "getonedriveuserownerinformation - login framed", loginName);
					}
				}
				catch (System.Exception ex2)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(this._scriptname, "getonedriveuserownerinformation - login framed", ex2.Message);
				}
				// Only Email, DisplayName and PersonalUrl are requested. PersonalUrl is the only
				// one used, as the address of the owner's personal site.
				Microsoft.SharePoint.Client.UserProfiles.PersonProperties properties = new Microsoft.SharePoint.Client.UserProfiles.PeopleManager(context).GetPropertiesFor(loginName);
				context.Load<Microsoft.SharePoint.Client.UserProfiles.PersonProperties>(properties, new System.Linq.Expressions.Expression<System.Func<Microsoft.SharePoint.Client.UserProfiles.PersonProperties, object>>[]
				{
					(Microsoft.SharePoint.Client.UserProfiles.PersonProperties userName) => userName.Email,
					(Microsoft.SharePoint.Client.UserProfiles.PersonProperties userName) => userName.DisplayName,
					(Microsoft.SharePoint.Client.UserProfiles.PersonProperties userName) => userName.PersonalUrl
				});
				MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "ManagerTaskRunner-GetOneDriveUserOwnerInformation");
				string personalUrl = properties.PersonalUrl;
				Microsoft.SharePoint.Client.ClientContext personalContext = null;
				// Opens a second context against the personal site using the same credentials. The
				// site users are read from this context.
				personalContext = await MailSuite.Support.Common.GetClientContext(this.XML.DestSpAuthenticationType, personalUrl, MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, 1);
				if (this.InvokeRequired)
				{
					this.Invoke(new System.Windows.Forms.MethodInvoker(() => this.Cursor = System.Windows.Forms.Cursors.Default));
				}
				else
				{
					this.Cursor = System.Windows.Forms.Cursors.Default;
				}
				Microsoft.SharePoint.Client.UserCollection siteUsers = personalContext.Web.SiteUsers;
				personalContext.Load<Microsoft.SharePoint.Client.UserCollection>(siteUsers, new System.Linq.Expressions.Expression<System.Func<Microsoft.SharePoint.Client.UserCollection, object>>[0]);
				MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(personalContext, 5, 500, "ManagerTaskRunner-GetOneDriveUserOwnerInformation");
				string owners = string.Empty;
				using (System.Collections.Generic.IEnumerator<Microsoft.SharePoint.Client.User> enumerator = siteUsers.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Microsoft.SharePoint.Client.User siteUser = enumerator.Current;
						if (siteUser.IsSiteAdmin)
						{
							// Each site admin's email is appended after a semicolon. With two
							// admins a and b, the string grows "" to ";a" to ";a;b", and the trim
							// below turns it into "a;b". It stays empty if there are no admins.
							owners = string.Format("{0};{1}", owners, siteUser.Email);
						}
					}
				}
				owners = owners.TrimStart(new char[]
				{
					';'
				});
				try
				{
					string reportType = string.Empty;
					// These three report names are tagged "User Report". Any other report passes
					// an empty type.
					if (this.XML.ReportName == "MUR1" || this.XML.ReportName == "MOD1" || this.XML.ReportName == "MODF1")
					{
						reportType = "User Report";
					}
					// Sends the filtered rows to the site admins rather than to the recipient key.
					// The subject comes from SendMailToOwner and the SMTP host is fixed. Failures
					// are logged and do not propagate.
					new ManagerEmailFile
					{
						
					}.ExportOwnertoLocal(datatable, this.XML.EmailOwnerAttachmentFormat, this.XML.EmailFrom, owners, this.XML.EmailSubject, this.XML.EmailBodyText, this.XML.EmailOwnerAttachmentFormat, "smtp.office365.com", ZipNeeded, this.XML.ReportHeader, evalVersion, reportType);
				}
				catch (System.Exception ex3)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerTaskRunner", "GetGroupOwnerInformation - ExportOwnertoLocal", ex3.Message);
				}
			}
			catch (System.Exception ex4)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerTaskRunner", "GetOneDriveUserOwnerInformation - GetOwners", ex4.Message);
			}
		}
	}

	public enum OverwriteCondition
	{
		overwrite,
		rename
	}
}
internal sealed class FnvHasher
{
	/// <summary>
	/// Returns 0 for null. For any other string, it starts from the 32-bit FNV-1a offset basis and,
	/// for each UTF-16 char, XORs the char in and then multiplies by the FNV prime. The multiply
	/// wraps modulo 2^32 in the default unchecked context. An empty string returns the offset basis
	/// itself.
	/// </summary>
	internal static uint ComputeFnvHash(string input)
	{
		uint hash = default(uint);
		if (input != null)
		{
			hash = 2166136261u;
			for (int index = 0; index < input.Length; index++)
			{
				hash = ((uint)input[index] ^ hash) * 16777619u;
			}
		}
		return hash;
	}
}
