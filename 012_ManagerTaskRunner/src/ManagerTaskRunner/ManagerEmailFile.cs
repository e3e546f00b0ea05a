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
	public class ManagerEmailFile
	{
		private string moduleName = "ManagerEmailFile";
		public bool SendEmail(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
		{
			string text = string.Empty;
			bool flag = false;
			bool flag2 = false;
			char c = ';';
			string text2 = string.Empty;
			try
			{
				string text3 = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.suite-vendor.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.suite-vendor.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
				string value = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.suite-vendor.example for updates and more products.";
				flag2 = false;
				if (string.IsNullOrEmpty(smtpServerName))
				{
					smtpServerName = "Default";
				}
				text = smtpServerName;
				if (!string.IsNullOrEmpty(text))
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
					foreach (string text5 in recipients.Split(new char[1]
					{
						c
					}))
					{
						if (!string.IsNullOrEmpty(text5))
						{
							mailMessage.To.Add(text5);
						}
					}
					mailMessage.Subject = subject;
					AlternateView item = AlternateView.CreateAlternateViewFromString(body + value, null, "text/plain");
					AlternateView item2 = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + text3, null, "text/html");
					mailMessage.AlternateViews.Add(item);
					mailMessage.AlternateViews.Add(item2);
					mailMessage.Body = body;
					if (IsZipNeeded)
					{
						flag2 = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
					}
					Attachment attachment = null;
					attachment = ((!flag2) ? new Attachment(attachmentPath) : new Attachment(ZipfilePathName));
					mailMessage.Attachments.Add(attachment);
					try
					{
						if (string.IsNullOrEmpty(Valuestore.EmailUserName))
						{
							string empty2 = string.Empty;
							string empty3 = string.Empty;
							string empty4 = string.Empty;
							if (Common.GetSMTPServerSettingsFromXML("", ref empty3, ref empty2, ref empty4))
							{
								Valuestore.EmailUserName = empty4;
							}
						}
						SmtpClient smtpClient = new SmtpClient(text);
						smtpClient.UseDefaultCredentials = false;
						if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
						{
							NetworkCredential networkCredential = (NetworkCredential)new ProfileManager().GetNetworkCredential(Valuestore.EmailUserName);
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
							if (smtpClient.Credentials != null) throw;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "Port 25 set for mailing");
							smtpClient.Port = 25;
							smtpClient.EnableSsl = true;
							smtpClient.Send(mailMessage);
						}
						flag = true;
						smtpClient = null;
						attachment.Dispose();
						mailMessage.Attachments.Clear();
					}
					catch (SmtpFailedRecipientsException ex)
					{
						flag = false;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex.Message);
						text2 = "Failed to deliver message to following recipients.";
						for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
							text2 = text2 + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
						}
					}
					catch (SmtpException ex2)
					{
						flag = false;
						text2 += ex2.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex2.Message);
					}
					catch (Exception ex3)
					{
						flag = false;
						text2 += ex3.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex3.Message);
					}
				}
				else
				{
					text2 += "SMTP Server name is not set.";
					ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "SMTP Server name is not set.");
					flag = false;
				}
			}
			catch (Exception ex4)
			{
				flag = false;
				text2 += ex4.Message;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", text2);
			}
			finally
			{
				ReportStatus = text2;
			}
			return flag;
		}

		private string zipRootFolder = string.Empty;
		public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
		{
			Package package = null;
			try
			{
				bool flag = false;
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
				string[] array = itemToZip.Split(new char[1]
				{
					';'
				});
				foreach (string text in array)
				{
					if (Directory.Exists(text))
					{
						zipRootFolder = text;

						AddFilesAndFolder(text, package);
					}
					else if (File.Exists(text))
					{
						FileInfo fileInfo = new FileInfo(text);
						zipRootFolder = fileInfo.Directory.FullName;
						AddFilesAndFolder(text, package);
					}
				}
				flag = true;
				package.Flush();
				package.Close();
				package = null;
				return flag;
			}
			catch (Exception ex2)
			{
				bool result = false;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex2.Message);
				try { if (package != null) package.Close(); } catch { }
				return result;
			}
		}

		public bool DashboardZipFilesAndFolders(string itemToZip1, string itemToZip2, string zipFilePath)
		{
			Package package = null;
			char c = ';';
			string text = string.Empty;
			if (!string.IsNullOrEmpty(itemToZip2))
			{
				text = itemToZip1 + ";" + itemToZip2;
			}
			else
			{
				text = itemToZip1;
			}
			try
			{
				bool flag = false;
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
				string[] array = text.Split(new char[1]
				{
					c
				});
				foreach (string text2 in array)
				{
					if (Directory.Exists(text2))
					{
						zipRootFolder = text2;
						AddFilesAndFolder(text2, package);
					}
					else if (File.Exists(text2))
					{
						FileInfo fileInfo = new FileInfo(text2);
						zipRootFolder = fileInfo.Directory.FullName;
						AddFilesAndFolder(text2, package);
					}
				}
				flag = true;
				package.Flush();
				package.Close();
				package = null;
				return flag;
			}
			catch (Exception ex2)
			{
				bool result = false;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex2.Message);
				try { if (package != null) package.Close(); } catch { }
				return result;
			}
		}

		public bool DashboardSendEmailScheduler(IxneVio.ManagerXmlDetails xmlValues, string attachmentPath, string attachmentPath1, string ZipfilePathName, ref string ReportStatus)
		{
			string text = string.Empty;
			bool flag = false;
			bool flag2 = false;
			char c = ';';
			string text2 = string.Empty;
			try
			{
				string text3 = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.suite-vendor.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.suite-vendor.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
				string value = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.suite-vendor.example for updates and more products.";
				flag2 = false;
				if (string.IsNullOrEmpty(xmlValues.SmtpServer))
				{
					xmlValues.SmtpServer = "Default";
				}
				text = xmlValues.SmtpServer;
				if (!string.IsNullOrEmpty(text))
				{
					MailMessage mailMessage = new MailMessage();
					mailMessage.From = new MailAddress(xmlValues.EmailFrom, xmlValues.EmailFrom);
					string[] array = xmlValues.EmailTo.Split(new char[1]
					{
						c
					});
					foreach (string text5 in array)
					{
						if (!string.IsNullOrEmpty(text5))
						{
							mailMessage.To.Add(text5);
						}
					}
					mailMessage.Subject = xmlValues.EmailSubject;
					AlternateView item = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText + value, null, "text/plain");
					AlternateView item2 = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText.Replace(Environment.NewLine, "<br />") + text3, null, "text/html");
					mailMessage.AlternateViews.Add(item);
					mailMessage.AlternateViews.Add(item2);
					mailMessage.Body = xmlValues.EmailBodyText;
					if (xmlValues.EmailCompressChecked)
					{
						flag2 = DashboardZipFilesAndFolders(attachmentPath, attachmentPath1, ZipfilePathName);
					}
					if (flag2)
					{
						Attachment attachment = new Attachment(ZipfilePathName);
						mailMessage.Attachments.Add(attachment);
						try
						{
							if (string.IsNullOrEmpty(Valuestore.EmailUserName))
							{
								string empty2 = string.Empty;
								string empty3 = string.Empty;
								string empty4 = string.Empty;
								if (Common.GetSMTPServerSettingsFromXML("", ref empty3, ref empty2, ref empty4))
								{
									Valuestore.EmailUserName = empty4;
								}
							}
							SmtpClient smtpClient = new SmtpClient(text);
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
								if (smtpClient.Credentials != null) throw;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "Port 25 set for mailing");
								smtpClient.Port = 25;
								smtpClient.EnableSsl = true;
								smtpClient.Send(mailMessage);
							}
							flag = true;
							smtpClient = null;
							attachment.Dispose();
							mailMessage.Attachments.Clear();
						}
						catch (SmtpFailedRecipientsException ex)
						{
							flag = false;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex.Message);
							text2 = "Failed to deliver message to following recipients.";
							for (int j = 0; j <= ex.InnerExceptions.Length - 1; j++)
							{
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[j].FailedRecipient, ex.Message);
								text2 = text2 + Environment.NewLine + ex.InnerExceptions[j].FailedRecipient;
							}
						}
						catch (SmtpException ex2)
						{
							flag = false;
							text2 += ex2.Message;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex2.Message);
						}
						catch (Exception ex3)
						{
							flag = false;
							text2 += ex3.Message;
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex3.Message);
						}
					}
					else
					{
						Attachment attachment2 = null;
						attachment2 = new Attachment(attachmentPath);
						mailMessage.Attachments.Add(attachment2);
						if (!string.IsNullOrEmpty(attachmentPath1))
						{
							Attachment attachment3 = null;
							attachment3 = new Attachment(attachmentPath1);
							mailMessage.Attachments.Add(attachment3);
							try
							{
								if (string.IsNullOrEmpty(Valuestore.EmailUserName))
								{
									string empty5 = string.Empty;
									string empty6 = string.Empty;
									string empty7 = string.Empty;
									if (Common.GetSMTPServerSettingsFromXML("", ref empty6, ref empty5, ref empty7))
									{
										Valuestore.EmailUserName = empty7;
									}
								}
								SmtpClient smtpClient2 = new SmtpClient(text);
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
								flag = true;
								smtpClient2 = null;
								attachment2.Dispose();
								attachment3.Dispose();
								mailMessage.Attachments.Clear();
							}
							catch (SmtpFailedRecipientsException ex4)
							{
								flag = false;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex4.Message);
								text2 = "Failed to deliver message to following recipients.";
								for (int k = 0; k <= ex4.InnerExceptions.Length - 1; k++)
								{
									ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex4.InnerExceptions[k].FailedRecipient, ex4.Message);
									text2 = text2 + Environment.NewLine + ex4.InnerExceptions[k].FailedRecipient;
								}
							}
							catch (SmtpException ex5)
							{
								flag = false;
								text2 += ex5.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex5.Message);
							}
							catch (Exception ex6)
							{
								flag = false;
								text2 += ex6.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex6.Message);
							}
						}
						else
						{
							try
							{
								if (string.IsNullOrEmpty(Valuestore.EmailUserName))
								{
									string empty8 = string.Empty;
									string empty9 = string.Empty;
									string empty10 = string.Empty;
									if (Common.GetSMTPServerSettingsFromXML("", ref empty9, ref empty8, ref empty10))
									{
										Valuestore.EmailUserName = empty10;
									}
								}
								SmtpClient smtpClient3 = new SmtpClient(text);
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
								flag = true;
								smtpClient3 = null;
								attachment2.Dispose();
								mailMessage.Attachments.Clear();
							}
							catch (SmtpFailedRecipientsException ex7)
							{
								flag = false;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex7.Message);
								text2 = "Failed to deliver message to following recipients.";
								for (int l = 0; l <= ex7.InnerExceptions.Length - 1; l++)
								{
									ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + ex7.InnerExceptions[l].FailedRecipient, ex7.Message);
									text2 = text2 + Environment.NewLine + ex7.InnerExceptions[l].FailedRecipient;
								}
							}
							catch (SmtpException ex8)
							{
								flag = false;
								text2 += ex8.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", ex8.Message);
							}
							catch (Exception ex9)
							{
								flag = false;
								text2 += ex9.Message;
								ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex9.Message);
							}
						}
					}
				}
				else
				{
					text2 += "SMTP Server name is not set.";
					ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "SMTP Server name is not set.");
					flag = false;
				}
			}
			catch (Exception ex10)
			{
				flag = false;
				text2 += ex10.Message;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", text2);
			}
			finally
			{
				ReportStatus = text2;
			}
			return flag;
		}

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
						string[] array = files;
						foreach (string text in array)
						{
							sourceFilePath = text.Substring(zipRootFolder.Length + 1, text.Length - zipRootFolder.Length - 1);

							AddFileToZip(sourceFilePath, text, zipFilePackage);
						}
					}
					if (Directory.GetDirectories(itemToZip).Length != 0)
					{
						string[] directories = Directory.GetDirectories(itemToZip);
						foreach (string itemToZip2 in directories)
						{
							AddFilesAndFolder(itemToZip2, zipFilePackage);
						}
					}
					return;
				}
				if (File.Exists(itemToZip))
				{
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

		public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
		{
			string str = string.Empty;
			string text = string.Empty;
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

				Uri partUri = PackUriHelper.CreatePartUri(new Uri(str, UriKind.Relative));
				if (zipFilePackage.PartExists(partUri))
				{
					zipFilePackage.DeletePart(partUri);
				}
				text = "application/zip";
				switch (Path.GetExtension(sourceFilePath).ToLower())
				{
					case ".xml":
						text = "text/xml";
						break;
					case ".txt":
						text = "text/plain";
						break;
					case ".rtf":
						text = "application/rtf";
						break;
					case ".gif":
						text = "image/gif";
						break;
					case ".jpeg":
						text = "image/jpeg";
						break;
					case ".tiff":
						text = "image/tiff";
						break;
					case ".pdf":
						text = "application/pdf";
						break;
					case ".xls":
						text = "text/richtext";
						break;
					case ".doc":
					case ".docx":
					case ".ppt":
						break;
					default:
						text = "application/octet-stream";
						break;
				}
				PackagePart packagePart = zipFilePackage.CreatePart(partUri, text, CompressionOption.Normal);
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

		public bool ExporttoLocal(DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername,
			bool isZip, string reportName, bool EvalRestriction, string ManagerUserReport = "")
		{
			try
			{
				string fileName = string.Empty;
				string text = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				string path = string.Format("{0}\\settings.xml", text);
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
				if (extension.ToLower() == ".csv")
				{
					text2 = string.Format("{0}\\{1}_{2}.csv", fileName, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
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
				string estring = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(text2), Path.GetFileNameWithoutExtension(text2));
				string ReportStatus = string.Empty;
				if (SendEmail(senderName, recipient, subject, body, extension, smtpServername, text2, isZip, estring, ref ReportStatus, senderName))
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

		private double LoadSizeTotal(string rQuery, DataTable dataTable)
		{
			double num = 0.0;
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
					num += double.Parse(item.Count.ToString());
				}
				return Math.Round(num, 4);
			}
			catch (Exception ex)
			{
				ExceptionUL.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", ex.Message);
				return num;
			}
		}
		#endregion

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

		public bool SendEmailtoOwner(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
		{
			string text = string.Empty;
			bool result = false;
			char separator = ';';
			string text3 = string.Empty;
			smtpServerName = "smtp.office365.com";
			try
			{
				string text2 = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.suite-vendor.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.suite-vendor.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
				string value = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.suite-vendor.example for updates and more products.";
				result = false;
				if (string.IsNullOrEmpty(smtpServerName))
				{
					smtpServerName = "Default";
				}
				text = smtpServerName;
				if (!string.IsNullOrEmpty(text))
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
					string[] array = recipients.Split(separator);
					foreach (string text4 in array)
					{
						if (!string.IsNullOrEmpty(text4))
						{
							mailMessage.To.Add(text4);
						}
					}
					mailMessage.Subject = subject;
					AlternateView item = AlternateView.CreateAlternateViewFromString(body + value, null, "text/plain");
					AlternateView item2 = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + text2, null, "text/html");
					mailMessage.AlternateViews.Add(item);
					mailMessage.AlternateViews.Add(item2);
					mailMessage.Body = body;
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
							string empty2 = string.Empty;
							string empty3 = string.Empty;
							string empty4 = string.Empty;
							if (Common.GetSMTPServerSettingsFromXML("", ref empty3, ref empty2, ref empty4))
							{
								Valuestore.EmailUserName = empty4;
							}
						}
						SmtpClient smtpClient = new SmtpClient(text);
						smtpClient.UseDefaultCredentials = false;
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
						text3 = "Failed to deliver message to following recipients.";
						for (int j = 0; j <= ex.InnerExceptions.Length - 1; j++)
						{
							ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner - Failed to deliver message to " + ex.InnerExceptions[j].FailedRecipient, ex.Message);
							text3 = text3 + Environment.NewLine + ex.InnerExceptions[j].FailedRecipient;
						}
					}
					catch (SmtpException ex2)
					{
						result = false;
						text3 += ex2.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner - SMTPException", ex2.Message);
					}
					catch (Exception ex3)
					{
						result = false;
						text3 += ex3.Message;
						ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner", ex3.Message);
					}
					return result;
				}
				text3 += "SMTP Server name is not set.";
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner", "SMTP Server name is not set.");
				result = false;
				return result;
			}
			catch (Exception ex4)
			{
				result = false;
				text3 += ex4.Message;
				ExceptionUL.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmailtoOwner", text3);
				return result;
			}
			finally
			{
				ReportStatus = text3;
			}
		}
	}
}
