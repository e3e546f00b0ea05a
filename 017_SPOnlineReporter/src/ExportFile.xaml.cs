/*
 * Hosts a WPF dialog that takes an already loaded DataTable of report records and exports it to a
 * local csv, xlsx or html file, publishes it to SharePoint, or both. The actual writing is handed
 * to PublishFile.ExporttoLocal. The constructor stores the client context, records and report
 * details, then fills the profile combo from ProfileManager, and the radio buttons switch their
 * option groups on or off. On OK the form checks its inputs with ValidateFile and refreshes
 * licence state through CheckEval. CheckEval and getLogFOlder write licence limits and flags into
 * the shared static Valuestore, which OkButtonClick then reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using global::MailSuite.Support;
using Microsoft.SharePoint.Client;
using MessageBox = System.Windows.MessageBox;
using Mouse = System.Windows.Input.Mouse;
using Cursors = System.Windows.Input.Cursors;
using ZalvaVik;
using Pelvera.Office.Application.Logging;
using OverwriteCondition = IxneVio.OverwriteCondition;
namespace SPOnlineReporter
{
  /// <summary>
  /// Interaction logic for ExportFile.xaml
  /// </summary>
  public partial class ExportFile : Window
  {
    /// <summary>
    /// The client context, records and site, report and scope strings are kept only to be passed
    /// unchanged to PublishFile.ExporttoLocal when OK is clicked.
    /// </summary>
    ClientContext clientContext;
    DataTable recordsTable = new DataTable();
    private string thissite = string.Empty;
    private string thisreportname = string.Empty;
    private string thisScopename = string.Empty;

    public ExportFile(ClientContext context,DataTable recordsTable, string siteUrl, string reportName, string scopeName)
    {
      InitializeComponent();
      clientContext = context;
      this.recordsTable = recordsTable;
      thissite = siteUrl;
      thisreportname = reportName;
      thisScopename = scopeName;
      getProfiles();
      // Sets the default account text to domain and user joined by a backslash, so domain CORP and
      // user jdoe give CORP\jdoe. getProfiles has already set the same value.
      cmbProfiles.Text = Environment.UserDomainName + "\\" + Environment.UserName;
      // Puts a fixed placeholder in the password box instead of a real password. Choosing a
      // profile replaces it with that profile's stored password.
      txtAppPwd.Password = "StoredCredentials";
    }
    #region Events

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void ErrorHandler(object sender, ExceptionRoutedEventArgs e)
    {

    }

    private void SitePublishRdbChecked(object sender, RoutedEventArgs e)
    {
      // The null check covers Checked events raised while the XAML is still loading, before
      // grpSite is assigned. grpSite is enabled only while FileAppend is checked.
      if (grpSite != null)
      {
        grpSite.IsEnabled = false;
        if (FileAppend.IsChecked == true)
        {
          grpSite.IsEnabled = true;
        }
      }
    }

    private void FileExportRdbChecked(object sender, RoutedEventArgs e)
    {
      // grpFile follows the FileExport option in the same way, and the same null guard applies
      // during loading.
      if (grpFile != null)
      {
        grpFile.IsEnabled = false;
        if (FileExport.IsChecked == true)
        {
          grpFile.IsEnabled = true;
        }
      }
    }

    private void FileAppendRdbChecked(object sender, RoutedEventArgs e)
    {
      // grpSharePoint follows rdbPublish, and the same null guard applies during loading.
      if (grpSharePoint != null)
      {
        grpSharePoint.IsEnabled = false;
        if (rdbPublish.IsChecked == true)
        {
          grpSharePoint.IsEnabled = true;
        }
      }
    }

    private void FileBrowseClick(object sender, RoutedEventArgs e)
    {
      SaveFileDialog sfd = new SaveFileDialog();
      sfd.OverwritePrompt = false;
      sfd.Filter = "Csv file (*.csv)|*.csv|Excel file (*.xlsx)|*.xlsx|Web page (*.html)|*.html";
      sfd.ShowDialog();
      // The file name is copied even if the dialog is cancelled. FileName is then empty, and
      // ValidateFile rejects the empty path when export is chosen.
      txtFileExport.Text = sfd.FileName;
    }

    private void OkButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // This limit was stored by an earlier CheckEval call; the CheckEval call further down
        // refreshes it only after this warning is shown. A value of zero means no warning is
        // shown.
        if (MailSuite.Support.Valuestore.SPEvalLimit != 0)
        {
          if (MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.Evaluation)
          {
            MessageBox.Show(string.Format("This evaluation version exports / publishes only the first {0} records", MailSuite.Support.Valuestore.SPEvalLimit), "Evaluation Limit", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          else
          {
            MessageBox.Show(string.Format("This {0} version exports / publishes only the first {1} records", MailSuite.Support.Valuestore.gstrLicenseType, MailSuite.Support.Valuestore.SPEvalLimit), "Evaluation Limit", MessageBoxButton.OK, MessageBoxImage.Information);
          }
        }
        // The wait cursor is cleared on every exit: after the validation block whether it passes
        // or fails, and in the catch.
        Mouse.OverrideCursor = Cursors.Wait;
        PublishFile publishFile = new PublishFile();
        if (ValidateFile())
        {
          // When rdbOverwrite is checked the condition is overwrite, otherwise rename. The same
          // condition is passed to both the export call and the publish call.
          OverwriteCondition overwriteCondition = OverwriteCondition.overwrite;
          if (rdbOverwrite.IsChecked == true)
          {
            overwriteCondition = OverwriteCondition.overwrite;
          }
          else
          {
            overwriteCondition = OverwriteCondition.rename;
          }
          var fennodexEvaluation = false;
          // Called for its side effects: it refreshes the evaluation type and SPEvalLimit in
          // Valuestore. Its boolean result is ignored here, and only the stored evaluation type
          // decides the flag passed to PublishFile.
          CheckEval(false, "SharePoint Reports", "6.3");
          if (MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.Evaluation)
          {
            fennodexEvaluation = true;
          }
          else
          {
            fennodexEvaluation = false;
          }
          // Export and publish are independent. With both checked, ExporttoLocal runs twice: first
          // as an export with empty publish name and type, then as a publish with the form's
          // publish values.
          if (FileExport.IsChecked == true)
          {
            publishFile.ExporttoLocal(recordsTable, txtFileExport.Text.Trim(), clientContext, cmbExportType.Text.Trim(), PublishCondition.export, overwriteCondition, "", "", thissite, thisreportname, thisScopename, fennodexEvaluation);
          }
          if (FileAppend.IsChecked == true)
          {
            publishFile.ExporttoLocal(recordsTable, txtFileExport.Text.Trim(), clientContext, cmbExportType.Text.Trim(), PublishCondition.publish, overwriteCondition, txtPublishFileName.Text.Trim(), cmbPublishType.Text.Trim(), thissite, thisreportname, thisScopename, fennodexEvaluation);
          }
          if (FileExport.IsChecked == true && FileAppend.IsChecked == true)
          {
            MessageBox.Show("Exported / Published successfully.", "Export / Publish", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          else if (FileExport.IsChecked == true)
          {
            MessageBox.Show("Exported successfully.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          else if (FileAppend.IsChecked == true)
          {
            MessageBox.Show("Published successfully.", "Publish", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          // The window closes only after validation succeeds. If validation fails it stays open so
          // the user can correct the input.
          Close();
        }
        Mouse.OverrideCursor = null;
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;
        // Failures are only written to the error log. No message is shown and the window stays
        // open.
        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
      }
    }

    private void cmbProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        ProfileManager AM = new ProfileManager();
        // Looks up the stored credential for the selected profile and shows its user name and
        // password. A null credential leaves the typed text, trimmed. Any exception is ignored,
        // for example when SelectedItem is null after the list is cleared.
        NetworkCredential cred = (NetworkCredential)AM.GetNetworkCredential(cmbProfiles.SelectedItem.ToString());
        if (cred != null)
        {
          cmbProfiles.Text = cred.UserName;
          txtAppPwd.Password = cred.Password;
        }
        else
        {
          cmbProfiles.Text = cmbProfiles.Text.Trim();
        }
      }
      catch
      {

      }
    }

    private void btnProfileAdd_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        NewUserProfile newItem = new NewUserProfile();
        // ShowDialog blocks until the profile dialog closes. The combo is then rebuilt from
        // ProfileManager so a newly saved profile appears in the list.
        newItem.ShowDialog();
        cmbProfiles.Items.Clear();
        ProfileManager AM = new ProfileManager();
        var profiles = AM.GetProfiles();
        if (profiles.Length != 0)
        {
          foreach (var item in profiles.ToList())
          {
            cmbProfiles.Items.Add(item);
          }
        }
      }
      catch (Exception ex1)
      {
        ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagedProfile", "btnProfileAdd_Click()", ex1.Message);
      }
    }
    #endregion

    #region Methods

    private void getProfiles()
    {
      cmbProfiles.Items.Clear();
      ProfileManager AM = new ProfileManager();
      var profiles = AM.GetProfiles();
      foreach (var item in profiles)
      {
        cmbProfiles.Items.Add(item);
      }
      cmbProfiles.Text = Environment.UserDomainName + "\\" + Environment.UserName;
    }
    /// <summary>
    /// Returns true only if every check for the chosen options passes, and shows a warning for the
    /// first check that fails.
    /// </summary>
    private Boolean ValidateFile()
    {
      if (FileExport.IsChecked == true)
      {
        // An empty path is rejected. Otherwise the folder part must exist: "C:\out\report.csv"
        // gives "C:\out", and a bare root such as "C:\" gives null, which Directory.Exists treats
        // as missing.
        if (txtFileExport.Text.Trim() == "")
        {
          MessageBox.Show("Export path cannot be empty", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
        else if (!Directory.Exists(Path.GetDirectoryName(txtFileExport.Text.Trim())))
        {
          MessageBox.Show("Export path does not exists or not valid", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
        // With export chosen alone, validation ends here. With publish also chosen, the publish
        // checks below still run.
        if (FileAppend.IsChecked != true)
        {
          return true;
        }
      }

      if (FileAppend.IsChecked == true)
      {
        // The site URL is required only while rdbPublish is checked. The user name is required
        // only when rdbPublish is checked and the first user type is selected.
        if (t_site.Text.Trim() == "")
        {
          if (rdbPublish.IsChecked == true)
          {
            MessageBox.Show("Site URL cannot be empty", "Publish", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
          }
        }
        if (cmbUserType.SelectedIndex == 0)
        {
          if (cmbProfiles.Text.Trim() == "")
          {
            if (rdbPublish.IsChecked == true)
            {
              MessageBox.Show("User name cannot be empty", "Publish", MessageBoxButton.OK, MessageBoxImage.Warning);
              return false;
            }
          }
        }
        // The list name is read from cmbExportType and, like the publish file name, is required
        // whenever publish is chosen.
        if (cmbExportType.Text.Trim() == "")
        {
          MessageBox.Show("List name cannot be empty", "Publish", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
        if (txtPublishFileName.Text.Trim() == "")
        {
          MessageBox.Show("Publish file name cannot be empty", "Publish", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
        else if ((txtPublishFileName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1) && (!txtPublishFileName.Text.Trim().Contains('.')))
        {
          MessageBox.Show("Publish file name contains some invalid characters. Remove them and then click 'OK' ", "Publish", MessageBoxButton.OK, MessageBoxImage.Warning);
          return false;
        }
        return true;
      }

      // Reached when neither export nor publish is checked, so OK does nothing except reset the
      // cursor.
      return false;
    }

    /// <summary>
    /// Configures the licence evaluator, stores the licence type, the record limits for the named
    /// module and the licence text in Valuestore, and returns false when the licence has expired or
    /// setup throws.
    /// </summary>
    public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
    {
      Fennodex_LicEvaluation Eval = new Fennodex_LicEvaluation();
      // Builds the evaluator's application folder from four parts under CommonApplicationData,
      // joined with backslashes.
      string ActiveFolder = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
      bool blnEvalValid = true;
      short intEval;
      short shEval;
      try
      {
        if (Eval != null)
        {

          string ErrorLogFile = getLogFOlder();
          Eval.SetAppPath(ActiveFolder);
          Eval.ProductLongName = "Pelvera Office 365 Management Suite";
          Eval.ProductShortName = "Office 365 Suite";
          Eval.ProductVersion = "6.3";
          Eval.ModuleName = strModuleName;
          Eval.ModuleVersion = strModuleVersion;
          // The evaluator's log file goes in a Log subfolder of the folder returned by
          // getLogFOlder.
          Eval.ProductLogFilePath = ErrorLogFile + "\\" + "Log" + "\\" + "Pelvera Office 365 Management Suite" + " ErrorLog" + ".txt";
          Eval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
          bool p = false;
          Eval.SetProductTitle("Pelvera Office 365 Management Suite", ref p);
          // In register mode, a nonzero result from RegisterProduct is cast to the evaluation type
          // and stored; a zero result leaves the stored type as it was. Otherwise Evaluation sets
          // the type directly.
          if (blnRegisterProduct)
          {
            shEval = (short)Eval.RegisterProduct();
            if (shEval != 0)
            {
              MailSuite.Support.Valuestore.gFennodexEvalType = (MailSuite.Support.Valuestore.FENNODEXEvalType)shEval;
            }
          }
          else
          {
            intEval = 1;
            MailSuite.Support.Valuestore.gFennodexEvalType = Eval.Evaluation("Office 365 Suite", "6.3", intEval);
          }

          try
          {
            // Each module name reads its own limits from LicenseLimit. A missing key or a
            // non-numeric value stores 0, and zero is the value OkButtonClick treats as no
            // warning.
            if (strModuleName == "Exchange Reports")
            {
              try
              {
                MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(Eval.LicenseLimit["records"]);
              }
              catch
              {
                MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
              }
            }
            else if (strModuleName == "SharePoint Reports")
            {
              try
              {
                MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(Eval.LicenseLimit["records"]);
              }
              catch
              {
                MailSuite.Support.Valuestore.SPEvalLimit = 0;

              }
            }
            else if (strModuleName == "Audit and Compliance Reports")
            {
              try
              {
                MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(Eval.LicenseLimit["records"]);
              }
              catch
              {
                MailSuite.Support.Valuestore.AuditEvalLimit = 0;

              }
            }
            else if (strModuleName == "Microsoft Teams Reports")
            {
              try
              {
                MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(Eval.LicenseLimit["records"]);
              }
              catch
              {
                MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;

              }
            }
            else if (strModuleName == "Office 365 Export")
            {
              try
              {

                // For modules with several keys, one missing or non-numeric key sets every limit
                // of that module to 0, including values already parsed.
                MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(Eval.LicenseLimit["mailboxes"]);
                MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(Eval.LicenseLimit["public folders"]);
                MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(Eval.LicenseLimit["subfolders"]);
              }
              catch
              {
                MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;

              }
            }
            else if (strModuleName == "Office 365 Manager")
            {
              try
              {
                MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(Eval.LicenseLimit["mailboxes"]);
                MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(Eval.LicenseLimit["admin roles"]);
                MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(Eval.LicenseLimit["groups"]);
                MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(Eval.LicenseLimit["records"]);
                MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(Eval.LicenseLimit["user accounts"]);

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
          catch { }

          MailSuite.Support.Valuestore.gstrLicenseType = Eval.LicenseType;
          MailSuite.Support.Valuestore.gstrLicenseDisplayName = Eval.LicenseDisplayName;
          MailSuite.Support.Valuestore.gstrLicenseDescription = Eval.LicenseDescription;
          MailSuite.Support.Valuestore.gstrCustomerName = Eval.CustomerName;
          MailSuite.Support.Valuestore.gblnEvalExpired = Eval.IsEvalPeriodExpired;
          // An expired evaluation period makes the method return false, whatever licence type the
          // switch then finds.
          if (MailSuite.Support.Valuestore.gblnEvalExpired)
            blnEvalValid = false;

          switch (MailSuite.Support.Valuestore.gFennodexEvalType)
          {
            // EvalOver also forces the expired flag and the false result. Evaluation and Expiry
            // store the total period, and store the current day only while the licence is not
            // expired.
            case MailSuite.Support.Valuestore.FENNODEXEvalType.EvalOver:
              MailSuite.Support.Valuestore.giMaxEvalDays = Eval.GetTotalPeriod();
              MailSuite.Support.Valuestore.gblnEvalExpired = true;
              blnEvalValid = false;
              break;
            case MailSuite.Support.Valuestore.FENNODEXEvalType.Evaluation:
              MailSuite.Support.Valuestore.giMaxEvalDays = Eval.GetTotalPeriod();
              //If License is not expired
              if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                MailSuite.Support.Valuestore.giNthEvalDay = Eval.GetNthDay();

              // With a total period of 30, the message begins "This is a 30-day evaluation
              // version"; the expiry message is the same text plus a trailing space.
              MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";

              MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";
              break;
            case MailSuite.Support.Valuestore.FENNODEXEvalType.Expiry:
              MailSuite.Support.Valuestore.giMaxEvalDays = Eval.GetTotalPeriod();
              //If License is not expired
              if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                MailSuite.Support.Valuestore.giNthEvalDay = Eval.GetNthDay();

              break;
            case MailSuite.Support.Valuestore.FENNODEXEvalType.Corporate:
              MailSuite.Support.Valuestore.GB_IsCorporate = true;
              break;
            case MailSuite.Support.Valuestore.FENNODEXEvalType.Full:
              MailSuite.Support.Valuestore.GB_FullVersion = true;
              break;
          }
          Eval = null;
          // GB_FullVersion is recomputed here from the licence type, so the Full case above is
          // confirmed and every other type besides Corporate, Expiry and FreeDowngrade resets it
          // to false.
          if (MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.Corporate || MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.Full || MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.Expiry || MailSuite.Support.Valuestore.gFennodexEvalType == MailSuite.Support.Valuestore.FENNODEXEvalType.FreeDowngrade)
          {
            MailSuite.Support.Valuestore.GB_FullVersion = true;
          }
          else
          {
            MailSuite.Support.Valuestore.GB_FullVersion = false;
          }
        }
      }
      catch (Exception)
      {
        // Any failure while setting up the evaluator shows a warning and returns false.
        MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
        if (Eval != null)
        {
          Eval = null;
        }
        blnEvalValid = false;
      }
      return blnEvalValid;
    }
    /// <summary>
    /// Read the log folder path from Settings.xml
    /// </summary>
    /// <returns>string</returns>
    public static string getLogFOlder()
    {
      // Reads the log folder from settings.xml in the Config folder and creates both the Config
      // folder and the log folder if they are missing. Errors are logged and whatever path was
      // found so far is returned.
      string strlogFolder = string.Empty;
      try
      {
        string MailAppPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
        if (!Directory.Exists(MailAppPath))
        {
          Directory.CreateDirectory(MailAppPath);
        }
        string SettingsFile = string.Format("{0}\\settings.xml", MailAppPath);
        if (!System.IO.File.Exists(SettingsFile))
        {
          // Without settings.xml, the default is a folder under CommonDocuments.
          strlogFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
        }
        else
        {
          var doc = System.Xml.Linq.XDocument.Load(SettingsFile);
          // Every AppdataFolder element is visited, so the last Location read wins. An element
          // without Location throws inside the loop; that is logged and the earlier value is kept.
          foreach (var product in doc.Descendants("AppdataFolder"))
          {
            try
            {
              strlogFolder = product.Element("Location").Value;
            }
            catch (Exception ex)
            {
              ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
            }
          } // foreach

        }
        // If no Location was found, the path is still empty and creating it throws. The exception
        // is logged and the empty string is returned.
        if (!Directory.Exists(strlogFolder))
        {
          Directory.CreateDirectory(strlogFolder);
        }
      }
      catch (Exception ex)
      {
        ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
      }
      return strlogFolder;
    }
    #endregion
  }
}
