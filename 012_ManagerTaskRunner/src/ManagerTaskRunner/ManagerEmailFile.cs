/*
 * Builds report files from DataTables, optionally packs them into a zip package, and mails them
 * over SMTP, returning whether delivery succeeded. The export methods choose an output folder from
 * a settings.xml file or a shared documents folder. They hand the table to a CSV, XLSX or HTML
 * writer, then call one of three send methods with the file path and a matching .zip path. The
 * send methods build a message with plain and HTML views, attach either the zip or the raw files,
 * fetch credentials through the static Valuestore.EmailUserName, and report errors through a ref
 * status string. Zipping depends on the zipRootFolder field, which each zip method sets before
 * walking files so that entry names come out relative, and generated files are deleted only after
 * a successful send.
 */
using MailSuite.Support;
using System;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Security;
using System.Security.Authentication;
using System.Linq;
using System.Text.RegularExpressions;
using ExceptionUL = Pelvera.Office.Application.Logging.ErrorLog;
using SPOnlineReporter;
using Microsoft.SharePoint;
using System.Xml.Linq;
using Pelvera.ReportServices;

namespace ManagerTaskRunner
{
	/// <summary>
	/// Keeps no state apart from the log label and zipRootFolder, so one instance can serve several
	/// exports as long as its zip calls do not overlap.
	/// </summary>
	public class ManagerEmailFile
	{
		/// <summary>
		/// Source label passed as the first argument of most log entries written by this class.
		/// </summary>
		private string moduleName = "ManagerEmailFile";
		/// <summary>
		/// Sends one report to a semicolon-separated recipient list and returns true only if
		/// SmtpClient.Send completed. ReportStatus is overwritten in the finally block on every
		/// path: empty after success, otherwise the collected error text. No exception escapes.
		/// Failures while building the message, zipping or attaching fall to the outer catch, and
		/// send failures fall to the inner handlers.
		/// </summary>
		public bool SendEmail(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
		{
			string serverName = string.Empty;
			bool sent = false;
			bool zipped = false;
			char addrSeparator = ';';
			string errorMessage = string.Empty;
			try
			{
				string footerHtml = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.suite-vendor.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.suite-vendor.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
				string footerText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.suite-vendor.example for updates and more products.";
				zipped = false;
				// An empty server name becomes the literal host name "Default", which SmtpClient
				// then uses as given.
				if (string.IsNullOrEmpty(smtpServerName))
				{
					smtpServerName = "Default";
				}
				serverName = smtpServerName;
				if (!string.IsNullOrEmpty(serverName))
				{
					MailMessage mailMessage = new MailMessage();
					// Without a display name, the sender address is also used as its own display
					// name. An address that MailAddress cannot parse throws here and ends in the
					// outer catch.
					if (!string.IsNullOrEmpty(SenderDisplayName))
					{
						mailMessage.From = new MailAddress(sender, SenderDisplayName);
					}
					else
					{
						mailMessage.From = new MailAddress(sender, sender);
					}
					foreach (string recipient in recipients.Split(new char[1]
					{
						addrSeparator
					}))
					{
						if (!string.IsNullOrEmpty(recipient))
						{
							mailMessage.To.Add(recipient);
						}
					}
					mailMessage.Subject = subject;
					// The body travels in two views. The plain view gets the text footer appended;
					// the HTML view has every Environment.NewLine replaced with <br /> and gets
					// the HTML footer. Body also holds the bare text, but clients that read
					// alternate views display those instead.
					AlternateView plainView = AlternateView.CreateAlternateViewFromString(body + footerText, null, "text/plain");
					AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + footerHtml, null, "text/html");
					mailMessage.AlternateViews.Add(plainView);
					mailMessage.AlternateViews.Add(htmlView);
					mailMessage.Body = body;
					// When zipping is requested and ZipFilesAndFolders returns true, the zip at
					// ZipfilePathName is attached. Otherwise the raw file at attachmentPath is
					// attached, so a failed zip still sends the report uncompressed.
					if (IsZipNeeded)
					{
						zipped = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
					}
					Attachment attachment = null;
					// The Attachment constructor opens the file. A report file that its writer
					// failed to create therefore throws here, and the outer catch records the
					// message instead of the SMTP handlers.
					attachment = ((!zipped) ? new Attachment(attachmentPath) : new Attachment(ZipfilePathName));
					mailMessage.Attachments.Add(attachment);
					try
					{
						// Valuestore.EmailUserName is static state shared across the program. When
						// it is empty, it is filled from the stored SMTP settings, and later sends
						// reuse the cached name. The server and from address read in the same call
						// are discarded.
						if (string.IsNullOrEmpty(Valuestore.EmailUserName))
						{
							string storedFromAddress = string.Empty;
							string storedSmtpServer = string.Empty;
							string storedUserName = string.Empty;
							if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName))
							{
								Valuestore.EmailUserName = storedUserName;
							}
						}
						// A new client is built for each send, so the port and SSL choices below
						// never carry over between calls.
						SmtpClient smtpClient = new SmtpClient(serverName);
						smtpClient.UseDefaultCredentials = false;
						// Authenticated mode: the stored credential for the user name is copied
						// into a fresh NetworkCredential and the port is forced to 587. With no
						// user name, no credentials are set and the client keeps its default port.
						if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
						{
							NetworkCredential networkCredential = (NetworkCredential)new ProfileManager().GetNetworkCredential(Valuestore.EmailUserName);
							smtpClient.Credentials = new NetworkCredential(networkCredential.UserName, networkCredential.Password);
							smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
							smtpClient.Port = 587;
						}
						// SSL is always requested. An AuthenticationException from the TLS
						// handshake is retried once on port 25, but only for the unauthenticated
						// client. With credentials set it is rethrown, and because it is not an
						// SmtpException it ends in the general catch below, which adds its message
						// to the status.
						try
						{
							smtpClient.EnableSsl = true;
							smtpClient.Send(mailMessage);
						}
						catch (AuthenticationException)
						{
							if (smtpClient.Credentials != null) throw;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "Port 25 set for mailing");
							smtpClient.Port = 25;
							smtpClient.EnableSsl = true;
							smtpClient.Send(mailMessage);
						}
						// Reached only after one Send call returned. Disposing the attachment
						// releases the handle on the report or zip before ExporttoLocal tries to
						// delete those files.
						sent = true;
						smtpClient = null;
						attachment.Dispose();
						mailMessage.Attachments.Clear();
					}
					catch (SmtpFailedRecipientsException ex)
					{
						sent = false;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex.Message);
						errorMessage = "Failed to deliver message to following recipients.";
						// Each inner exception adds one line. With two rejected addresses, the
						// status becomes the header line followed by those two addresses, one per
						// line.
						for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
							errorMessage = errorMessage + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
						}
					}
					catch (SmtpException ex2)
					{
						sent = false;
						errorMessage += ex2.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex2.Message);
					}
					catch (Exception ex3)
					{
						sent = false;
						errorMessage += ex3.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex3.Message);
					}
				}
				else
				{
					errorMessage += "SMTP Server name is not set.";
					ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "SMTP Server name is not set.");
					sent = false;
				}
			}
			catch (Exception ex4)
			{
				sent = false;
				errorMessage += ex4.Message;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", errorMessage);
			}
			finally
			{
				// Runs on every path, so the caller's status string is always replaced and never
				// keeps its earlier value.
				ReportStatus = errorMessage;
			}
			return sent;
		}

		/// <summary>
		/// Base folder shared by the zip methods and AddFilesAndFolder. Each zip method sets it
		/// before adding an item, and entry names are the full path with this prefix and one
		/// separator character cut off.
		/// </summary>
		private string zipRootFolder = string.Empty;
		/// <summary>
		/// Packs every ';'-separated file or folder in itemToZip into a fresh package at
		/// zipFilePath and returns true once the package is flushed and closed. Items that are
		/// neither an existing folder nor an existing file are skipped silently, so a list with no
		/// valid items still returns true with an empty package. Any exception is logged, the
		/// package is closed, and false is returned.
		/// </summary>
		public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
		{
			Package package = null;
			try
			{
				bool zipped = false;
				// An existing zip is deleted first so the package starts empty. If deletion fails,
				// the error is only logged, and OpenOrCreate reopens the old package, where parts
				// with matching names are then replaced. An empty zipFilePath skips this step and
				// makes Package.Open throw, which returns false.
				if (!string.IsNullOrEmpty(zipFilePath))
				{
					try
					{
						if (File.Exists(zipFilePath))
						{
							File.Delete(zipFilePath);
						}
					}
					catch (Exception ex)
					{
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex.Message);
					}
				}
				package = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				// Splitting "a.csv;" yields a trailing empty item, which fails both existence
				// checks and is skipped.
				string[] items = itemToZip.Split(new char[1]
				{
					';'
				});
				foreach (string item in items)
				{
					// For a folder, the folder itself becomes the root, so its name is not part of
					// any entry. For C:\R holding a.csv and sub\b.csv, the entry paths are a.csv
					// and sub\b.csv.
					if (Directory.Exists(item))
					{
						zipRootFolder = item;

						AddFilesAndFolder(item, package);
					}
					else if (File.Exists(item))
					{
						FileInfo fileInfo = new FileInfo(item);
						zipRootFolder = fileInfo.Directory.FullName;
						AddFilesAndFolder(item, package);
					}
				}
				// The zip file on disk is complete only after Flush and Close, which must happen
				// before the send methods open it as an attachment.
				zipped = true;
				package.Flush();
				package.Close();
				package = null;
				return zipped;
			}
			catch (Exception ex2)
			{
				bool result = false;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex2.Message);
				try { if (package != null) package.Close(); } catch { }
				return result;
			}
		}

		/// <summary>
		/// Performs the same packing as ZipFilesAndFolders but takes up to two items. The second
		/// item is joined with ';' only when it is non-empty, so a single report adds no blank
		/// item. Errors are logged under the ZipFilesAndFolders label.
		/// </summary>
		public bool DashboardZipFilesAndFolders(string itemToZip1, string itemToZip2, string zipFilePath)
		{
			Package package = null;
			char addrSeparator = ';';
			string itemsToZip = string.Empty;
			if (!string.IsNullOrEmpty(itemToZip2))
			{
				itemsToZip = itemToZip1 + ";" + itemToZip2;
			}
			else
			{
				itemsToZip = itemToZip1;
			}
			try
			{
				bool zipped = false;
				if (!string.IsNullOrEmpty(zipFilePath))
				{
					try
					{
						if (File.Exists(zipFilePath))
						{
							File.Delete(zipFilePath);
						}
					}
					catch (Exception ex)
					{
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex.Message);
					}
				}
				package = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				string[] items = itemsToZip.Split(new char[1]
				{
					addrSeparator
				});
				foreach (string item in items)
				{
					if (Directory.Exists(item))
					{
						zipRootFolder = item;
						AddFilesAndFolder(item, package);
					}
					else if (File.Exists(item))
					{
						FileInfo fileInfo = new FileInfo(item);
						zipRootFolder = fileInfo.Directory.FullName;
						AddFilesAndFolder(item, package);
					}
				}
				zipped = true;
				package.Flush();
				package.Close();
				package = null;
				return zipped;
			}
			catch (Exception ex2)
			{
				bool result = false;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex2.Message);
				try { if (package != null) package.Close(); } catch { }
				return result;
			}
		}

		/// <summary>
		/// Scheduler variant of SendEmail in which the sender, recipients, subject, body, server
		/// and compression flag come from xmlValues, and up to two report files can be attached.
		/// When compression is on and zipping succeeds, one zip is sent. Otherwise attachmentPath
		/// is attached, plus attachmentPath1 when it is non-empty. Every branch repeats the
		/// credential lookup, port choice, port-25 retry and error handling of SendEmail.
		/// </summary>
		public bool DashboardSendEmailScheduler(IxneVio.ManagerXmlDetails xmlValues, string attachmentPath, string attachmentPath1, string ZipfilePathName, ref string ReportStatus)
		{
			string serverName = string.Empty;
			bool sent = false;
			bool zipped = false;
			char addrSeparator = ';';
			string errorMessage = string.Empty;
			try
			{
				string footerHtml = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.suite-vendor.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.suite-vendor.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
				string footerText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.suite-vendor.example for updates and more products.";
				zipped = false;
				// An empty server name is written back into xmlValues as "Default" before use.
				if (string.IsNullOrEmpty(xmlValues.SmtpServer))
				{
					xmlValues.SmtpServer = "Default";
				}
				serverName = xmlValues.SmtpServer;
				if (!string.IsNullOrEmpty(serverName))
				{
					MailMessage mailMessage = new MailMessage();
					// EmailFrom serves as both the address and the display name, since this path
					// has no separate display name.
					mailMessage.From = new MailAddress(xmlValues.EmailFrom, xmlValues.EmailFrom);
					string[] recipientList = xmlValues.EmailTo.Split(new char[1]
					{
						addrSeparator
					});
					foreach (string recipient in recipientList)
					{
						if (!string.IsNullOrEmpty(recipient))
						{
							mailMessage.To.Add(recipient);
						}
					}
					mailMessage.Subject = xmlValues.EmailSubject;
					AlternateView plainView = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText + footerText, null, "text/plain");
					AlternateView htmlView = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText.Replace(Environment.NewLine, "<br />") + footerHtml, null, "text/html");
					mailMessage.AlternateViews.Add(plainView);
					mailMessage.AlternateViews.Add(htmlView);
					mailMessage.Body = xmlValues.EmailBodyText;
					// Both files go into ZipfilePathName. If compression is off or the zip fails,
					// zipped stays false and the files are sent uncompressed.
					if (xmlValues.EmailCompressChecked)
					{
						zipped = DashboardZipFilesAndFolders(attachmentPath, attachmentPath1, ZipfilePathName);
					}
					// Zip branch: only the package is attached, and it is disposed after a
					// successful send so the exporter can delete it.
					if (zipped)
					{
						Attachment attachment = new Attachment(ZipfilePathName);
						mailMessage.Attachments.Add(attachment);
						try
						{
							if (string.IsNullOrEmpty(Valuestore.EmailUserName))
							{
								string storedFromAddress = string.Empty;
								string storedSmtpServer = string.Empty;
								string storedUserName = string.Empty;
								if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName))
								{
									Valuestore.EmailUserName = storedUserName;
								}
							}
							SmtpClient smtpClient = new SmtpClient(serverName);
							smtpClient.UseDefaultCredentials = false;
							if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
							{
								ProfileManager profileManager = new ProfileManager();
								NetworkCredential networkCredential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);
								smtpClient.Credentials = new NetworkCredential(networkCredential.UserName, networkCredential.Password);
								smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
								smtpClient.Port = 587;
							}
							try
							{
								smtpClient.EnableSsl = true;
								smtpClient.Send(mailMessage);
							}
							catch (AuthenticationException)
							{
								// Same rule as in SendEmail: rethrow when authenticated, otherwise
								// retry once on port 25 with SSL.
								if (smtpClient.Credentials != null) throw;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "Port 25 set for mailing");
								smtpClient.Port = 25;
								smtpClient.EnableSsl = true;
								smtpClient.Send(mailMessage);
							}
							sent = true;
							smtpClient = null;
							attachment.Dispose();
							mailMessage.Attachments.Clear();
						}
						catch (SmtpFailedRecipientsException ex)
						{
							sent = false;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex.Message);
							errorMessage = "Failed to deliver message to following recipients.";
							for (int j = 0; j <= ex.InnerExceptions.Length - 1; j++)
							{
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[j].FailedRecipient, ex.Message);
								errorMessage = errorMessage + Environment.NewLine + ex.InnerExceptions[j].FailedRecipient;
							}
						}
						catch (SmtpException ex2)
						{
							sent = false;
							errorMessage += ex2.Message;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex2.Message);
						}
						catch (Exception ex3)
						{
							sent = false;
							errorMessage += ex3.Message;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex3.Message);
						}
					}
					else
					{
						// Uncompressed branch: the first file is always attached, and a missing
						// file makes the constructor throw into the outer catch.
						Attachment attachment2 = null;
						attachment2 = new Attachment(attachmentPath);
						mailMessage.Attachments.Add(attachment2);
						// Two-file case, used when ExportDoubleScheduler wrote a second report.
						// Both attachments are disposed after a successful send.
						if (!string.IsNullOrEmpty(attachmentPath1))
						{
							Attachment attachment3 = null;
							attachment3 = new Attachment(attachmentPath1);
							mailMessage.Attachments.Add(attachment3);
							try
							{
								if (string.IsNullOrEmpty(Valuestore.EmailUserName))
								{
									string storedFromAddress = string.Empty;
									string storedSmtpServer = string.Empty;
									string storedUserName = string.Empty;
									if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName))
									{
										Valuestore.EmailUserName = storedUserName;
									}
								}
								SmtpClient smtpClient2 = new SmtpClient(serverName);
								smtpClient2.UseDefaultCredentials = false;
								if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
								{
									ProfileManager profileManager2 = new ProfileManager();
									NetworkCredential networkCredential2 = (NetworkCredential)profileManager2.GetNetworkCredential(Valuestore.EmailUserName);
									smtpClient2.Credentials = new NetworkCredential(networkCredential2.UserName, networkCredential2.Password);
									smtpClient2.DeliveryMethod = SmtpDeliveryMethod.Network;
									smtpClient2.Port = 587;
								}
								try
								{
									smtpClient2.EnableSsl = true;
									smtpClient2.Send(mailMessage);
								}
								catch (AuthenticationException)
								{
									if (smtpClient2.Credentials != null) throw;
									ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "Port 25 set for mailing");
									smtpClient2.Port = 25;
									smtpClient2.EnableSsl = true;
									smtpClient2.Send(mailMessage);
								}
								sent = true;
								smtpClient2 = null;
								attachment2.Dispose();
								attachment3.Dispose();
								mailMessage.Attachments.Clear();
							}
							catch (SmtpFailedRecipientsException ex4)
							{
								sent = false;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex4.Message);
								errorMessage = "Failed to deliver message to following recipients.";
								for (int k = 0; k <= ex4.InnerExceptions.Length - 1; k++)
								{
									ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex4.InnerExceptions[k].FailedRecipient, ex4.Message);
									errorMessage = errorMessage + Environment.NewLine + ex4.InnerExceptions[k].FailedRecipient;
								}
							}
							catch (SmtpException ex5)
							{
								sent = false;
								errorMessage += ex5.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex5.Message);
							}
							catch (Exception ex6)
							{
								sent = false;
								errorMessage += ex6.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex6.Message);
							}
						}
						else
						{
							// One-file case, reached whenever attachmentPath1 is empty.
							// ExporttoScheduler always passes it empty, and ExportDoubleScheduler
							// does so when its second table is null or has no rows.
							try
							{
								if (string.IsNullOrEmpty(Valuestore.EmailUserName))
								{
									string storedFromAddress = string.Empty;
									string storedSmtpServer = string.Empty;
									string storedUserName = string.Empty;
									if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName))
									{
										Valuestore.EmailUserName = storedUserName;
									}
								}
								SmtpClient smtpClient3 = new SmtpClient(serverName);
								smtpClient3.UseDefaultCredentials = false;
								if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
								{
									ProfileManager profileManager3 = new ProfileManager();
									NetworkCredential networkCredential3 = (NetworkCredential)profileManager3.GetNetworkCredential(Valuestore.EmailUserName);
									smtpClient3.Credentials = new NetworkCredential(networkCredential3.UserName, networkCredential3.Password);
									smtpClient3.DeliveryMethod = SmtpDeliveryMethod.Network;
									smtpClient3.Port = 587;
								}
								try
								{
									smtpClient3.EnableSsl = true;
									smtpClient3.Send(mailMessage);
								}
								catch (AuthenticationException)
								{
									if (smtpClient3.Credentials != null) throw;
									ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "Port 25 set for mailing");
									smtpClient3.Port = 25;
									smtpClient3.EnableSsl = true;
									smtpClient3.Send(mailMessage);
								}
								sent = true;
								smtpClient3 = null;
								attachment2.Dispose();
								mailMessage.Attachments.Clear();
							}
							catch (SmtpFailedRecipientsException ex7)
							{
								sent = false;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex7.Message);
								// Replaces any earlier status text with the header line followed
								// by one failed address per line.
								errorMessage = "Failed to deliver message to following recipients.";
								for (int l = 0; l <= ex7.InnerExceptions.Length - 1; l++)
								{
									ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex7.InnerExceptions[l].FailedRecipient, ex7.Message);
									errorMessage = errorMessage + Environment.NewLine + ex7.InnerExceptions[l].FailedRecipient;
								}
							}
							catch (SmtpException ex8)
							{
								sent = false;
								errorMessage += ex8.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex8.Message);
							}
							catch (Exception ex9)
							{
								sent = false;
								errorMessage += ex9.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex9.Message);
							}
						}
					}
				}
				else
				{
					errorMessage += "SMTP Server name is not set.";
					ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "SMTP Server name is not set.");
					sent = false;
				}
			}
			catch (Exception ex10)
			{
				sent = false;
				errorMessage += ex10.Message;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", errorMessage);
			}
			finally
			{
				// Runs on every path, so ReportStatus is always replaced, and left empty after a
				// successful send.
				ReportStatus = errorMessage;
			}
			return sent;
		}

		/// <summary>
		/// Recursively adds a folder's files first and then its subfolders, or a single file, to
		/// the package. Entry names are cut from zipRootFolder, so itemToZip must lie under that
		/// root. Empty folders add no entries. Errors are logged and rethrown so the calling zip
		/// method returns false.
		/// </summary>
		public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
		{
			string sourceFilePath = string.Empty;
			try
			{
				if (Directory.Exists(itemToZip))
				{
					string[] files = Directory.GetFiles(itemToZip);
					if (files.Length != 0)
					{
						foreach (string filePath in files)
						{
							// Example: root C:\R (length 4) and file C:\R\sub\b.csv (length 14)
							// give Substring(5, 9), which is sub\b.csv.
							sourceFilePath = filePath.Substring(zipRootFolder.Length + 1, filePath.Length - zipRootFolder.Length - 1);

							AddFileToZip(sourceFilePath, filePath, zipFilePackage);
						}
					}
					if (Directory.GetDirectories(itemToZip).Length != 0)
					{
						string[] directories = Directory.GetDirectories(itemToZip);
						foreach (string subFolder in directories)
						{
							AddFilesAndFolder(subFolder, zipFilePackage);
						}
					}
					// Returning here stops a folder path from falling through to the single-file
					// check below.
					return;
				}
				if (File.Exists(itemToZip))
				{
					// A single file gets its name cut the same way, relative to its own folder,
					// which the zip method set as the root.
					sourceFilePath = itemToZip.Substring(zipRootFolder.Length + 1, itemToZip.Length - zipRootFolder.Length - 1);
					AddFileToZip(sourceFilePath, itemToZip, zipFilePackage);
				}
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "AddFilesAndFolder", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Writes one file into the package under the entry name zipPath, with spaces turned into
		/// underscores and a content type chosen from the source file's extension. A part with the
		/// same name is deleted first, so a later file with an equal entry name replaces the
		/// earlier one. Errors are logged and rethrown.
		/// </summary>
		public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
		{
			string str = string.Empty;
			string contentType = string.Empty;
			try
			{
				if (zipPath.Contains(""))
				{
					str = zipPath.Replace(" ", "_");
				}
				else
				{
					str = zipPath;
				}

				// CreatePartUri accepts only a relative URI and turns it into an absolute part
				// name beginning with '/'.
				Uri partUri = PackUriHelper.CreatePartUri(new Uri(str, UriKind.Relative));
				if (zipFilePackage.PartExists(partUri))
				{
					zipFilePackage.DeletePart(partUri);
				}
				// The extension is lowercased before matching, so .PDF maps like .pdf, and any
				// extension with no case gets application/octet-stream.
				contentType = "application/zip";
				switch (Path.GetExtension(sourceFilePath).ToLower())
				{
					case ".xml":
						contentType = "text/xml";
						break;
					case ".txt":
						contentType = "text/plain";
						break;
					case ".rtf":
						contentType = "application/rtf";
						break;
					case ".gif":
						contentType = "image/gif";
						break;
					case ".jpeg":
						contentType = "image/jpeg";
						break;
					case ".tiff":
						contentType = "image/tiff";
						break;
					case ".pdf":
						contentType = "application/pdf";
						break;
					case ".xls":
						contentType = "text/richtext";
						break;
					case ".doc":
					case ".docx":
					case ".ppt":
						break;
					default:
						contentType = "application/octet-stream";
						break;
				}
				// CompressionOption.Normal compresses the part's content inside the package.
				PackagePart packagePart = zipFilePackage.CreatePart(partUri, contentType, CompressionOption.Normal);
				// The whole source file is read into memory before being written to the part
				// stream, so memory use grows with the largest report.
				byte[] buffer = File.ReadAllBytes(sourceFilePath);
				packagePart.GetStream().Write(buffer, 0, buffer.Length);
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "AddFileToZip", ex.Message);
				throw;
			}
		}



		#region "Export Records"

		/// <summary>
		/// Writes recordsTable to a time-stamped report file in the export folder, mails it through
		/// SendEmail, and on success deletes the report and its zip. senderName is passed as both
		/// the sender address and the display name. Any exception is logged and returns false.
		/// After a failed send, the generated files stay on disk.
		/// </summary>
		public bool ExporttoLocal(DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername,
			bool isZip, string reportName, bool EvalRestriction, string ManagerUserReport = "")
		{
			try
			{
				string fileName = string.Empty;
				// The config folder under the common application data path is created when absent,
				// even though only settings.xml inside it is read.
				string text = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				string path = string.Format("{0}\\settings.xml", text);
				// Without settings.xml, the export folder is an Export folder under the common
				// documents path. With it, each AppdataFolder element's Location plus \Export is
				// taken, and the last readable one wins, while an element lacking Location is
				// logged and skipped. If none is usable, the folder name stays empty,
				// CreateDirectory throws, and the method returns false.
				if (!File.Exists(path))
				{
					fileName = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
				}
				else
				{
					foreach (XElement item in XDocument.Load(path).Descendants("AppdataFolder"))
					{
						try
						{
							fileName = string.Format("{0}\\{1}", item.Element("Location").Value, "Export");
						}
						catch (Exception ex)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
						}
					}
				}
				if (!Directory.Exists(fileName))
				{
					Directory.CreateDirectory(fileName);
				}
				string text2 = string.Empty;
				// The extension is compared case-insensitively, and anything other than .csv or
				// .xlsx produces an HTML file. The name is reportName, an underscore and the
				// current time in yyyy-MM-dd-hh-mm-ss form, for example Audit_<stamp>.csv.
				if (extension.ToLower() == ".csv")
				{
					text2 = string.Format("{0}\\{1}_{2}.csv", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					// The writers log and swallow their own errors, so a failed write only
					// surfaces later, when the attachment cannot be opened.
					WriteToCsvFile(recordsTable, text2, reportName, EvalRestriction, ManagerUserReport);
				}
				else if (extension.ToLower() == ".xlsx")
				{
					text2 = string.Format("{0}\\{1}_{2}.xlsx", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToXlsxFile(recordsTable, text2, reportName, EvalRestriction, ManagerUserReport);
				}
				else
				{
					text2 = string.Format("{0}\\{1}_{2}.html", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToHtmlFile(recordsTable, text2, reportName, EvalRestriction, ManagerUserReport);
				}
				// The zip path reuses the report's folder and base name with .zip, so
				// Audit_<stamp>.csv pairs with Audit_<stamp>.zip. That zip exists only if isZip
				// was true and zipping succeeded.
				string estring = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(text2), Path.GetFileNameWithoutExtension(text2));
				string ReportStatus = string.Empty;
				if (SendEmail(senderName, recipient, subject, body, extension, smtpServername, text2, isZip, estring, ref ReportStatus, senderName))
				{
					// Both deletions check for existence first, because the zip is often never
					// created.
					if (File.Exists(text2))
					{
						File.Delete(text2);
					}
					if (File.Exists(estring))
					{
						File.Delete(estring);
					}
					return true;
				}
				return false;
			}
			catch (Exception ex2)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex2.Message);
				return false;
			}
		}

		/// <summary>
		/// Scheduler counterpart of ExporttoLocal. The format, addresses and compression come from
		/// xmlValues, no user-report layout is applied, and DashboardSendEmailScheduler sends the
		/// single file. The export folder rule matches ExporttoLocal.
		/// </summary>
		public bool ExporttoScheduler(IxneVio.ManagerXmlDetails xmlValues, DataTable recordsTable, string reportName, bool EvalRestriction)
		{
			try
			{
				string fileName = string.Empty;
				string text = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				string xmlPath = string.Format("{0}\\settings.xml", text);
				if (!File.Exists(xmlPath))
				{
					fileName = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
				}
				else
				{
					foreach (XElement item in XDocument.Load(xmlPath).Descendants("AppdataFolder"))
					{
						try
						{
							fileName = string.Format("{0}\\{1}", item.Element("Location").Value, "Export");
						}
						catch (Exception ex)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
						}
					}
				}
				if (!Directory.Exists(fileName))
				{
					Directory.CreateDirectory(fileName);
				}
				string text2 = string.Empty;
				string attachmentPath = string.Empty;
				if (xmlValues.EmailAttachmentFormat.ToLower() == ".csv")
				{
					text2 = string.Format("{0}\\{1}_{2}.csv", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					// The empty last argument selects the plain table layout rather than the
					// user-report layout.
					WriteToCsvFile(recordsTable, text2, reportName, EvalRestriction, "");
				}
				else if (xmlValues.EmailAttachmentFormat.ToLower() == ".xlsx")
				{
					text2 = string.Format("{0}\\{1}_{2}.xlsx", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToXlsxFile(recordsTable, text2, reportName, EvalRestriction, "");
				}
				else
				{
					text2 = string.Format("{0}\\{1}_{2}.html", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToHtmlFile(recordsTable, text2, reportName, EvalRestriction, "");
				}
				string estring = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(text2), Path.GetFileNameWithoutExtension(text2));
				string ReportStatus = string.Empty;
				// attachmentPath is still empty at this point, so DashboardSendEmailScheduler
				// takes its one-file route.
				if (DashboardSendEmailScheduler(xmlValues, text2, attachmentPath, estring, ref ReportStatus))
				{
					if (File.Exists(text2))
					{
						File.Delete(text2);
					}
					if (File.Exists(estring))
					{
						File.Delete(estring);
					}
					return true;
				}
				return false;
			}
			catch (Exception ex2)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex2.Message);
				return false;
			}
		}

		/// <summary>
		/// Writes up to two report files in the format named by xmlValues and mails them together.
		/// The second table is written only when it is non-null and has rows; otherwise text2 stays
		/// empty and only the primary report is sent. After a successful send, the primary file,
		/// the second file and the zip are all deleted.
		/// </summary>
		public bool ExportDoubleScheduler(IxneVio.ManagerXmlDetails xmlValues, DataTable recordsTable, DataTable dtSecond, string reportName, string reportName1, bool EvalRestriction)
		{
			try
			{
				string fileName = string.Empty;
				string text = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				string xmlPath = string.Format("{0}\\settings.xml", text);
				if (!File.Exists(xmlPath))
				{
					fileName = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
				}
				else
				{
					foreach (XElement item in XDocument.Load(xmlPath).Descendants("AppdataFolder"))
					{
						try
						{
							fileName = string.Format("{0}\\{1}", item.Element("Location").Value, "Export");
						}
						catch (Exception ex)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "AppDataFolderRead", ex.Message);
						}
					}
				}
				if (!Directory.Exists(fileName))
				{
					Directory.CreateDirectory(fileName);
				}
				string text2 = string.Empty;
				// The second report is written before the primary one, and each takes its own
				// timestamp.
				if (dtSecond != null && dtSecond.Rows.Count > 0)
				{
					if (xmlValues.EmailAttachmentFormat.ToLower() == ".csv")
					{
						text2 = string.Format("{0}\\{1}_{2}.csv", fileName, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
						WriteToCsvFile(dtSecond, text2, reportName1, EvalRestriction, "");
					}
					else if (xmlValues.EmailAttachmentFormat.ToLower() == ".xlsx")
					{
						text2 = string.Format("{0}\\{1}_{2}.xlsx", fileName, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
						WriteToXlsxFile(dtSecond, text2, reportName1, EvalRestriction, "");
					}
					else
					{
						text2 = string.Format("{0}\\{1}_{2}.html", fileName, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
						WriteToHtmlFile(dtSecond, text2, reportName1, EvalRestriction, "");
					}
				}
				string text3 = string.Empty;
				// The primary report is always written, even when its table is empty.
				if (xmlValues.EmailAttachmentFormat.ToLower() == ".csv")
				{
					text3 = string.Format("{0}\\{1}_{2}.csv", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToCsvFile(recordsTable, text3, reportName, EvalRestriction, "");
				}
				else if (xmlValues.EmailAttachmentFormat.ToLower() == ".xlsx")
				{
					text3 = string.Format("{0}\\{1}_{2}.xlsx", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToXlsxFile(recordsTable, text3, reportName, EvalRestriction, "");
				}
				else
				{
					text3 = string.Format("{0}\\{1}_{2}.html", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToHtmlFile(recordsTable, text3, reportName, EvalRestriction, "");
				}
				// The zip name follows the primary report, for example Main_<stamp>.zip, even when
				// it also holds the second file.
				string estring = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(text3), Path.GetFileNameWithoutExtension(text3));
				string ReportStatus = string.Empty;
				if (DashboardSendEmailScheduler(xmlValues, text3, text2, estring, ref ReportStatus))
				{
					if (File.Exists(text3))
					{
						File.Delete(text3);
					}
					if (File.Exists(text2))
					{
						File.Delete(text2);
					}
					if (File.Exists(estring))
					{
						File.Delete(estring);
					}
					return true;
				}
				return false;
			}
			catch (Exception ex2)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "ExportDataTable", ex2.Message);
				return false;
			}
		}

		/// <summary>
		/// Produces an XLSX report through CustomExcelExport, calling StartReportProcessing, one
		/// append and EndReportProcessing in that order. Before starting, it resets the shared
		/// mGlob values: log path, evaluation counter, column count, licence type and record limit.
		/// A non-empty ManagerUserReport selects the grouped user-report layout, using names from
		/// GetReportExpanderandChildNamesReport. Errors are logged and not rethrown, so callers
		/// carry on as if the file was written.
		/// </summary>
		private void WriteToXlsxFile(DataTable recordsTable, string fileName, string reportName, bool EvalRestriction, string ManagerUserReport = "")
		{
			try
			{
				mGlob.ErrLogFilePath = ExceptionUL.ActiveErrorLogWriter.ErrorLogFile;
				mGlob.EvalCounter = 0L;
				CustomExcelExport customExcelExport = new CustomExcelExport();
				customExcelExport.Productname = "Pelvera Office 365 Management Suite";
				customExcelExport.productVersion = "6.3";
				customExcelExport.InputFileName = fileName;
				customExcelExport.Reportname = reportName;
				mGlob.ExcelColumnCount = recordsTable.Columns.Count;
				customExcelExport.AddReportHeader("Report Name", reportName);
				customExcelExport.IsEval = EvalRestriction;
				mGlob.LicenseType = Valuestore.gstrLicenseType;
				// Record limit trace: with MgrRecordsLimit 500, EVAL_RECORD_COUNT becomes 500
				// whatever EvalRestriction is. With 0, it ends at -1, because the second check
				// overwrites any 0 set by the first.
				if (EvalRestriction || Valuestore.MgrRecordsLimit != 0)
				{
					mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
				}
				if (Valuestore.MgrRecordsLimit == 0)
				{
					mGlob.EVAL_RECORD_COUNT = -1L;
				}
				customExcelExport.StartReportProcessing();
				if (string.IsNullOrEmpty(ManagerUserReport))
				{
					customExcelExport.AppendDataFromDataTable(recordsTable);
				}
				else
				{
					string text = string.Empty;
					string columnname = string.Empty;
					string columnname2 = string.Empty;
					string tHREE_HEADER_COLUMN_NAME = string.Empty;
					// ManagerUserReport is passed by ref and replaced by the view option the
					// helper chooses, "User Report" or "True".
					GetReportExpanderandChildNamesReport(reportName, ref ManagerUserReport, ref text, ref columnname, ref columnname2, ref tHREE_HEADER_COLUMN_NAME);
					customExcelExport.AppendUserReportDataFromDataTable(recordsTable, ManagerUserReport, text, columnname, columnname2, tHREE_HEADER_COLUMN_NAME);
				}
				customExcelExport.EndReportProcessing("");
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToXlsxFile", ex.Message);
			}
		}

		/// <summary>
		/// CSV counterpart of WriteToXlsxFile through CustomCSVExport, with the same mGlob setup,
		/// limit rule and Start, Append, End order. The table and view option are passed by ref to
		/// the append calls. Errors are logged and swallowed.
		/// </summary>
		private void WriteToCsvFile(DataTable recordsTable, string fileName, string reporttype, bool EvalRestriction, string ManagerUserReport = "")
		{
			try
			{
				mGlob.ErrLogFilePath = ExceptionUL.ActiveErrorLogWriter.ErrorLogFile;
				mGlob.EvalCounter = 0L;
				CustomCSVExport customCSVExport = new CustomCSVExport();
				customCSVExport.Productname = "Pelvera Office 365 Management Suite";
				customCSVExport.ProductVersion = "6.3";
				customCSVExport.InputFileName = fileName;
				customCSVExport.ReportName = reporttype;
				customCSVExport.AddReportHeader("Report Name", reporttype);
				customCSVExport.IsEval = EvalRestriction;
				mGlob.LicenseType = Valuestore.gstrLicenseType;
				// The final limit is MgrRecordsLimit, or -1 when that is 0, exactly as in the XLSX
				// writer.
				if (EvalRestriction || Valuestore.MgrRecordsLimit != 0)
				{
					mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
				}
				if (Valuestore.MgrRecordsLimit == 0)
				{
					mGlob.EVAL_RECORD_COUNT = -1L;
				}
				customCSVExport.StartReportProcessing();
				if (string.IsNullOrEmpty(ManagerUserReport))
				{
					customCSVExport.AppendDataFromDatatable(ref recordsTable);
				}
				else
				{
					string reportExpanderName = string.Empty;
					string columnname = string.Empty;
					string columnname2 = string.Empty;
					string tHREE_HEADER_COLUMN_NAME = string.Empty;
					GetReportExpanderandChildNamesReport(reporttype, ref ManagerUserReport, ref reportExpanderName, ref columnname, ref columnname2, ref tHREE_HEADER_COLUMN_NAME);
					customCSVExport.AppendUserReportDataFromDatatable(ref recordsTable, ref ManagerUserReport, reportExpanderName, columnname, columnname2, tHREE_HEADER_COLUMN_NAME);
				}
				customCSVExport.EndReportProcessing("");
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToCsvFile", ex.Message);
			}
		}

		/// <summary>
		/// HTML counterpart of the other writers through CustomHTMLExport, with identical global
		/// setup, limit rule and call order. Failures are only logged.
		/// </summary>
		private void WriteToHtmlFile(DataTable recordsTable, string fileName, string reporttype, bool EvalRestriction, string ManagerUserReport = "")
		{
			try
			{
				mGlob.ErrLogFilePath = ExceptionUL.ActiveErrorLogWriter.ErrorLogFile;
				mGlob.EvalCounter = 0L;
				CustomHTMLExport customHTMLExport = new CustomHTMLExport();
				customHTMLExport.Productname = "Pelvera Office 365 Management Suite";
				customHTMLExport.ProductVersion = "6.3";
				customHTMLExport.InputFileName = fileName;
				customHTMLExport.ReportName = reporttype;
				customHTMLExport.AddReportHeader("Report Name", reporttype);
				customHTMLExport.IsEval = EvalRestriction;
				mGlob.LicenseType = Valuestore.gstrLicenseType;
				if (EvalRestriction || Valuestore.MgrRecordsLimit != 0)
				{
					mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
				}
				if (Valuestore.MgrRecordsLimit == 0)
				{
					mGlob.EVAL_RECORD_COUNT = -1L;
				}
				customHTMLExport.StartReportProcessing();
				if (string.IsNullOrEmpty(ManagerUserReport))
				{
					customHTMLExport.AppendDataFromDataTable(ref recordsTable);
				}
				else
				{
					string reportExpanderName = string.Empty;
					string columnname = string.Empty;
					string columnname2 = string.Empty;
					string tHREE_HEADER_COLUMN_NAME = string.Empty;
					GetReportExpanderandChildNamesReport(reporttype, ref ManagerUserReport, ref reportExpanderName, ref columnname, ref columnname2, ref tHREE_HEADER_COLUMN_NAME);
					customHTMLExport.AppendUserReportDataFromDataTable(ref recordsTable, ref ManagerUserReport, reportExpanderName, columnname, columnname2, tHREE_HEADER_COLUMN_NAME);
				}
				customHTMLExport.EndReportProcessing("");
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("Emailfile", "writetohtmlfile", ex.Message);
			}
		}

		/// <summary>
		/// Fills the layout names for a user report from reporttype. Every type gets Header1,
		/// Header2 and the view option "User Report". The known types also set the key column and
		/// the third header, and the two OneDrive types switch the view option to "True". An
		/// unknown type leaves columnname and the third header as the caller passed them, which is
		/// empty in this class.
		/// </summary>
		private void GetReportExpanderandChildNamesReport(string reporttype, ref string appendviewoption, ref string reportExpanderName, ref string columnname, ref string columnname2, ref string tHREE_HEADER_COLUMN_NAME)
		{
			try
			{
				reportExpanderName = "Header1";
				columnname2 = "Header2";
				appendviewoption = "User Report";
				if (reporttype == "Security Impact Report for Users")
				{
					columnname = "Account Name";
					tHREE_HEADER_COLUMN_NAME = "Group Membership";
				}
				else if (reporttype == "OneDrive User Permissions")
				{
					columnname = "Account Name";
					tHREE_HEADER_COLUMN_NAME = "OneDrive Access";
					appendviewoption = "True";
				}
				else if (reporttype == "OneDrive Non-Owner Permissions")
				{
					columnname = "Folder or File Name";
					tHREE_HEADER_COLUMN_NAME = "OneDrive Access";
					appendviewoption = "True";
				}
				else if (reporttype == "Response Time Report for Mailbox")
				{
					columnname = "Sender of the first mail";
					tHREE_HEADER_COLUMN_NAME = "";
				}
				else if (reporttype == "Response Time Report for Distribution Group")
				{
					columnname = "Sender of the first mail";
					tHREE_HEADER_COLUMN_NAME = "";
				}
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("managerTaskunner_manageremailfile", "GetReportExpanderandChildNamesReport", ex.Message);
			}
		}

		/// <summary>
		/// Sums the double Size column over all rows and rounds the total to four decimal places.
		/// Grouping by Size and adding each group's sum gives the same result as a plain sum: sizes
		/// 1.5, 1.5 and 2 form groups worth 3 and 2, for a total of 5. A missing Size column or a
		/// null value throws inside the query, which is logged, and the total reached so far is
		/// returned.
		/// </summary>
		private double LoadSizeTotal(string rQuery, DataTable dataTable)
		{
			double total = 0.0;
			try
			{
				foreach (var item in from row in dataTable.AsEnumerable()
									 group row by row.Field<double>("Size") into grp
									 select new
									 {
										 Type = grp.Key,
										 Count = grp.Sum((DataRow row) => row.Field<double>("Size"))
									 })
				{
					total += double.Parse(item.Count.ToString());
				}
				return Math.Round(total, 4);
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", ex.Message);
				return total;
			}
		}
		#endregion

		/// <summary>
		/// Performs the same export, folder choice and cleanup as ExporttoLocal, but mails through
		/// SendEmailtoOwner, which uses its own fixed server and always authenticates.
		/// </summary>
		public bool ExportOwnertoLocal(DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName, bool EvalRestriction, string ManagerUserReport = "")
		{
			try
			{
				string fileName1 = string.Empty;
				string path2 = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
				if (!Directory.Exists(path2))
				{
					Directory.CreateDirectory(path2);
				}
				string path3 = string.Format("{0}\\settings.xml", path2);
				if (!File.Exists(path3))
				{
					fileName1 = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
				}
				else
				{
					foreach (XElement item in XDocument.Load(path3).Descendants("AppdataFolder"))
					{
						try
						{
							fileName1 = string.Format("{0}\\{1}", item.Element("Location").Value, "Export");
						}
						catch (Exception ex)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
						}
					}
				}
				if (!Directory.Exists(fileName1))
				{
					Directory.CreateDirectory(fileName1);
				}
				string text = string.Empty;
				if (extension.ToLower() == ".csv")
				{
					text = string.Format("{0}\\{1}_{2}.csv", fileName1, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToCsvFile(recordsTable, text, reportName, EvalRestriction, ManagerUserReport);
				}
				else if (extension.ToLower() == ".xlsx")
				{
					text = string.Format("{0}\\{1}_{2}.xlsx", fileName1, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToXlsxFile(recordsTable, text, reportName, EvalRestriction, ManagerUserReport);
				}
				else
				{
					text = string.Format("{0}\\{1}_{2}.html", fileName1, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
					WriteToHtmlFile(recordsTable, text, reportName, EvalRestriction, ManagerUserReport);
				}
				string estring = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(text), Path.GetFileNameWithoutExtension(text));
				string ReportStatus = string.Empty;
				if (SendEmailtoOwner(senderName, recipient, subject, body, extension, smtpServername, text, isZip, estring, ref ReportStatus, senderName))
				{
					if (File.Exists(text))
					{
						File.Delete(text);
					}
					if (File.Exists(estring))
					{
						File.Delete(estring);
					}
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Variant of SendEmail that overwrites the smtpServerName argument with a fixed hosted
		/// server and always sends on port 587 with SSL, using the stored credential for
		/// Valuestore.EmailUserName. There is no port-25 retry, so an AuthenticationException ends
		/// in the general catch. The method returns from inside the try, yet the finally block
		/// still sets ReportStatus on every path.
		/// </summary>
		public bool SendEmailtoOwner(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
		{
			string serverName = string.Empty;
			bool result = false;
			char separator = ';';
			string errorMessage = string.Empty;
			smtpServerName = "smtp.office365.com";
			try
			{
				string footerHtml = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.suite-vendor.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.suite-vendor.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
				string footerText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.suite-vendor.example for updates and more products.";
				result = false;
				if (string.IsNullOrEmpty(smtpServerName))
				{
					smtpServerName = "Default";
				}
				serverName = smtpServerName;
				if (!string.IsNullOrEmpty(serverName))
				{
					MailMessage mailMessage = new MailMessage();
					if (!string.IsNullOrEmpty(SenderDisplayName))
					{
						mailMessage.From = new MailAddress(sender, SenderDisplayName);
					}
					else
					{
						mailMessage.From = new MailAddress(sender, sender);
					}
					// Same recipient rule as SendEmail: split on ';' and skip empty pieces.
					string[] recipientList = recipients.Split(separator);
					foreach (string recipient in recipientList)
					{
						if (!string.IsNullOrEmpty(recipient))
						{
							mailMessage.To.Add(recipient);
						}
					}
					mailMessage.Subject = subject;
					AlternateView plainView = AlternateView.CreateAlternateViewFromString(body + footerText, null, "text/plain");
					AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + footerHtml, null, "text/html");
					mailMessage.AlternateViews.Add(plainView);
					mailMessage.AlternateViews.Add(htmlView);
					mailMessage.Body = body;
					// result is reused. It first holds the zip outcome, which picks between the
					// zip and the raw file, and is then set again by the send or by a catch.
					if (IsZipNeeded)
					{
						result = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
					}
					Attachment attachment = null;
					attachment = ((!result) ? new Attachment(attachmentPath) : new Attachment(ZipfilePathName));
					mailMessage.Attachments.Add(attachment);
					try
					{
						if (string.IsNullOrEmpty(Valuestore.EmailUserName))
						{
							string storedFromAddress = string.Empty;
							string storedSmtpServer = string.Empty;
							string storedUserName = string.Empty;
							if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName))
							{
								Valuestore.EmailUserName = storedUserName;
							}
						}
						SmtpClient smtpClient = new SmtpClient(serverName);
						smtpClient.UseDefaultCredentials = false;
						// Credentials are fetched even when no user name was found, and any
						// failure there is caught below and reported in the status.
						ProfileManager profileManager = new ProfileManager();
						NetworkCredential networkCredential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);
						smtpClient.Credentials = new NetworkCredential(networkCredential.UserName, networkCredential.Password);
						smtpClient.Port = 587;
						smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
						smtpClient.EnableSsl = true;
						smtpClient.Send(mailMessage);
						result = true;
						attachment.Dispose();
						mailMessage.Attachments.Clear();
					}
					catch (SmtpFailedRecipientsException ex)
					{
						result = false;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner - SMTPException", ex.Message);
						// Replaces the status with the header line followed by one failed address
						// per line, as in SendEmail.
						errorMessage = "Failed to deliver message to following recipients.";
						for (int j = 0; j <= ex.InnerExceptions.Length - 1; j++)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner - Failed to deliver message to " + ex.InnerExceptions[j].FailedRecipient, ex.Message);
							errorMessage = errorMessage + Environment.NewLine + ex.InnerExceptions[j].FailedRecipient;
						}
					}
					catch (SmtpException ex2)
					{
						result = false;
						errorMessage += ex2.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner - SMTPException", ex2.Message);
					}
					catch (Exception ex3)
					{
						result = false;
						errorMessage += ex3.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner", ex3.Message);
					}
					// The return happens inside the try, and the finally block then copies
					// errorMessage into ReportStatus.
					return result;
				}
				errorMessage += "SMTP Server name is not set.";
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner", "SMTP Server name is not set.");
				result = false;
				return result;
			}
			catch (Exception ex4)
			{
				result = false;
				errorMessage += ex4.Message;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner", errorMessage);
				return result;
			}
			finally
			{
				ReportStatus = errorMessage;
			}
		}
	}
}
