/*
 * Exports one mailbox item, loaded through Exchange Web Services, into a PST file, and picks the
 * route by the item's class. Mail-like classes go to a writer object in a single call that carries
 * sender, recipient, date, body and attachment data. Contacts, appointments, meeting requests and
 * tasks are rebuilt as Outlook items inside a named subfolder of the store opened at the export
 * path. Attachments are first saved to disk by shared helpers, and those files are deleted once
 * the item is done. A successful export raises the shared counters and adds an ExportedFiles
 * entry; an item without such an entry, or one that throws, is recorded as failed.
 */
using MailArchiver;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Pelvera.PSTWriter;
using outlook = Microsoft.Office.Interop.Outlook;
namespace PSTTaskRunner
{
    public partial class PSTRunner : Form
    {

        /// <summary>
        /// All inputs come from reqProp: the service and item id to bind, the typed item passed
        /// alongside as correspondingItem, the PST path, the target folder name and path, the
        /// Outlook session and the mailbox identity. Nothing is returned. Results show up in
        /// exportedRecords, processedItems, exportedFilesList and failedItemsList, and screen
        /// updates go through Control.Invoke.
        /// </summary>
        private void ExportItemToPst(RequiredProperties reqProp)
        {
            #region each index
            // Declared outside the try so the outer catch can pass whatever was captured to
            // RecordFailedItem. Both stay empty if Bind or the subject lookup fails before they
            // are set, and itemClass is only filled after the subject step.
            string subject = string.Empty;
            string itemClass = string.Empty;
            try
            {
                // Bind makes one server call and loads the item with its default properties. The
                // helpers below also receive reqProp.correspondingItem, the typed item that the
                // contact, appointment, meeting and task branches cast and read directly. A failed
                // bind goes straight to the outer catch with subject and itemClass still empty.
                Item itemToDOwnload = Item.Bind(reqProp.ItemService, new ItemId(reqProp.itemToDOwnload));
                // Joins every character that is invalid in a file name or a path on this platform
                // into one string. Characters found in both sets appear twice, which does no harm
                // inside a regex character class.
                string regTopic = string.Format("{0}{1}", new string(Path.GetInvalidFileNameChars()), new string(Path.GetInvalidPathChars()));
                // Regex.Escape stops characters such as the backslash from changing the meaning of
                // the class, so the pattern matches any single invalid character and nothing else.
                Regex regSubject = new Regex(string.Format("[{0}]", Regex.Escape(regTopic)));
                string fileName = "";
                try
                {
                    // The subject feeds two values: subject, used for display and for the PST
                    // item, and fileName, used as the base name when attachments are saved. If the
                    // lookup throws, both stay empty and the export goes on with an empty name.
                    fileName = GetItemFieldValue(itemToDOwnload, "Subject", reqProp.ItemService, false, reqProp.correspondingItem).ToString();
                    subject = fileName;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()", ex.Message);
                }
                // Strips the invalid characters so fileName can be used to build file paths. For a
                // subject "Re: Q1/Q2?" the colon, slash and question mark are removed, giving "Re
                // Q1Q2", while subject keeps the original text.
                fileName = regSubject.Replace(fileName, "");
                itemClass = itemToDOwnload.ItemClass;
                // Filled through ref by SaveAttachments or SaveFileAttachment. Each Key is read as
                // a path on disk: the Outlook branches attach that file, the mail writer receives
                // the whole list, and the cleanup after the branches deletes every file still
                // present.
                List<KeyValuePair<string, string>> attachments_24_01 = new List<KeyValuePair<string, string>>();
                #region mails
                // Matching here uses Contains on the lower-cased class, so derived classes such as
                // IPM.Note.SMIME also take this branch, while the other branches test for exact
                // equality. None of the exact classes contains any of these four stems, so at most
                // one branch runs for an item.
                if (itemToDOwnload.ItemClass.ToLower().Contains("ipm.note") || itemToDOwnload.ItemClass.ToLower().Contains("ipm.fax") || itemToDOwnload.ItemClass.ToLower().Contains("ipm.sharing") || itemToDOwnload.ItemClass.ToLower().Contains("ipm.groupmailbox"))
                {
                    // Control.Invoke runs the delegate on the thread that owns the label. This is
                    // how the method shows the status line, puts the subject in the caption and
                    // sets the type icon.
                    exportStatusLabel.Invoke((MethodInvoker)delegate { exportStatusLabel.Show(); label15.Text = subject; pictureBox1.BackgroundImage = Resources.mail; });
                    if (itemToDOwnload.Attachments.Count > 0)
                    {
                        // Attachments are written to disk before the writer call so their paths
                        // are already in attachments_24_01 when mainValue receives the list.
                        SaveAttachments(itemToDOwnload, reqProp.xmlDetails, fileName, regSubject, reqProp.ItemService, ref attachments_24_01, reqProp.correspondingItem);
                    }
                    // A new writer object is created for each item, and it gets all of its data in
                    // the single mainValue call further down.
                    Writer.WriterClass objWriter = new Writer.WriterClass();
                    // The sender and each recipient group come from helpers that take both the
                    // bound item and correspondingItem. The check before the write treats a null
                    // result from any of them as a reason to skip writing this item.
                    EmailAddress senderEmail = GetItemSender(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem);
                    List<string> senderNames = new List<string>();
                    List<string> senderMail = new List<string>();
                    // A null sender is only logged here. The block below then throws on its first
                    // property access, its catch logs a second time, both sender lists stay empty,
                    // and the write further down is skipped by its own null check.
                    if (senderEmail == null)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Diagnostic - sender", "sender null");
                    }
                    try
                    {
                        string sendername = string.Empty;
                        // The sender adds one entry to each list. An empty name becomes "No Name",
                        // and an empty address is replaced by that name. A sender named "Desk"
                        // with no address therefore gives senderNames ["Desk"] and senderMail
                        // ["Desk"]; with neither value, both lists hold "No Name".
                        if (string.IsNullOrEmpty(senderEmail.Name))
                        {
                            sendername = "No Name";
                        }
                        else
                        {
                            sendername = senderEmail.Name;
                        }
                        senderNames.Add(sendername);
                        if (string.IsNullOrEmpty(senderEmail.Address))
                        {
                            senderMail.Add(sendername);
                        }
                        else
                        {
                            senderMail.Add(senderEmail.Address);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EachRowIndex()_sender", ex.Message);
                    }
                    // To, Cc and Bcc are handled by three copies of the same pattern. Names and
                    // addresses go into two lists that line up by index, with the same "No Name"
                    // and name-for-address fallbacks used for the sender.
                    EmailAddressCollection emailCollectionTo = GetToRecipients(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem);
                    List<string> toEmailNames = new List<string>();
                    List<string> toEmailAddress = new List<string>();
                    // The outer try catches a failure of the whole enumeration, while the inner
                    // try lets one unreadable recipient be logged and skipped without losing the
                    // others in the same collection.
                    try
                    {
                        // foreach throws at once on a null collection. The outer catch logs it,
                        // both lists stay empty, and the null check before the write stops this
                        // item.
                        foreach (EmailAddress email in emailCollectionTo)
                        {
                            try
                            {
                                string emailname = string.Empty;
                                // Example: a recipient with no name and address "addr1" adds "No
                                // Name" to toEmailNames and "addr1" to toEmailAddress; a recipient
                                // with neither value adds "No Name" to both lists.
                                if (string.IsNullOrEmpty(email.Name))
                                {
                                    emailname = "No Name";
                                }
                                else
                                {
                                    emailname = email.Name;
                                }
                                toEmailNames.Add(emailname);
                                if (string.IsNullOrEmpty(email.Address))
                                {
                                    toEmailAddress.Add(emailname);
                                }
                                else
                                {
                                    toEmailAddress.Add(email.Address);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Diagnostic - To", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EachRowIndex()_to", ex.Message);
                    }
                    // Cc recipients follow the To pattern, and a null collection here also stops
                    // the write below.
                    EmailAddressCollection emailCollectionCc = GetCcRecipients(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem);
                    List<string> ccEmailNames = new List<string>();
                    List<string> ccEmailAddress = new List<string>();
                    try
                    {
                        foreach (EmailAddress email in emailCollectionCc)
                        {
                            try
                            {
                                string emailname = string.Empty;
                                if (string.IsNullOrEmpty(email.Name))
                                {
                                    emailname = "No Name";
                                }
                                else
                                {
                                    emailname = email.Name;
                                }
                                ccEmailNames.Add(emailname);
                                if (string.IsNullOrEmpty(email.Address))
                                {
                                    ccEmailAddress.Add(emailname);
                                }
                                else
                                {
                                    ccEmailAddress.Add(email.Address);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Diagnostic - Cc", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EachRowIndex()_cc", ex.Message);
                    }
                    // Bcc recipients follow the same pattern. They reach only the mail writer,
                    // because the other branches read attendees straight from the typed item.
                    EmailAddressCollection emailCollectionBcc = GetBccRecipients(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem);
                    List<string> bccEmailNames = new List<string>();
                    List<string> bccEmailAddress = new List<string>();
                    try
                    {
                        foreach (EmailAddress email in emailCollectionBcc)
                        {
                            try
                            {
                                string emailname = string.Empty;
                                if (string.IsNullOrEmpty(email.Name))
                                {
                                    emailname = "No Name";
                                }
                                else
                                {
                                    emailname = email.Name;
                                }
                                bccEmailNames.Add(emailname);
                                if (string.IsNullOrEmpty(email.Address))
                                {
                                    bccEmailAddress.Add(emailname);
                                }
                                else
                                {
                                    bccEmailAddress.Add(email.Address);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Diagnostic - Bcc", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EachRowIndex()_bcc", ex.Message);
                    }
                    // The four FILETIME structs start zeroed and are passed to the writer as they
                    // stand if a lookup fails.
                    System.Runtime.InteropServices.ComTypes.FILETIME creation = new System.Runtime.InteropServices.ComTypes.FILETIME();
                    System.Runtime.InteropServices.ComTypes.FILETIME lastmod = new System.Runtime.InteropServices.ComTypes.FILETIME();
                    System.Runtime.InteropServices.ComTypes.FILETIME lastsent = new System.Runtime.InteropServices.ComTypes.FILETIME();
                    System.Runtime.InteropServices.ComTypes.FILETIME lastrec = new System.Runtime.InteropServices.ComTypes.FILETIME();
                    // The lookups run in a fixed order inside one try, so the first failure stops
                    // the rest. If DateTimeReceived throws, creation and lastmod keep their values
                    // while lastrec and lastsent stay zeroed, and the mail is still written.
                    try
                    {
                        creation = GetItemFileTime(itemToDOwnload, "DateTimeCreated", reqProp.ItemService, reqProp.correspondingItem);
                        lastmod = GetItemFileTime(itemToDOwnload, "DateTimeModified", reqProp.ItemService, reqProp.correspondingItem);
                        lastrec = GetItemFileTime(itemToDOwnload, "DateTimeReceived", reqProp.ItemService, reqProp.correspondingItem);
                        lastsent = GetItemFileTime(itemToDOwnload, "DateTimeSent", reqProp.ItemService, reqProp.correspondingItem);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EachRowIndex()_dates", ex.Message);
                    }
                    // The writer gets its own log file path: a fixed file name inside the same Log
                    // folder under logFolder that the shared logger is pointed at.
                    string errLogPath = string.Format("{0}\\Log\\Northwind Office 365 Management Suite ErrorLog.txt", logFolder);
                    // Mail is written only when the sender and all three recipient collections
                    // were obtained. Otherwise nothing is counted or added to exportedFilesList,
                    // and the check near the end of the try records the item in failedItemsList.
                    if (senderEmail != null && emailCollectionTo != null && emailCollectionCc != null && emailCollectionBcc != null)
                    {
                        // The class is passed as "IPM.Note" whatever the source class was, so a
                        // fax, sharing or group mailbox message is stored with the note class.
                        // Read state, importance, sensitivity and body are fetched by helpers at
                        // this point, and creation is passed for two of the date arguments.
                        objWriter.mainValue(reqProp.exportPath, "IPM.Note", subject, IsItemRead(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem), GetImportanceLevel(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem), 0, GetSensitivityLevel(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem), senderNames, senderMail, toEmailNames, toEmailAddress, ccEmailNames, ccEmailAddress, bccEmailNames, bccEmailAddress, creation, creation, lastmod, lastrec, lastsent, GetBodyText(itemToDOwnload, reqProp.ItemService, true, reqProp.correspondingItem), reqProp.fpPathString, attachments_24_01, statusMessage, errLogPath, true);
                        // The counters are fields shared across calls. They and the ExportedFiles
                        // entry are updated only after mainValue returns without throwing.
                        exportedRecords++;
                        processedItems++;
                        // The ExportedFiles entry ties the item id to its folder and mailbox. The
                        // lookup after the branches searches for this id to decide whether the
                        // item counts as failed.
                        ExportedFiles exportF = new ExportedFiles();
                        exportF.FolderId = reqProp.FolderId;
                        exportF.ItemId = itemToDOwnload.Id.ToString();
                        exportF.MailboxAddress = reqProp.ImpersonateUserId;
                        exportedFilesList.Add(exportF);
                    }
                }
                #endregion mails
                #region contacts
                // Contacts are rebuilt as Outlook ContactItem objects instead of going through the
                // writer, so reqProp.OutlookObject must hold a live Outlook session. The whole
                // branch sits in one try, so any failure in it is logged as "contacts" and leaves
                // the item uncounted.
                if (itemToDOwnload.ItemClass.ToLower() == "ipm.contact")
                {
                    try
                    {
                        exportStatusLabel.Invoke((MethodInvoker)delegate { exportStatusLabel.Show(); label15.Text = subject; pictureBox1.BackgroundImage = Resources.contact; });
                        outlook.Store storeInfo = null;
                        string picturePath = string.Empty;
                        // AddStore attaches the PST at exportPath to the Outlook session and
                        // creates the file if it does not exist. It is called again for each
                        // contact, appointment, meeting or task item. The Stores scan then finds
                        // the store by exact string equality on FilePath and keeps the last match.
                        // If nothing matches, storeInfo stays null and GetRootFolder throws.
                        reqProp.OutlookObject.Session.AddStore(reqProp.exportPath);
                        foreach (outlook.Store store in reqProp.OutlookObject.Session.Stores)
                        {
                            if (store.FilePath == reqProp.exportPath)
                            {
                                storeInfo = store;
                            }
                        }
                        outlook.Folder root = (outlook.Folder)storeInfo.GetRootFolder();
                        // The default Contacts folder is stored back on reqProp, so the caller's
                        // object sees it after this call.
                        reqProp.ContactsFolder = (outlook.Folder)storeInfo.GetDefaultFolder(outlook.OlDefaultFolders.olFolderContacts);
                        outlook.Folder contactFolder = null;
                        bool hasFolder = false;
                        try
                        {
                            // Looks for an existing subfolder named reqProp.folderName under the
                            // default Contacts folder. The loop does not stop at a match, so the
                            // last folder with that name wins. A failing name read on one folder
                            // is logged and the scan goes on.
                            foreach (outlook.Folder folder in reqProp.ContactsFolder.Folders)
                            {
                                try
                                {
                                    if (folder.Name == reqProp.folderName)
                                    {
                                        contactFolder = folder;
                                        hasFolder = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "contacts", ex.Message);
                                }
                            }
                            // The named subfolder is created only when the scan found none, so
                            // later items with the same folderName reuse it. If the scan itself
                            // threw, contactFolder can stay null, and Items.Add below then throws
                            // into the branch's catch.
                            if (!hasFolder)
                            {
                                contactFolder = reqProp.ContactsFolder.Folders.Add(reqProp.folderName, outlook.OlDefaultFolders.olFolderContacts) as outlook.Folder;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()", ex.Message);
                        }
                        // The cast requires correspondingItem to be the typed EWS Contact for this
                        // item. Any other type throws InvalidCastException into the branch's
                        // catch, and the contact is not saved.
                        Microsoft.Exchange.WebServices.Data.Contact con = (Microsoft.Exchange.WebServices.Data.Contact)reqProp.correspondingItem;
                        // Items.Add creates the contact in the named subfolder; it is stored only
                        // when Save runs. Scalar fields are copied one to one, and each phone,
                        // address and e-mail slot below has its own try, so one unreadable entry
                        // does not stop the others.
                        outlook.ContactItem contactItem = contactFolder.Items.Add(outlook.OlItemType.olContactItem) as outlook.ContactItem;
                        contactItem.FirstName = con.GivenName;
                        contactItem.LastName = con.Surname;
                        contactItem.FullName = con.DisplayName;
                        contactItem.JobTitle = con.JobTitle;
                        contactItem.CompanyName = con.CompanyName;
                        contactItem.OfficeLocation = con.OfficeLocation;
                        contactItem.Department = con.Department;
                        contactItem.ManagerName = con.Manager;
                        contactItem.MiddleName = con.MiddleName;
                        contactItem.NickName = con.NickName;
                        contactItem.Subject = con.Subject;
                        contactItem.Spouse = con.SpouseName;
                        try
                        {
                            // Each phone key is copied only when the contact's PhoneNumbers
                            // dictionary holds it, and the Outlook field is left untouched
                            // otherwise. The same check-then-read pattern repeats for every key
                            // below, each with its own log label.
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone))
                            {
                                contactItem.BusinessTelephoneNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_businessphone", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.MobilePhone))
                            {
                                contactItem.MobileTelephoneNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.MobilePhone];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_mobilephone", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.AssistantPhone))
                            {
                                contactItem.AssistantTelephoneNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.AssistantPhone];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_assistantphone", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone))
                            {
                                contactItem.HomeTelephoneNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_homephone", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone2))
                            {
                                contactItem.Home2TelephoneNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone2];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_home2phone", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.PrimaryPhone))
                            {
                                contactItem.PrimaryTelephoneNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.PrimaryPhone];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_primaryphone", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessFax))
                            {
                                contactItem.BusinessFaxNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessFax];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_businessfax", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomeFax))
                            {
                                contactItem.HomeFaxNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomeFax];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_homefax", ex.Message);
                        }
                        try
                        {
                            if (con.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.OtherTelephone))
                            {
                                contactItem.OtherTelephoneNumber = con.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.OtherTelephone];
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_otherphone", ex.Message);
                        }
                        try
                        {
                            // Business and home addresses copy street, city, state, postal code
                            // and country from one PhysicalAddressEntry each. A failure part-way
                            // leaves the fields already assigned in place and skips the rest of
                            // that address.
                            if (con.PhysicalAddresses.Contains(Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business))
                            {
                                Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry businessaddress = con.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business];
                                contactItem.BusinessAddressStreet = businessaddress.Street;
                                contactItem.BusinessAddressCity = businessaddress.City;
                                contactItem.BusinessAddressState = businessaddress.State;
                                contactItem.BusinessAddressPostalCode = businessaddress.PostalCode;
                                contactItem.BusinessAddressCountry = businessaddress.CountryOrRegion;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_physicaladdresskey", ex.Message);
                        }
                        try
                        {
                            if (con.PhysicalAddresses.Contains(Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home))
                            {
                                Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry homeaddress = con.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home];
                                contactItem.HomeAddressStreet = homeaddress.Street;
                                contactItem.HomeAddressCity = homeaddress.City;
                                contactItem.HomeAddressState = homeaddress.State;
                                contactItem.HomeAddressPostalCode = homeaddress.PostalCode;
                                contactItem.HomeAddressCountry = homeaddress.CountryOrRegion;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_physicaladdresskeyhome", ex.Message);
                        }
                        try
                        {
                            if (con.EmailAddresses.Contains(EmailAddressKey.EmailAddress1))
                            {
                                contactItem.Email1Address = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1].Address;
                                // The address type is the enum name as text, so
                                // MailboxType.Mailbox becomes "Mailbox". MailboxType is nullable
                                // and .Value throws when it has no value. In that case the
                                // Email1Address set on the line above stays, the type and display
                                // name are skipped, and the failure is logged.
                                contactItem.Email1AddressType = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1].MailboxType.Value.ToString();
                                contactItem.Email1DisplayName = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1].Name;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_emailaddress1", ex.Message);
                        }
                        try
                        {
                            if (con.EmailAddresses.Contains(EmailAddressKey.EmailAddress2))
                            {
                                contactItem.Email2Address = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2].Address;
                                contactItem.Email2AddressType = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2].MailboxType.Value.ToString();
                                contactItem.Email2DisplayName = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2].Name;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_emailaddress2", ex.Message);
                        }
                        try
                        {
                            if (con.EmailAddresses.Contains(EmailAddressKey.EmailAddress3))
                            {
                                contactItem.Email3Address = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress3].Address;
                                contactItem.Email3AddressType = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress3].MailboxType.Value.ToString();
                                contactItem.Email3DisplayName = con.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress3].Name;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()_emailaddress3", ex.Message);
                        }
                        try
                        {
                            // The attachment collection is loaded explicitly, and the loop loads
                            // the content of each photo attachment before
                            // GetContactPictureAttachment is asked for the picture.
                            con.Load(new PropertySet(
                           ItemSchema.Attachments));
                            foreach (Attachment attachment in con.Attachments)
                            {
                                // The as-cast gives null for an attachment that is not a
                                // FileAttachment. Reading IsContactPhoto on it then throws into
                                // this block's catch, and no picture is added.
                                if ((attachment as FileAttachment).IsContactPhoto)
                                {
                                    attachment.Load();
                                }
                            }
                            FileAttachment pictureAttachment = con.GetContactPictureAttachment();
                            if (pictureAttachment != null)
                            {
                                // SaveFileAttachment writes the photo to disk and returns its
                                // path. AddPicture reads that file only if it exists, and the file
                                // is deleted after the contact has been saved.
                                picturePath = SaveFileAttachment(pictureAttachment, fileName, reqProp.xmlDetails, itemToDOwnload, regSubject, reqProp.ItemService, ref attachments_24_01, reqProp.correspondingItem);
                                try
                                {
                                    if (File.Exists(picturePath))
                                    {
                                        contactItem.AddPicture(picturePath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("psttaskrunner", "EnumerateItems()_pic", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()", ex.Message);
                        }
                        // Save commits the contact into the PST subfolder. It runs even when the
                        // photo step failed, but an exception here goes to the branch's catch and
                        // the item is not counted.
                        contactItem.Save();
                        // The photo file is removed only after Save. If the same path is also in
                        // attachments_24_01, the File.Exists check in the cleanup skips it there.
                        if (File.Exists(picturePath))
                        {
                            File.Delete(picturePath);
                        }
                        // Counting comes after the contact and its photo file are handled, so a
                        // failure anywhere earlier in the branch leaves the item to the
                        // failed-item check.
                        exportedRecords++;
                        processedItems++;
                        ExportedFiles exportF = new ExportedFiles();
                        exportF.FolderId = reqProp.FolderId;
                        exportF.ItemId = itemToDOwnload.Id.ToString();
                        exportF.MailboxAddress = reqProp.ImpersonateUserId;
                        exportedFilesList.Add(exportF);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "contacts", ex.Message);
                    }
                }
                #endregion contacts
                #region appointments
                // Appointments take the same store and subfolder steps as contacts, under the
                // default Calendar folder, but without a try around the whole branch. A missing
                // store, a null folder, a failed cast or a failed Save ends in the outer catch and
                // RecordFailedItem.
                if (itemToDOwnload.ItemClass.ToLower() == "ipm.appointment")
                {
                    exportStatusLabel.Invoke((MethodInvoker)delegate { exportStatusLabel.Show(); label15.Text = subject; pictureBox1.BackgroundImage = Resources.calendar; });
                    outlook.Store storeInfo = null;
                    reqProp.OutlookObject.Session.AddStore(reqProp.exportPath);
                    foreach (outlook.Store store in reqProp.OutlookObject.Session.Stores)
                    {
                        if (store.FilePath == reqProp.exportPath)
                        {
                            storeInfo = store;
                        }
                    }
                    outlook.Folder root = (outlook.Folder)storeInfo.GetRootFolder();
                    // As with contacts, the default Calendar folder is stored on reqProp, and the
                    // named subfolder under it is found or added before the item is created.
                    reqProp.CalendarFolder = (outlook.Folder)storeInfo.GetDefaultFolder(outlook.OlDefaultFolders.olFolderCalendar);
                    outlook.Folder calendarFolder = null;
                    bool hasFolder = false;
                    try
                    {
                        foreach (outlook.Folder folder in reqProp.CalendarFolder.Folders)
                        {
                            try
                            {
                                if (folder.Name == reqProp.folderName)
                                {
                                    calendarFolder = folder;
                                    hasFolder = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "calendar", ex.Message);
                            }
                        }
                        if (!hasFolder)
                        {
                            calendarFolder = reqProp.CalendarFolder.Folders.Add(reqProp.folderName, outlook.OlDefaultFolders.olFolderCalendar) as outlook.Folder;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()", ex.Message);
                    }
                    // The typed EWS Appointment comes from correspondingItem. Subject, start, end,
                    // all-day flag, body text, duration, importance and location are copied onto a
                    // new item created in the subfolder, which is stored only when Save runs.
                    Microsoft.Exchange.WebServices.Data.Appointment appointment = (Microsoft.Exchange.WebServices.Data.Appointment)reqProp.correspondingItem;
                    outlook.AppointmentItem appointmentItem = calendarFolder.Items.Add(outlook.OlItemType.olAppointmentItem) as outlook.AppointmentItem;
                    appointmentItem.Subject = appointment.Subject;
                    appointmentItem.Start = (DateTime)appointment.Start;
                    appointmentItem.End = (DateTime)appointment.End;
                    appointmentItem.AllDayEvent = appointment.IsAllDayEvent;
                    appointmentItem.Body = appointment.Body.Text;
                    // The int cast truncates the duration to whole minutes, so 90 minutes 30
                    // seconds becomes 90.
                    appointmentItem.Duration = (int)appointment.Duration.TotalMinutes;
                    // The enum cast maps by numeric value, so it relies on the EWS and Outlook
                    // importance enums numbering low, normal and high the same way.
                    appointmentItem.Importance = (outlook.OlImportance)appointment.Importance;
                    appointmentItem.Location = appointment.Location;
                    // Attendees from both lists are added to the Outlook item by address through
                    // Recipients.Add, one call per attendee.
                    foreach (Microsoft.Exchange.WebServices.Data.Attendee recipient in appointment.RequiredAttendees)
                    {
                        appointmentItem.Recipients.Add(recipient.Address);
                        recipient.Name = recipient.Name;
                    }
                    foreach (Microsoft.Exchange.WebServices.Data.Attendee optionalrecipient in appointment.OptionalAttendees)
                    {
                        appointmentItem.Recipients.Add(optionalrecipient.Address);
                        optionalrecipient.Name = optionalrecipient.Name;
                    }
                    // Attachments are saved to disk first, and then each saved file is attached to
                    // the Outlook item by its path. A file that fails to attach is logged and the
                    // others are still added.
                    if (itemToDOwnload.Attachments.Count > 0)
                    {
                        try
                        {
                            SaveAttachments(itemToDOwnload, reqProp.xmlDetails, fileName, regSubject, reqProp.ItemService, ref attachments_24_01, reqProp.correspondingItem);
                            // No other branch runs for an appointment, so attachments_24_01 is
                            // empty before SaveAttachments, and the loop attaches exactly the
                            // files that call reported.
                            foreach (KeyValuePair<string, string> attach in attachments_24_01)
                            {
                                try
                                {
                                    appointmentItem.Attachments.Add(attach.Key, Type.Missing, Type.Missing, Type.Missing);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems_appointment_attachments", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems_appointment_attachments", ex.Message);
                        }
                    }
                    // GetRecurrencePattern returns the new item's pattern object, which the switch
                    // changes in place before Save.
                    if (appointment.IsRecurring)
                    {
                        Microsoft.Exchange.WebServices.Data.Recurrence rp = appointment.Recurrence;
                        outlook.RecurrencePattern pStandard = (outlook.RecurrencePattern)appointmentItem.GetRecurrencePattern();
                        // The pattern kind is the text after '+' in Recurrence.ToString(). For
                        // text such as "Recurrence+WeeklyPattern" the split gives two parts, and
                        // the case "WeeklyPattern" is chosen.
                        string[] patternType = appointment.Recurrence.ToString().Split('+');
                        // Any other number of parts returns from the whole method, so none of the
                        // later steps runs for this item, Save included.
                        if (patternType.Length != 2)
                        {
                            return;
                        }
                        switch (patternType[1])
                        {
                            // Only the pattern type and the start and end dates are copied.
                            // Interval, days of week and occurrence counts keep Outlook's
                            // defaults. The cast throws if StartDate has no value; a missing
                            // EndDate leaves the series without an end.
                            case "DailyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursDaily;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            case "WeeklyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursWeekly;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            case "MonthlyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursMonthly;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            case "YearlyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursYearly;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            // In this case only the recurrence type is set, and no start or end
                            // date is copied.
                            case "RelativeMonthlyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursMonthNth;
                                break;
                        }
                    }
                    // Save is reached for non-recurring items and for every recurring case. A
                    // pattern name that matches no case leaves the pattern object as
                    // GetRecurrencePattern returned it.
                    appointmentItem.Save();
                    exportedRecords++;
                    processedItems++;
                    ExportedFiles exportF = new ExportedFiles();
                    exportF.FolderId = reqProp.FolderId;
                    exportF.ItemId = itemToDOwnload.Id.ToString();
                    exportF.MailboxAddress = reqProp.ImpersonateUserId;
                    exportedFilesList.Add(exportF);
                }
                // Meeting requests take the same calendar path as appointments, matched on either
                // of two exact classes. They read the typed EWS MeetingRequest instead, and this
                // branch does not copy the all-day flag.
                if (itemToDOwnload.ItemClass.ToLower() == "ipm.meetingrequest" || itemToDOwnload.ItemClass.ToLower()=="ipm.schedule.meeting.request")
                {
                    exportStatusLabel.Invoke((MethodInvoker)delegate { exportStatusLabel.Show(); label15.Text = subject; pictureBox1.BackgroundImage = Resources.calendar; });
                    outlook.Store storeInfo = null;
                    reqProp.OutlookObject.Session.AddStore(reqProp.exportPath);
                    foreach (outlook.Store store in reqProp.OutlookObject.Session.Stores)
                    {
                        if (store.FilePath == reqProp.exportPath)
                        {
                            storeInfo = store;
                        }
                    }
                    outlook.Folder root = (outlook.Folder)storeInfo.GetRootFolder();
                    reqProp.CalendarFolder = (outlook.Folder)storeInfo.GetDefaultFolder(outlook.OlDefaultFolders.olFolderCalendar);
                    outlook.Folder calendarFolder = null;
                    bool hasFolder = false;
                    try
                    {
                        foreach (outlook.Folder folder in reqProp.CalendarFolder.Folders)
                        {
                            try
                            {
                                if (folder.Name == reqProp.folderName)
                                {
                                    calendarFolder = folder;
                                    hasFolder = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "calendar", ex.Message);
                            }
                        }
                        if (!hasFolder)
                        {
                            calendarFolder = reqProp.CalendarFolder.Folders.Add(reqProp.folderName, outlook.OlDefaultFolders.olFolderCalendar) as outlook.Folder;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()", ex.Message);
                    }
                    Microsoft.Exchange.WebServices.Data.MeetingRequest appointment = (Microsoft.Exchange.WebServices.Data.MeetingRequest)reqProp.correspondingItem;
                    // Created in the named calendar subfolder just like an appointment. The
                    // MeetingStatus assignment below is what sets it apart.
                    outlook.AppointmentItem appointmentItem = calendarFolder.Items.Add(outlook.OlItemType.olAppointmentItem) as outlook.AppointmentItem;
                    appointmentItem.Subject = appointment.Subject;
                    appointmentItem.Start = (DateTime)appointment.Start;
                    appointmentItem.End = (DateTime)appointment.End;
                    appointmentItem.Body = appointment.Body.Text;
                    // olMeeting saves the calendar item as a meeting rather than as a plain
                    // appointment.
                    appointmentItem.MeetingStatus = outlook.OlMeetingStatus.olMeeting;
                    appointmentItem.Duration = (int)appointment.Duration.TotalMinutes;
                    appointmentItem.Importance = (outlook.OlImportance)appointment.Importance;
                    appointmentItem.Location = appointment.Location;
                    foreach (Microsoft.Exchange.WebServices.Data.Attendee recipient in appointment.RequiredAttendees)
                    {
                        appointmentItem.Recipients.Add(recipient.Address);
                        recipient.Name = recipient.Name;
                    }
                    foreach (Microsoft.Exchange.WebServices.Data.Attendee optionalrecipient in appointment.OptionalAttendees)
                    {
                        appointmentItem.Recipients.Add(optionalrecipient.Address);
                        optionalrecipient.Name = optionalrecipient.Name;
                    }
                    if (itemToDOwnload.Attachments.Count > 0)
                    {
                        try
                        {
                            SaveAttachments(itemToDOwnload, reqProp.xmlDetails, fileName, regSubject, reqProp.ItemService, ref attachments_24_01, reqProp.correspondingItem);
                            foreach (KeyValuePair<string, string> attach in attachments_24_01)
                            {
                                try
                                {
                                    appointmentItem.Attachments.Add(attach.Key, Type.Missing, Type.Missing, Type.Missing);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems_appointment_attachments", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems_appointment_attachments", ex.Message);
                        }
                    }
                    // Recurrence is copied as in the appointment branch, with the same early
                    // return when the pattern text does not split into two parts.
                    if (appointment.IsRecurring)
                    {
                        Microsoft.Exchange.WebServices.Data.Recurrence rp = appointment.Recurrence;
                        outlook.RecurrencePattern pStandard = (outlook.RecurrencePattern)appointmentItem.GetRecurrencePattern();
                        string[] patternType = appointment.Recurrence.ToString().Split('+');
                        if (patternType.Length != 2)
                        {
                            return;
                        }
                        switch (patternType[1])
                        {
                            case "DailyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursDaily;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            case "WeeklyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursWeekly;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            case "MonthlyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursMonthly;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            case "YearlyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursYearly;
                                pStandard.PatternStartDate = (DateTime)rp.StartDate;
                                if (rp.EndDate.HasValue) pStandard.PatternEndDate = rp.EndDate.Value; else pStandard.NoEndDate = true;
                                break;
                            // As for appointments, a relative monthly pattern sets only the type.
                            case "RelativeMonthlyPattern":
                                pStandard.RecurrenceType = outlook.OlRecurrenceType.olRecursMonthNth;
                                break;
                        }
                    }
                    appointmentItem.Save();
                    exportedRecords++;
                    processedItems++;
                    ExportedFiles exportF = new ExportedFiles();
                    exportF.FolderId = reqProp.FolderId;
                    exportF.ItemId = itemToDOwnload.Id.ToString();
                    exportF.MailboxAddress = reqProp.ImpersonateUserId;
                    exportedFilesList.Add(exportF);
                }
                #endregion appointments
                #region tasks
                // Tasks go to a subfolder of the default Tasks folder, found or created the same
                // way, and taskJournal holds that subfolder. As with calendar items, failures
                // outside the inner tries end in the outer catch.
                if (itemToDOwnload.ItemClass.ToLower() == "ipm.task")
                {
                    exportStatusLabel.Invoke((MethodInvoker)delegate { exportStatusLabel.Show(); label15.Text = subject; pictureBox1.BackgroundImage = Resources.task; });
                    outlook.Store storeInfo = null;
                    reqProp.OutlookObject.Session.AddStore(reqProp.exportPath);
                    foreach (outlook.Store store in reqProp.OutlookObject.Session.Stores)
                    {
                        if (store.FilePath == reqProp.exportPath)
                        {
                            storeInfo = store;
                        }
                    }
                    outlook.Folder root = (outlook.Folder)storeInfo.GetRootFolder();
                    reqProp.TasksFolder = (outlook.Folder)storeInfo.GetDefaultFolder(outlook.OlDefaultFolders.olFolderTasks);
                    outlook.Folder taskJournal = null;
                    bool hasFolder = false;
                    try
                    {
                        foreach (outlook.Folder folder in reqProp.TasksFolder.Folders)
                        {
                            try
                            {
                                if (folder.Name == reqProp.folderName)
                                {
                                    taskJournal = folder;
                                    hasFolder = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "calendar", ex.Message);
                            }
                        }
                        if (!hasFolder)
                        {
                            taskJournal = reqProp.TasksFolder.Folders.Add(reqProp.folderName, outlook.OlDefaultFolders.olFolderTasks) as outlook.Folder;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems()", ex.Message);
                    }
                    // Fields come from the typed EWS Task in correspondingItem. Start and due
                    // dates are copied only when present, and the Outlook fields are left
                    // untouched otherwise.
                    Microsoft.Exchange.WebServices.Data.Task taskRun = (Microsoft.Exchange.WebServices.Data.Task)reqProp.correspondingItem;
                    outlook.TaskItem taskItem = taskJournal.Items.Add(outlook.OlItemType.olTaskItem) as outlook.TaskItem;
                    taskItem.Subject = taskRun.Subject;
                    if (taskRun.StartDate.HasValue)
                    {
                        taskItem.StartDate = taskRun.StartDate.Value;
                    }
                    if (taskRun.DueDate.HasValue)
                    {
                        taskItem.DueDate = taskRun.DueDate.Value;
                    }
                    taskItem.Complete = taskRun.IsComplete;
                    // DateCompleted is set only for complete tasks. The cast throws when
                    // CompleteDate has no value, and the empty catch then leaves the field unset.
                    if (taskRun.IsComplete)
                    {
                        try
                        {
                            taskItem.DateCompleted = (DateTime)taskRun.CompleteDate;
                        }
                        catch { }
                    }
                    // PercentComplete is turned into text and parsed back as an int. 50 gives "50"
                    // and parses, while a fractional value such as 50.5 gives text that int.Parse
                    // rejects, and that exception reaches the outer catch.
                    taskItem.PercentComplete = int.Parse(taskRun.PercentComplete.ToString());
                    taskItem.Body = taskRun.Body.Text;
                    taskItem.Mileage = taskRun.Mileage;
                    taskItem.BillingInformation = taskRun.BillingInformation;
                    // Work figures and reminder settings sit in empty catches, so an exception
                    // while reading or setting them leaves those Outlook fields as they were and
                    // nothing is logged.
                    try
                    {
                        if (taskRun.ActualWork != null)
                        {
                            taskItem.ActualWork = taskRun.ActualWork.Value;
                        }
                        if (taskRun.TotalWork != null)
                        {
                            taskItem.TotalWork = taskRun.TotalWork.Value;
                        }
                    }
                    catch { }
                    try
                    {
                        taskItem.ReminderSet = taskRun.IsReminderSet;
                        taskItem.ReminderTime = taskRun.ReminderDueBy;
                    }
                    catch { }
                    #region status
                    // Each of the five EWS statuses listed maps to its Outlook counterpart. A
                    // status outside the switch leaves the value Outlook gave the new task.
                    try
                    {
                        switch (taskRun.Status)
                        {
                            case Microsoft.Exchange.WebServices.Data.TaskStatus.Completed:
                                taskItem.Status = outlook.OlTaskStatus.olTaskComplete;
                                break;
                            case Microsoft.Exchange.WebServices.Data.TaskStatus.Deferred:
                                taskItem.Status = outlook.OlTaskStatus.olTaskDeferred;
                                break;
                            case Microsoft.Exchange.WebServices.Data.TaskStatus.InProgress:
                                taskItem.Status = outlook.OlTaskStatus.olTaskInProgress;
                                break;
                            case Microsoft.Exchange.WebServices.Data.TaskStatus.NotStarted:
                                taskItem.Status = outlook.OlTaskStatus.olTaskNotStarted;
                                break;
                            case Microsoft.Exchange.WebServices.Data.TaskStatus.WaitingOnOthers:
                                taskItem.Status = outlook.OlTaskStatus.olTaskWaiting;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems_appointment_status", ex.Message);
                    }
                    #endregion status
                    // Attachments are saved and attached the same way as for appointments, and
                    // failures are logged under the same appointment-named entries.
                    if (itemToDOwnload.Attachments.Count > 0)
                    {
                        try
                        {
                            SaveAttachments(itemToDOwnload, reqProp.xmlDetails, fileName, regSubject, reqProp.ItemService, ref attachments_24_01, reqProp.correspondingItem);
                            foreach (KeyValuePair<string, string> attach in attachments_24_01)
                            {
                                try
                                {
                                    taskItem.Attachments.Add(attach.Key, Type.Missing, Type.Missing, Type.Missing);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems_appointment_attachments", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems_appointment_attachments", ex.Message);
                        }
                    }
                    // Task importance goes through a switch rather than a cast: 0 maps to low, 2
                    // to high, and every other value, 1 included, to normal. The default label
                    // sitting between the cases has no effect on which case matches.
                    int impValue = GetImportanceLevel(itemToDOwnload, reqProp.ItemService, reqProp.correspondingItem);
                    switch (impValue)
                    {
                        case 0:
                            taskItem.Importance = outlook.OlImportance.olImportanceLow;
                            break;
                        default:
                            taskItem.Importance = outlook.OlImportance.olImportanceNormal;
                            break;
                        case 2:
                            taskItem.Importance = outlook.OlImportance.olImportanceHigh;
                            break;
                    }
                    // Save, the counters and the ExportedFiles entry come in the same order as in
                    // the other branches, so a throw from Save skips the rest.
                    taskItem.Save();
                    exportedRecords++;
                    processedItems++;
                    ExportedFiles exportF = new ExportedFiles();
                    exportF.FolderId = reqProp.FolderId;
                    exportF.ItemId = itemToDOwnload.Id.ToString();
                    exportF.MailboxAddress = reqProp.ImpersonateUserId;
                    exportedFilesList.Add(exportF);
                }
                #endregion tasks
                // Every saved attachment file is deleted once the item is done, whichever branch
                // produced it. Missing files are skipped, and a file that cannot be deleted is
                // logged while the remaining ones are still tried.
                try
                {
                    foreach (KeyValuePair<string, string> name in attachments_24_01)
                    {
                        try
                        {
                            // The File.Exists check also covers a contact photo that was already
                            // deleted right after the contact was saved.
                            if (File.Exists(name.Key))
                            {
                                File.Delete(name.Key);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "deleteattachments_addtotal", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "deleteattachments_addtotal", ex.Message);
                }
                try
                {
                    // An item counts as exported only if some branch added an ExportedFiles entry
                    // with its id. This catches classes no branch handles, such as IPM.StickyNote,
                    // mail whose sender or recipients were null, and contacts whose branch failed.
                    // An entry from an earlier call with the same id also counts.
                    var eXportedFile = (from eF in exportedFilesList.Cast<ExportedFiles>() where eF.ItemId == itemToDOwnload.Id.ToString() select eF).ToList();
                    if (eXportedFile.Count == 0)
                    {
                        FailedItems writeFI = new FailedItems();
                        try
                        {
                            // MailboxName is the text before the first "||" in ImpersonateUserId,
                            // so "first||second" gives "first". If the split returns no entries,
                            // indexing throws, and the empty catch leaves MailboxName unset.
                            string[] userArray = reqProp.ImpersonateUserId.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                            writeFI.MailboxName = userArray[0];
                        }
                        catch { }
                        // The record takes the folder name and path, the unstripped subject, the
                        // class and the item id.
                        writeFI.FolderName = reqProp.folderName;
                        writeFI.FolderPath = reqProp.fpPathString;
                        writeFI.Subject = subject;
                        writeFI.ItemClass = itemToDOwnload.ItemClass;
                        writeFI.ItemId = itemToDOwnload.Id.ToString();
                        failedItemsList.Add(writeFI);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writeitemstopst_writefaileditems", ex.Message);
                }
                #endregion each index
            }
            catch (Exception ex)
            {
                // Anything not handled inside lands here: a failed Bind, a missing store or folder
                // in the calendar and task branches, or an unparsable PercentComplete. The item is
                // then recorded through RecordFailedItem with the subject and class captured so
                // far, because the failed-item check inside the try did not run. The log entry
                // uses a different module name from the rest of the method.
                RecordFailedItem(reqProp, subject, itemClass);
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "EachRowIndex()", ex.Message);
            }
        }
    }
}
