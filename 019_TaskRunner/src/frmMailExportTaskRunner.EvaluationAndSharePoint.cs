/*
 * Checks the product licence at form load, copies the licence level, evaluation state and
 * per-module limits into static globals, and lets the export start only when that check passes.
 * The other methods serve SharePoint Online and OneDrive work for the task runner form: collecting
 * files shared from users' personal sites, resolving a user's personal site URL, obtaining
 * authentication cookies, changing site-collection admins, and exporting a document library to
 * disk with recursion into folders. The paged reads pass ListItemCollectionPosition from one page
 * to the next and stop when the server returns null. The SharePoint methods log failures through
 * the shared error log and carry on, so callers get empty or partial results rather than
 * exceptions.
 */
using MailSuite.Support;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;
using System.Collections.ObjectModel;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Online.SharePoint.TenantManagement;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Threading.Tasks;


namespace TaskRunner
{
	public partial class frmMailExportTaskRunner : System.Windows.Forms.Form
	{
		/// <summary>
		/// Description:		This method is used to check the whether the aplication is evaluation (or) registered.
		/// </summary> 
		public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
		{
			// Starts true and turns false when the evaluation has expired, the licence level is
			// invalid, or the licence setup throws; OnFormLoad closes the form on false.
			bool rtblnContinue = true;

			try
			{
				ZalvaVik.Fennodex_LicEvaluation objLicense = new ZalvaVik.Fennodex_LicEvaluation();

				// The licence object is pointed at a fixed product folder under the machine-wide
				// common application data location rather than a per-user one.
				string strAppPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					"Pelvera", "Pelvera Office 365 Management Suite", "6x");

				short intRetstatus;
				string strErrLogPath = getLogFOlder();
				try
				{
					// Any exception from the licence calls inside this block is caught below,
					// which warns the user and refuses the run.
					if (objLicense != null)
					{
						objLicense.SetAppPath(strAppPath);
						objLicense.ProductLongName = "Pelvera Office 365 Management Suite";
						objLicense.ProductShortName = "Office 365 Suite";
						objLicense.ProductVersion = "6.3";
						objLicense.ModuleName = strModuleName;
						objLicense.ModuleVersion = strModuleVersion;
						string startupPath = getLogFOlder();
						objLicense.ProductLogFilePath = string.Format(@"{0}\Log\Pelvera Office 365 Management Suite ErrorLog.txt", startupPath);
						objLicense.SetCopyrightString("Copyright © 2015-2019 Pelvera Software Systems Private Limited. All Rights Reserved.");
						bool blnIsCorp = false;
						objLicense.SetProductTitle("Pelvera Office 365 Management Suite", ref blnIsCorp);
						// Registration writes the returned level to both global stores only when
						// it is non-zero; a zero return leaves whatever level those globals
						// already held.
						if (blnRegisterProduct)
						{
							intRetstatus = (short)objLicense.RegisterProduct();
							if (intRetstatus != 0)
							{
								SPProduct.gFennodexEvalType = (SPProduct.FENNODEXEvalType)intRetstatus;
								MailSuite.Support.Valuestore.gFennodexEvalType = (MailSuite.Support.Valuestore.FENNODEXEvalType)intRetstatus;
							}
						}
						else
						{
							// Evaluation mode queries the level with 1 as the status argument and
							// stores it in each of the two global stores.
							intRetstatus = 1;
							SPProduct.gFennodexEvalType = objLicense.Evaluation("Office 365 Suite", "6.3", intRetstatus);
							MailSuite.Support.Valuestore.gFennodexEvalType = objLicense.Evaluation("Office 365 Suite", "6.3", intRetstatus);
						}

						try
						{
							// Only the module named by strModuleName gets its limits read; the
							// comparisons are exact and case-sensitive, so an unrecognised name
							// leaves every limit untouched, and any failure to read or parse a
							// limit sets that module's limits to 0.
							if (strModuleName == "Exchange Reports")
							{
								try
								{
									MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(objLicense.LicenseLimit["records"]);
								}
								catch
								{
									MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
								}
							}
							if (strModuleName == "SharePoint Reports")
							{
								try
								{
									MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(objLicense.LicenseLimit["records"]);

								}
								catch
								{
									MailSuite.Support.Valuestore.SPEvalLimit = 0;
								}
							}
							if (strModuleName == "Audit and Compliance Reports")
							{
								try
								{
									MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(objLicense.LicenseLimit["records"]);
								}
								catch
								{
									MailSuite.Support.Valuestore.AuditEvalLimit = 0;
								}
							}

							if (strModuleName == "Microsoft Teams Reports")
							{
								try
								{
									MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(objLicense.LicenseLimit["records"]);
								}
								catch
								{
									MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
								}
							}
							// The three export limits share one try block, so if any of them
							// fails, all three are reset to 0 even when earlier ones had already
							// been read.
							if (strModuleName == "Office 365 Export")
							{
								try
								{
									MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(objLicense.LicenseLimit["mailboxes"]);
									MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(objLicense.LicenseLimit["public folders"]);
									MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(objLicense.LicenseLimit["subfolders"]);
								}
								catch
								{
									MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
									MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
									MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
								}
							}
							// The five manager limits share one try block as well, so one missing
							// or non-numeric value zeroes all five.
							if (strModuleName == "Office 365 Manager")
							{
								try
								{
									MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(objLicense.LicenseLimit["mailboxes"]);
									MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(objLicense.LicenseLimit["admin roles"]);
									MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(objLicense.LicenseLimit["groups"]);
									MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(objLicense.LicenseLimit["records"]);
									MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(objLicense.LicenseLimit["user accounts"]);
								}
								catch
								{
									MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
									MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
									MailSuite.Support.Valuestore.MgrGroupLimit = 0;
									MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
									MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
								}

							}

						}
						catch
						{

						}

						// Licence details are copied to the static globals whatever the level,
						// before objLicense is released.
						SPProduct.gstrLicenseType = objLicense.LicenseType;
						MailSuite.Support.Valuestore.gstrLicenseType = objLicense.LicenseType;
						SPProduct.gstrLicenseDisplayName = objLicense.LicenseDisplayName;
						SPProduct.gstrLicenseDescription = objLicense.LicenseDescription;
						SPProduct.gstrCustomerName = objLicense.CustomerName;
						SPProduct.gblnEvalExpired = objLicense.IsEvalPeriodExpired;
						// An expired evaluation refuses the run here; the switch below still fills
						// in the period and messages used for display.
						if (SPProduct.gblnEvalExpired)
						{
							rtblnContinue = false;
						}

						// Invalid forces expiry and refusal; ZERO and TWO record the total period
						// and, while not expired, the current day; ZERO also builds the evaluation
						// text, so a 30-day period gives "This is a 30-day evaluation version of
						// ..."; FOUR marks corporate. Levels not listed fall through unchanged.
						switch (SPProduct.gFennodexEvalType)
						{
							case SPProduct.FENNODEXEvalType.ETLevelInvalid:
								SPProduct.giMaxEvalDays = objLicense.GetTotalPeriod();
								SPProduct.gblnEvalExpired = true;
								rtblnContinue = false;
								break;
							case SPProduct.FENNODEXEvalType.ETLevelZERO:
								SPProduct.giMaxEvalDays = objLicense.GetTotalPeriod();
								if (!SPProduct.gblnEvalExpired)
								{
									SPProduct.giNthEvalDay = objLicense.GetNthDay();
								}
								SPProduct.gStr_EvalMesg = "This is a " + SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
								SPProduct.GStr_EvalExpMesg = SPProduct.gStr_EvalMesg + " ";

								break;
							case SPProduct.FENNODEXEvalType.ETLevelTWO:
								SPProduct.giMaxEvalDays = objLicense.GetTotalPeriod();
								if (!SPProduct.gblnEvalExpired)
								{
									SPProduct.giNthEvalDay = objLicense.GetNthDay();
								}

								break;
							case SPProduct.FENNODEXEvalType.ETLevelFOUR:
								SPProduct.GB_IsCorporate = true;
								break;
							case SPProduct.FENNODEXEvalType.ETLevelFIVE:
								SPProduct.GB_FullVersion = true;
								break;
						}
						objLicense = null;

						// This assignment overrides the switch: FOUR, TWO, THREE and FIVE count as
						// full version, while ZERO, invalid and any other level end as false.
						if (SPProduct.gFennodexEvalType == SPProduct.FENNODEXEvalType.ETLevelFOUR || SPProduct.gFennodexEvalType == SPProduct.FENNODEXEvalType.ETLevelTWO ||
							SPProduct.gFennodexEvalType == SPProduct.FENNODEXEvalType.ETLevelTHREE || SPProduct.gFennodexEvalType == SPProduct.FENNODEXEvalType.ETLevelFIVE)
						{
							SPProduct.GB_FullVersion = true;
						}
						else
						{
							SPProduct.GB_FullVersion = false;
						}
					}
				}
				catch (Exception)
				{
					// A licence failure is shown to the user and refuses the run.
					MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					if (objLicense != null) { objLicense = null; }
					rtblnContinue = false;
				}
			}
			catch (Exception ex)
			{
				// Only failures before the inner try reach here, such as building the licence
				// object or the paths; they are logged and the method returns the unchanged true.
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckEval", ex.Message);
			}

