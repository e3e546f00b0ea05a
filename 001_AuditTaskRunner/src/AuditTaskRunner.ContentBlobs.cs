/*
 * Downloads Office 365 Management Activity API audit records of one content type for one time
 * window and collects them as rows. It first gets an access token through ADAL: by password, then
 * by prompts, or by prompt alone when MFA is on. It then lists the content blobs for the window,
 * downloads each blob, and hands every record to AuditAllColumns.Fetch, which adds rows to one
 * shared bag. A running count of records is shown in elapsedLabel on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using IxneVio.Audit;

namespace AuditTaskRunner
{
	public partial class AuditTaskRunner : Form
	{
		public delegate void UpdateCallback();

		/// <summary>
		/// Web errors at the outer level are logged and the bag collected so far is returned; other
		/// exceptions, such as a failed final prompt, propagate to the caller.
		/// </summary>
		private async Task<ConcurrentBag<RowData>> GetFromRestAPI(string UserName, string Passwd, string operation, string fromDate, string endDate)
		{
			// Passed by ref to every Fetch call below, so rows from all blobs end up in this one
			// collection.
			ConcurrentBag<RowData> rowDatas = new ConcurrentBag<RowData>();
			try
			{
				var redirectUri = Valuestore.ManagementResourceUrl;
				// The authority is per tenant; the management resource URL serves both as the
				// token resource and as the API base host.
				AuthenticationContext _authContext = new AuthenticationContext("https://login.microsoftonline.com/" + Valuestore.TenantId);
				AuthenticationResult result = null;

				#region LoginMethods
				// Without MFA, up to three attempts run in order: password, prompt with Auto, then
				// a forced RefreshSession prompt, each only when the previous one left no access
				// token.
				if (!Valuestore.UseMFA)
				{
					try
					{
						UserPasswordCredential cred = new UserPasswordCredential(UserName, Passwd);
						// A failure here is caught and logged so that the interactive fallbacks
						// still run.
						result = _authContext.AcquireTokenAsync(redirectUri, Valuestore.ApplicationId, cred).Result; // this is the login info which is used in the API fetching.
					}
					catch (Exception e)
					{
						ActiveErrorLogWriter.WriteToLog(logSource, "feedinfo - userloginfails", e.Message);
						ActiveErrorLogWriter.WriteToLog(logSource, "feedinfo - userloginfails", e.InnerException != null ? e.InnerException.Message : "");
					}
					try
					{

						// Example: if the password grant throws, result stays null and the Auto
						// prompt is tried next.
						if (result == null || string.IsNullOrEmpty(result.AccessToken))
						{
							result = _authContext.AcquireTokenAsync(redirectUri, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl), new PlatformParameters(PromptBehavior.Auto)).Result;
						}
					}
					catch (Exception e)
					{
						ActiveErrorLogWriter.WriteToLog(logSource, "feedinfo - autofails", e.Message);
						ActiveErrorLogWriter.WriteToLog(logSource, "feedinfo - autofails", e.InnerException != null ? e.InnerException.Message : "");
					}
					// This last attempt has no try, so if it fails the exception leaves the
					// method.
					if (result == null || string.IsNullOrEmpty(result.AccessToken))
					{
						result = _authContext.AcquireTokenAsync(redirectUri, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl), new PlatformParameters(PromptBehavior.RefreshSession)).Result;
					}
				}
				else
				{
					// With MFA the password step is skipped and the user is always prompted for a
					// fresh session.
					result = _authContext.AcquireTokenAsync(redirectUri, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl), new PlatformParameters(PromptBehavior.RefreshSession)).Result;
				}
				#endregion

				#region get restapi
				// The query values are appended as given, without escaping; the response is a JSON
				// array of entries, each carrying a contentUri.
				HttpWebRequest requestImg = (WebRequest.Create(Valuestore.ManagementResourceUrl + "/api/v1.0/" + Valuestore.TenantId + "/activity/feed/subscriptions/content?contentType=" + operation + "&startTime=" + fromDate + "&endTime=" + endDate) as HttpWebRequest);
				requestImg.Headers.Add("Authorization", "Bearer " + result.AccessToken);
				requestImg.ContentType = "application/json";
				requestImg.Method = "GET";
				// Each response is closed once read, so its connection goes back to the pool for
				// the other hours.
				string resultImg;
				using (var responseImg = (HttpWebResponse)requestImg.GetResponse())
					resultImg = new StreamReader(responseImg.GetResponseStream()).ReadToEnd();
				JArray subscriptions = JArray.Parse(resultImg);
				DateTime dtr = DateTime.Now;
				reportEndText = "Total Notifications: " + subscriptions.Count + " === Start Time: " + dtr;

				// Each blob is fetched with the same token; a WebException on one blob is handled
				// below and the loop goes on to the next.
				for (var i = 0; i < subscriptions.Count; i++)
				{
					try
					{
						WebRequest request = WebRequest.Create(subscriptions[i]["contentUri"].ToString());
						request.Headers.Add("Authorization", "Bearer " + result.AccessToken);
						request.ContentType = "application/json";
						request.Method = "GET";
						string responseResult;
						using (var response = (HttpWebResponse)request.GetResponse())
							responseResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
						JArray auditSubscriptions = JArray.Parse(responseResult);
						outputFile = "Total Audit Log Events: " + auditSubscriptions.Count;
						AuditAllColumns auditAllColumns = new AuditAllColumns();
						foreach (var auditSubscription in auditSubscriptions)
						{
							try
							{
								// pendingCount is passed before it is incremented, so the first
								// record here sees the value the field held on entry.
								auditAllColumns.Fetch((JObject)auditSubscription, ref rowDatas, pendingCount, fromDate, endDate);
								pendingCount++;
								// Controls may only be touched on the UI thread; from another
								// thread Invoke waits until UpdateTotalLabel has run there.
								if (InvokeRequired)
								{
									Invoke(new MethodInvoker(UpdateTotalLabel));
								}
								else
								{
									try
									{
										elapsedLabel.Text = string.Format("Total number of events processed: {0}", pendingCount);
									}
									catch (Exception ex)
									{
										ActiveErrorLogWriter.WriteToLog(logSource, "ExecuteCmdlet", ex.Message);
										ActiveErrorLogWriter.WriteToLog(logSource, "ExecuteCmdlet", new object[]
										{
											ex.Message,
											ex.InnerException != null ? ex.InnerException.Message : ""
										});
									}
								}
							}
							catch (Exception ex)
							{
								// A record that fails is logged and skipped, and the rest of the
								// blob is still processed.
								ActiveErrorLogWriter.WriteToLog(logSource, "Feedinformation", ex.Message);
								ActiveErrorLogWriter.WriteToLog(logSource, "Feedinformation", ex.InnerException != null ? ex.InnerException.Message : "");
							}
						}
					}
					catch (WebException webException)
					{
						// Logs the exception message only when the server sent a response.
						if (webException.Response != null)
						{
							using (WebResponse response = webException.Response)
							{
								using (StreamReader sr = new StreamReader(response.GetResponseStream()))
								{
									string message = sr.ReadToEnd();
									ActiveErrorLogWriter.WriteToLog(logSource, "Feedinformation", webException.Message);
								}
							}
						}
					}
				}



				#endregion
			}
			catch (WebException webException)
			{
				// Catches failures of the listing request and is logged whether or not a response
				// came back.
				if (webException.Response != null)
				{
					using (WebResponse response = webException.Response)
					{
						using (StreamReader sr = new StreamReader(response.GetResponseStream()))
						{
							string message = sr.ReadToEnd();
							ActiveErrorLogWriter.WriteToLog(logSource, "Feedinformation", webException.Message);
						}
					}
				}
				else
				{
					ActiveErrorLogWriter.WriteToLog(logSource, "Feedinformation", webException.Message);
				}
			}
			return rowDatas;
		}
	}
}