			return rtblnContinue;
		}

		/// <summary>
		/// Description:		This method is used to check proxy status.
		/// </summary>
		private bool HasSystemProxy()
		{
			// Returns true only when the default proxy has a non-empty absolute address; when
			// Address is null, the dereference throws and the catch reports false.
			bool blnStatus = false;
			try
			{
				WebProxy wp = System.Net.WebProxy.GetDefaultProxy();
				if ((wp.Address.AbsoluteUri) != String.Empty)
				{
					blnStatus = true;
				}
			}
			catch (Exception)
			{
				blnStatus = false;
			}
			return blnStatus;
		}

		/// <summary>
		/// Description:		This method is used to get the OneDrive/MySite Collection for All Users
		/// </summary>
		private async Task RunAsyncTask()
		{
			// For every site user, items in the strListTitle list whose SharedWithUsers field
			// contains that user's login and whose path lies under that user's personal site are
			// deduplicated through strOneDriveList and appended as records to
			// lstOneDriveCollection.
			ClientContext context = null;
			string SiteCollectionAdmin = string.Empty;
			try
			{
				context = this.GetAdminSiteContext();

				UserProfileService.PeopleManager objPeopleManager = new UserProfileService.PeopleManager(context);
				UserProfileService.PropertyData objProperty;

				// With no admin context nothing is collected and both shared lists keep their
				// current contents.
				if (context != null)
				{
					// The signed-in account's email comes from its own profile and is used for the
					// PersonalSpace property lookup.
					UserProfileService.UserProfile objPerson = objPeopleManager.GetMyProperties();
					objPerson.Load();
					context.ExecuteQuery();
					SiteCollectionAdmin = objPerson.Email;

					objProperty = objPeopleManager.GetUserProfilePropertyFor(SiteCollectionAdmin, "PersonalSpace");
					context.ExecuteQuery();
					string strUrl = context.Url.Substring(0, context.Url.ToLower().IndexOf(".com/"));
					if (strUrl.Contains("-my.sharepoint") || strUrl.Contains("-admin.sharepoint"))
					{
						strUrl = strUrl.Replace("-admin.sharepoint", "-my.sharepoint");
						strUrl = strUrl + ".com/personal/";
					}
					else
					{
						strUrl = context.Url.Substring(0, context.Url.ToLower().IndexOf("/sites/"));
						strUrl = $"{strUrl}/personal/";
					}

					// Site user info items are loaded with display names and field values,
					// retrying up to 5 times with the shared retry delay.
					var lstuserCollection = context.Web.SiteUserInfoList.GetItems(new CamlQuery());
					context.Load(lstuserCollection, e => e.Include(usercoll => usercoll.DisplayName, usercoll => usercoll.FieldValues));
					context.ExecuteQueryWithIncrementalRetry(5, MailSuite.Support.Common.gintRetryDelay,"SPO reports");
					var Userlist = lstuserCollection.ToList();

					var list = context.Web.Lists.GetByTitle("User Information List");
					var query = new CamlQuery();
					query.ViewXml = "<View><Query><Where><Contains><FieldRef Name='Title'/><Value Type='Text'>i:0</Value></Contains></Where></Query></View>";

					var camlQueryWithPaging = new CamlQuery() { ViewXml = @query.ViewXml };
					// An empty ListItemCollectionPosition requests the first page; each pass
					// stores the server's next position, and the loop ends when it comes back
					// null.
					camlQueryWithPaging.ListItemCollectionPosition = new ListItemCollectionPosition();

					// targetList is the list named by the strListTitle field and is searched once
					// for each user found.
					var targetList = context.Web.Lists.GetByTitle(strListTitle);
					// Read all personal site user information to variable
					do
					{

						ListItemCollection usersListItems = list.GetItems(camlQueryWithPaging);
						context.Load(usersListItems);
						context.ExecuteQueryWithIncrementalRetry(5, MailSuite.Support.Common.gintRetryDelay,"SPO reports");
						camlQueryWithPaging.ListItemCollectionPosition = usersListItems.ListItemCollectionPosition;



						foreach (var result in usersListItems)
						{
							// Entries without a Title are skipped; each remaining entry's ID is
							// resolved to a site user, and an error for one user is logged under
							// GetSPLogin without stopping the scan.
							if (result["Title"] != null)
							{
								try
								{
									Microsoft.SharePoint.Client.User SPUser;
									SPUser = context.Web.SiteUsers.GetById(Convert.ToInt32(result["ID"]));
									context.Load(SPUser);
									context.ExecuteQueryWithIncrementalRetry(5, MailSuite.Support.Common.gintRetryDelay,"SPO reports");

									// Users without an email are skipped.
									if (SPUser.Email != null)
									{
										ListItemCollection collListItem;
										var querylist = new CamlQuery();
										// SecurityElement.Escape turns XML-special characters in
										// the login into entities so the CAML stays well-formed.
										querylist.ViewXml = "<View><Query><Where><Contains><FieldRef Name='SharedWithUsers'/><Value Type='UserMulti'>"+ SecurityElement.Escape(SPUser.LoginName) + "</Value></Contains></Where></Query></View>";

										var camlQueryWithPaginglist = new CamlQuery() { ViewXml = @querylist.ViewXml };
										camlQueryWithPaginglist.ListItemCollectionPosition = new ListItemCollectionPosition();

										do
										{
											collListItem = targetList.GetItems(camlQueryWithPaginglist);

											context.Load(collListItem);
											context.ExecuteQueryWithIncrementalRetry(5, MailSuite.Support.Common.gintRetryDelay,"SPO reports");
											camlQueryWithPaginglist.ListItemCollectionPosition = collListItem.ListItemCollectionPosition;

									foreach (ListItem oListItem in collListItem)
											{
												try
												{
													object objSharedTo = oListItem["FileRef"];
													if (objSharedTo != null)
													{
														try
														{
															string strFileRef = objSharedTo.ToString();

															string strIdentifyExchg = context.Url.Substring(context.Url.ToLower().LastIndexOf(@"/"));
															string strspLibName = String.Format("/personal/{0}{1}", SPUser.LoginName.Substring(SPUser.LoginName.LastIndexOf(@"\") + 1).Replace("@", "_").Replace(".", "_"), strIdentifyExchg.ToLower());
															strFileRef = strFileRef.ToLower().Replace(strspLibName, strUrl + SPUser.LoginName.Substring(SPUser.LoginName.LastIndexOf(@"\") + 1).Replace("@", "_").Replace(".", "_"));
															// strOneDriveList holds paths already reported, so a
															// file found for several users is recorded once;
															// only files under the user's own personal-site URL
															// go on.
															if (!strOneDriveList.Contains(strFileRef))
															{
																if (strFileRef.Contains(strUrl + SPUser.LoginName.Substring(SPUser.LoginName.LastIndexOf(@"\") + 1).Replace("@", "_").Replace(".", "_")))
																{
																	// FindSPDocument is given the file's parent folder
																	// path, everything before its last "/".
																	bool isDocument = FindSPDocument(context, strFileRef.Substring(0, strFileRef.LastIndexOf("/")));
																	if (isDocument == true)
																	{
																		UserProfileService.UserProfile objProfile;
																		objProfile = objPeopleManager.GetPropertiesFor(SPUser);
																		context.Load(objProfile);
																		context.ExecuteQuery();

																		string sharedTo = objProfile.Email;
																		// A backslash-qualified email is cut to the part
																		// after the last backslash before the second profile
																		// lookup.
																		if (sharedTo.Contains(@"\"))
																		{
																			sharedTo = sharedTo.Substring(sharedTo.LastIndexOf(@"\") + 1);
																		}
																		UserProfileService.UserProfile objProfilePerson;
																		objProfilePerson = objPeopleManager.GetPropertiesFor(sharedTo);
																		context.Load(objProfilePerson);
																		context.ExecuteQuery();

																		string DisplayName = objProfilePerson.DisplayName;
																		string UserID = objProfilePerson.AccountName;

																		// The path is kept for deduplication, and the record
																		// joins path, sharedTo, the user's email and the
																		// profile display name with the "*;" separator; both
																		// lists are fields read elsewhere in the form.
																		strOneDriveList.Add(strFileRef);
																		lstOneDriveCollection.Add(strFileRef + "*;" + sharedTo + "*;" + SPUser.Email + "*;" + DisplayName + "*;" + DisplayName);
																	}

																}
															}
														}
														catch (Exception ex)
														{
															Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExchgSharedItems", ex.Message);
														}
													}
												}
												catch (Exception ex)
												{
													Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ListitemCollectionforSPFile - " + result, ex.Message);
												}
											}

									} while (camlQueryWithPaginglist.ListItemCollectionPosition != null);
								}
								}
								catch (Exception ex)
								{
									Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSPLogin - " + result, ex.Message);
								}

							}
						}
					} while (camlQueryWithPaging.ListItemCollectionPosition != null);


				}

			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersPersonalSite", ex.Message);
			}
		}

		/// <summary>
		/// Description:		This method is used to get the singlt user personal site path
		/// </summary>
		private string GetPersonalSiteUrl(ClientContext clientContext, string useremailAddr, string SPUserLoginName = "")
		{
			// Returns the PersonalUrl profile property, or an empty string when the lookup fails.
			// Without a login, EnsureUser resolves the email to a SharePoint user first; if that
			// also fails, a login is built from the email in a fixed format, so the profile lookup
			// still runs.
			string returnvalue = string.Empty;
			try
			{
				if (string.IsNullOrEmpty(SPUserLoginName))
				{
					try
					{
						Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlforUsers - UserEmailAddr - ", useremailAddr);
						Microsoft.SharePoint.Client.User user = clientContext.Web.EnsureUser(useremailAddr);
						clientContext.Load(user);
						// Retries up to 5 times with a delay argument of 500.
						MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(clientContext,5, 500,"TaskRunner-GetPersonalSiteUrlforUsers");
						SPUserLoginName = user.LoginName;
						Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlforUsers - SPUserLoginName - ", "Executed");
						Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlforUsers - SPUserLoginName - ", SPUserLoginName);
					}
					catch (Exception ex)
					{
						Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlForUsers - not found", ex.Message);
					}
				}

				try
				{
					if (string.IsNullOrEmpty(SPUserLoginName))
					{
						SPUserLoginName = string.Format("i:0#.f|membership|{0}", useremailAddr);
						Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlForUsers - login framed", SPUserLoginName);
					}
				}
				catch (Exception ex)
				{
					Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlForUsers - login framed", ex.Message);
				}

				PeopleManager peoplemanager = new PeopleManager(clientContext);
				PersonProperties userProperty = peoplemanager.GetPropertiesFor(SPUserLoginName);
				// Only Email, DisplayName and PersonalUrl are requested; PersonalUrl is the value
				// returned.
				clientContext.Load(userProperty, userName => userName.Email, userName => userName.DisplayName, userName => userName.PersonalUrl);
				MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(clientContext, 5, 500, "TaskRunner-GetPersonalSiteUrlforUsers");
				returnvalue = userProperty.PersonalUrl;
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlforUsers - Personal Site Url - ", "Executed");
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlforUsers - Personal Site Url - ", returnvalue);


			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPersonalSiteUrlForUsers", ex.Message);
			}

			return returnvalue;
		}

		/// <summary>
		/// Description:		This method is used to get the Cookies for specific site
		/// </summary>
		private static CookieCollection AuthenticateClaims(string signInUrl, string url, System.Windows.Forms.Form mainForm, bool isModern)
		{
			// Shows the sign-in window for signInUrl and url, owned by mainForm when one is given,
			// and stores the returned cookies and cookie string in the static Cookies and
			// DefaultText fields, which each later call overwrites; the helper is disposed when
			// the block ends.
			using (ClaimsWebAuth claimsWebAuth = new ClaimsWebAuth(signInUrl, url))
			{
				if (mainForm == null)
				{
					Cookies = claimsWebAuth.Show(isModern);
				}
				else
				{
					Cookies = claimsWebAuth.Show(mainForm, isModern);
				}
				DefaultText = claimsWebAuth.CookieString;
			}
			return Cookies;
		}

		/// <summary>
		/// Description:		This method is used to get the Cookies for specific site
		/// </summary>
		private static CookieCollection ExtractAuthCookies(string url)
		{
			// Uses the helper's cookie extraction for url and writes the same static Cookies and
			// DefaultText fields as AuthenticateClaims.
			using (ClaimsWebAuth claimsWebAuth = new ClaimsWebAuth())
			{
				Cookies = claimsWebAuth.ExtractAuthCookiesFromUrl(url);
				DefaultText = claimsWebAuth.CookieString;
			}
			return Cookies;
		}

		/// <summary>
		/// Description:		This method is used to set the site admin by the end user.
		/// </summary>
		private string SetSiteAdminAccessPermission(string targetSiteUrl, bool adminRole, string adminloginid, ClientContext context)
		{
			// Returns an empty string on success, "Not a valid Tenant Site" for hosts without
			// "-my.sharepoint.com", or the exception message on failure.
			string returnMessage = string.Empty;
			try
			{
				string strAdminSite = string.Empty;
				Uri siteUri = new Uri(targetSiteUrl);
				string strSiteProtocol = siteUri.GetLeftPart(UriPartial.Authority);

				if (strSiteProtocol.Contains("-my.sharepoint.com"))
				{
					strAdminSite = strSiteProtocol.Replace("-my.sharepoint.com", "-admin.sharepoint.com");

					// The tenant call runs on the caller's context, which needs tenant admin
					// rights; the using block disposes that context, so the caller cannot use it
					// afterwards.
					using (ClientContext MyOneDriveSiteClientContext = context)
					{
						Tenant tenant = new Tenant(MyOneDriveSiteClientContext);
						// adminRole true adds adminloginid as a site collection admin of
						// targetSiteUrl; false removes it.
						tenant.SetSiteAdmin(targetSiteUrl, adminloginid, adminRole);
						MyOneDriveSiteClientContext.ExecuteQuery();
					}
				}
				else
				{
					returnMessage = "Not a valid Tenant Site";
				}
			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetSiteAdminAccessPermission", ex.Message);
				returnMessage = ex.Message;
			}

			return returnMessage;
		}

		/// <summary>
		/// Description:		This method is used to Export Library(Document) content with Metadata from OneDrive location
		/// </summary>
		private async Task ExportListItemsAsync(List lstName, ClientContext context, Microsoft.SharePoint.Client.Web iWeb, string Username, string FolderPath,
			string UserProgressdetail, List<string> lstSelectedFolder, bool folder = false, CamlQuery query = null)
		{
			try
			{
				// Downloads every file in lstName, page by page, recursing into each folder. With
				// folder false the passed query is replaced by an all-items query, so a top-level
				// call ignores any query given; recursive calls pass true so their folder scope is
				// kept.
				if (query == null)
					query = new CamlQuery();

				if (folder == false)
				{
					query = CamlQuery.CreateAllItemsQuery();
				}

				// The paged copy keeps the query's folder scope; starting from an empty position
				// requests page one.
				CamlQuery camlQueryWithPaging = new CamlQuery { ViewXml = @query.ViewXml, FolderServerRelativeUrl = query.FolderServerRelativeUrl };
				camlQueryWithPaging.ListItemCollectionPosition = new ListItemCollectionPosition();

				do
				{
					var oListItemsCollection = lstName.GetItems(camlQueryWithPaging);
					// FileSystemObjectType is loaded with the default properties so files and
					// folders can be told apart.
					context.Load(oListItemsCollection, eachItem => eachItem.IncludeWithDefaultProperties(item => item.FileSystemObjectType));
					await context.ExecuteQueryWithIncrementalRetryAsync(5, 500,"SPO Report");
					camlQueryWithPaging.ListItemCollectionPosition = oListItemsCollection.ListItemCollectionPosition;
					if (oListItemsCollection != null)
					{
						foreach (ListItem oListItem in oListItemsCollection)
						{
							try
							{
								if (oListItem.FileSystemObjectType == FileSystemObjectType.File)
								{
									try
									{


										// Progress is set for each file, with lstCount1.Count as
										// the total.
										await fObjpgrsbar.SetWorkAsync(lstCount1.Count, UserProgressdetail + "..., Exporting OneDrive Documents... ", "Initializing...");

										List<string> strFolderPath = new List<string>();
										string strCurrentFolder = string.Empty;

										string objFileName = oListItem.FieldValuesAsText["FileLeafRef"];
										string strFullPath = oListItem.FieldValuesAsText["FileRef"];

										#region Validation for Create Folder Location

										string exportFolderPath;
										// When every folder in lstMyFolderCollection is selected,
										// files go straight into FolderPath and strCurrentFolder
										// is FileRef's parent segment:
										// "/personal/u/Documents/a.txt" splits into 5 parts, so
										// index 3 gives "Documents"; a two-part path gives "".
										if (lstSelectedFolder.Count == lstMyFolderCollection.Count)
										{
											strFolderPath.AddRange(strFullPath.Split('/'));

											strCurrentFolder = strFolderPath.Count - 2 == 0 ? "" : strFolderPath[strFolderPath.Count - 2];
											exportFolderPath = FolderPath;
										}
										else
										{
											try
											{
												// With more than one folder selected the name is
												// empty and Path.Combine leaves FolderPath;
												// otherwise it is the first segment after the site
												// URL, so a remainder "/Reports/Q1/a.txt" is cut to
												// "/Reports/Q1" and yields "Reports". Any exception
												// in this branch falls back to FolderPath.
												string exportFolderName = lstSelectedFolder.Count > 1 ? "" : (strFullPath.Replace(context.Url.ToString(), "").Substring(0, strFullPath.Replace(context.Url.ToString(), "").LastIndexOf("/"))).Split('/')[1];
												var exportFolder = Directory.CreateDirectory(Path.Combine(FolderPath, exportFolderName));
												exportFolderPath = exportFolder.FullName;

												CreateExportDirectory(Path.Combine(FolderPath, strFolderPath[strFolderPath.Count - 2]));
												strFolderPath.AddRange(strFullPath.Split('/'));
												strCurrentFolder = strFolderPath[strFolderPath.Count - 2];
											}

											catch (Exception ex)
											{
												Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollection", ex.Message);
												exportFolderPath = FolderPath;
											}
										}
										#endregion

										// The target folder is created if missing, even when the
										// file is then skipped.
										if (!Directory.Exists(exportFolderPath))
										{
											Directory.CreateDirectory(exportFolderPath);
										}

										// When ValidateFilePath returns true the file is not
										// downloaded, and continue also bypasses the progress step
										// below.
										if (Common.ValidateFilePath(exportFolderPath, objFileName) == false)
										{

											DownloadListItemFile(context, iWeb, oListItem, lstName, exportFolderPath);
										}
										else
										{
											continue;
										}

										this.pgrsbar.Complete(1);
										// DoEvents pumps pending window messages so the form stays
										// responsive between files.
										System.Windows.Forms.Application.DoEvents();
									}
									catch (Exception ex)
									{
										// A failure on one file is logged with the user's address
										// and file name, and the loop moves to the next item.
										Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollection", this.userEmailAddr + "-" + oListItem.FieldValues["FileLeafRef"] + " - " + ex.Message);
										continue;
									}

								}
								else if (oListItem.FileSystemObjectType == FileSystemObjectType.Folder)
								{
									Folder subfolder = oListItem.Folder;
									try
									{
										// Sub-folder items are read ordered by Modified and scoped
										// by FolderServerRelativeUrl; the recursion passes the
										// same FolderPath and lstSelectedFolder, so the same
										// folder rules apply at every depth.
										CamlQuery querySubFolder = new CamlQuery
										{
											FolderServerRelativeUrl = subfolder.ServerRelativeUrl,
											ViewXml = @"<View><Query><OrderBy><FieldRef Name='Modified' /></OrderBy></Query></View>"
										};
										await ExportListItemsAsync(lstName, context, iWeb, Username, FolderPath, UserProgressdetail, lstSelectedFolder, true, querySubFolder);
									}
									catch (Exception ex)
									{
										Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollection - " + subfolder, ex.Message);
									}
								}
							}
							catch (Exception ex)
							{
								Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollection", ex.Message);
							}

						}
					}
				} while (camlQueryWithPaging.ListItemCollectionPosition != null);
			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollectionDocument", ex.Message);
			}
		}

		/// <summary>
		/// Description:		This method is used to export a single list item file into the export folder
		/// </summary>
		private void DownloadListItemFile(ClientContext context, Microsoft.SharePoint.Client.Web iWeb, ListItem listItem, List lstName, string exportFolderPath)
		{
			try
			{
				// Reloads the item by ID to get its File, downloads the content by FileRef through
				// OpenBinaryDirect, and writes it under the file's own name; File.Create replaces
				// an existing file of that name.
				string fileName = listItem.FieldValuesAsText["FileLeafRef"];
				string fileReference = listItem.FieldValuesAsText["FileRef"];
				ListItem oItem = lstName.GetItemById(listItem.Id.ToString());
				context.Load(oItem, listid => listid.File);
				context.ExecuteQuery();

				FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(context, fileReference);
				string targetFilePath = System.IO.Path.Combine(exportFolderPath, oItem.File.Name);

				try
				{
					using (var fileStream = System.IO.File.Create(targetFilePath))
					{
						// Wait blocks until the copy finishes, so the content is written before
						// the using block closes the file.
						fileInfo.Stream.CopyToAsync(fileStream).Wait();
					}
				}
				catch (Exception ex)
				{
					Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollection - " + oItem.File.Name, ex.Message);
				}
			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollection", ex.Message);
			}
		}

		/// <summary>
		/// Description:		This method is used to create the export folder when it does not exist
		/// </summary>
		private void CreateExportDirectory(string folderPath)
		{
			// Errors such as an invalid path or denied access are logged and swallowed, so callers
			// cannot tell whether the folder now exists.
			try
			{
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}
			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateExportDirectory - " + folderPath, ex.Message);
			}
		}

		/// <summary>
		/// The run ends at the licence check when it refuses; else the task's export starts on the worker.
		/// </summary>
		private void OnFormLoad(object sender, EventArgs e)
		{
			// The check runs in evaluation mode for the export module, which also sets the export
			// mailbox, public folder and subfolder limits before LoadTask runs.
			if (!CheckEval(false, "Office 365 Export", "6.0"))
			{
				Close();
				return;
			}
			TaskValueTextBox.Text = _TaskName;
			LoadTask();
			runStart = DateTime.Now;
			// startTime uses the invariant culture so its month/day/year 24-hour text does not
			// change with regional settings, while the label uses the local long formats.
			startTime = runStart.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			DateTimeLabel.Text = "Start Time : " + runStart.ToLongDateString() + " " + runStart.ToLongTimeString();
			ElapsedTimer.Start();
			ExportWorker.RunWorkerAsync();
		}

		protected override void Dispose(bool disposing)
		{
			// components is disposed only on an explicit Dispose call, not on the finalizer path,
			// following the standard disposing pattern.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}
