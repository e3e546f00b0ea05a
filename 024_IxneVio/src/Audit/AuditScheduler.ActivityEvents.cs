/*
 * Turns the report node selected in the form's tree into a list of audit events and saves that
 * list as XML for a scheduled task. SaveEvents reads the node's parent tag as a category and the
 * node's Name as a report key, then calls GetSelectedEvents. GetSelectedEvents dispatches by
 * category to an area method. Area methods such as RoleActivities and MailboxActivities append
 * Category, Event and EventDisplayName triples to the shared selectedEvents collection, either as
 * fixed entries or as one entry per ticked checklist item. SaveEvents then copies those triples
 * into an AuditEventsList and serializes it to Events.xml in a folder named after the task name
 * text box. The dispatchers log their own errors and swallow them, while SaveEvents logs its outer
 * failures and rethrows them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using System.IO;
using System.Xml.Serialization;

namespace IxneVio.Audit
{
    public partial class AuditScheduler : Form
    {
        /// <summary>
        /// Collects the events for the selected report and writes them to Events.xml in the folder
        /// made of dataPath plus the task name. For example, dataPath "Data" and task name "Weekly"
        /// give the folder "Data\Weekly" and the file "Data\Weekly\Events.xml". The task name text
        /// box is read again for the folder, the file and the final log line, so its text must stay
        /// the same while this runs.
        /// </summary>
        private void SaveEvents(string dataPath)
        {
            // Any failure in this outer block, such as no selected node, an invalid task name or
            // an I/O error, is logged and rethrown, so the caller learns that the save failed.
            try
            {
                // SelectedNode is null when no node is selected. The next line then throws
                // NullReferenceException, which the outer catch logs and rethrows.
                TreeNode treeNode = treeScheduleReports.SelectedNode;
                // The parent's Tag holds the category string that GetSelectedEvents matches. A
                // root node has no Parent, and a parent with a null Tag cannot be converted, so in
                // either case this line throws and the save is aborted before anything is written.
                string nodeCategory = treeNode.Parent.Tag.ToString();
                // The node's Name, not its displayed Text, is the report key, such as
                // "AuditUser2", that the area methods switch on.
                string nodeText = treeNode.Name;
                // Returns nothing and only appends to the selectedEvents field. It swallows its
                // own errors, so an unknown category or key leaves no new entries and the save
                // still goes ahead.
                GetSelectedEvents(nodeCategory, nodeText);
                // Created fresh on each save, so the XML holds only what the loop below copies
                // into it.
                MailArchiver.AuditEventsList AuditEvents = new MailArchiver.AuditEventsList();
                // With zero selected events the copy loop is skipped, but the list is still
                // serialized below. In that case Events.xml is written with no event details.
                if (selectedEvents.Count > 0)
                {
                    // Copies each selected triple, in the order it was added, into the
                    // MailExport.AuditEvents shape that goes into eventDetails.
                    foreach (SelectedCategories selectedEvent in selectedEvents)
                    {
                        // A failure on one entry, such as a null element in selectedEvents, is
                        // logged and drops only that entry. The loop then continues with the next
                        // one.
                        try
                        {
                            MailExport.AuditEvents auditEvents = new MailExport.AuditEvents();
                            auditEvents.Event = selectedEvent.Event;
                            auditEvents.Category = selectedEvent.Category;
                            auditEvents.EventDisplayName = selectedEvent.EventDisplayName;
                            // Entries keep the order in which the area methods appended them.
                            // Duplicates, such as the group events added by both AuditSite4 and
                            // AuditSite5, are copied as they are.
                            AuditEvents.eventDetails.Add(auditEvents);
                            
                        }
                        catch (Exception exc)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveEvents", exc.Message);
                        }
                    }
                }
                if (AuditEvents != null)
                {
                    // The folder is dataPath and the task name joined by a single backslash. For
                    // example, "Data" and "Weekly" give "Data\Weekly".
                    if (!Directory.Exists(string.Format("{0}\\{1}", dataPath, txtTaskName.Text)))
                    {
                        // CreateDirectory also creates any missing parent folders on the path, so
                        // dataPath itself need not exist beforehand.
                        Directory.CreateDirectory(string.Format("{0}\\{1}", dataPath, txtTaskName.Text));
                    }
                    // Serializes the whole AuditEventsList, including its eventDetails collection,
                    // to XML through its public fields and properties.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(MailArchiver.AuditEventsList));
                    // This StreamWriter constructor creates Events.xml or overwrites an existing
                    // one. Each save therefore replaces the task's previous event list instead of
                    // merging with it.
                    StreamWriter streamWriter = new StreamWriter(dataPath + "\\" + txtTaskName.Text + "\\Events.xml");
                    xmlSerializer.Serialize(streamWriter, AuditEvents);
                    // Close flushes the buffered XML and releases the file, so later readers of
                    // Events.xml see the full document.
                    streamWriter.Close();
                }
            }
            catch (Exception exc)
            {
                // Logs only the exception message, without the stack trace, under the name
                // SaveEvents.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveEvents", exc.Message);
                // A bare throw rethrows the same exception with its original stack trace, and the
                // success log line below is not reached.
                throw;
            }
            // Reached only when the event list was written.
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveEvents()", "Task " + txtTaskName.Text + " is scheduled");
        }
        /// <summary>
        /// Maps a category string and a report key to the area method that appends that report's
        /// events to selectedEvents. The switch compares strings exactly and is case-sensitive, so
        /// the tree tag must match a label character for character. A category with no matching
        /// case, including null, falls through and adds nothing, with no log entry.
        /// </summary>
        private void GetSelectedEvents(string SelectedNamedReportCategory, string SelectedNameReportName)
        {
            // Name under which dispatch failures are written to the error log.
            string MethodName = "GetSelectedEvents";
            try
            {

                switch (SelectedNamedReportCategory)
                {
                    // The folder category goes to FileAndPageActivities, which handles the
                    // AuditFolder keys for file and page events. Folder-level events come from the
                    // foldersin activity category below.
                    case "compliance folder":
                        FileAndPageActivities(SelectedNameReportName);
                        break;
                    // Sends the AuditFoldersin keys to the method that adds entries in the
                    // lstAuditFolder category.
                    case "foldersin activity":
                        FoldersInteractiveModeActivity(SelectedNameReportName);
                        break;
                    case "compliance site":
                        SiteActivities(SelectedNameReportName);
                        break;
                    case "compliance mailbox":
                        MailboxActivities(SelectedNameReportName);
                        break;
                    case "compliance user":
                        UserActivities(SelectedNameReportName);
                        break;
                    case "compliance group":
                        GroupActivities(SelectedNameReportName);
                        break;
                    case "compliance role":
                        RoleActivities(SelectedNameReportName);
                        break;
                   case "compliance sharing":
                        SharingActivities(SelectedNameReportName);
                        break;
                    // This label has an uppercase S, unlike the other labels, and the tree tag
                    // must carry the same capital for this branch to run.
                    case "compliance Synchronization folder":
                        SynchronizationActivities(SelectedNameReportName);
                        break;
                    case "compliance administration":
                        SiteAdministrationActivities(SelectedNameReportName);
                        break;
                    case "compliance application":
                        AdminApplicationActivities(SelectedNameReportName);
                        break;
                    case "compliance microsoft teams":
                        MicrosoftTeam(SelectedNameReportName);
                        break;
                    case "compliance edisovery activity":
                        eDiscoveryActivity(SelectedNameReportName);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Errors in dispatch are logged and swallowed. SaveEvents still goes on to write
                // whatever entries were appended before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
        /// <summary>
        /// Appends role events with category lstAuditRole for the keys AuditRole1 and AuditRole3.
        /// Any other key adds nothing. Exceptions are logged under RoleActivities and are not
        /// rethrown, so the caller cannot tell an empty result from a failed one.
        /// </summary>
        private void RoleActivities(string SelectedNameReportName)
        {
            string MethodName = "RoleActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Adds two fixed entries in this order: a member added to a role, then a
                    // member removed from a role.
                    case "AuditRole1":
                        //Add member to admin role
                        SelectedCategories addMemberToAdminRole = new SelectedCategories
                        {
                            Category = "lstAuditRole",
                            Event = "Add member to role",
                            EventDisplayName = "Added member to role"
                        };
                        //Remove member from admin role
                        SelectedCategories removeMemberToAdminRole = new SelectedCategories
                        {
                            Category = "lstAuditRole",
                            Event = "Remove member from role",
                            EventDisplayName = "Removed a user from a directory role"
                        };
                        selectedEvents.Add(addMemberToAdminRole);
                        selectedEvents.Add(removeMemberToAdminRole);
                        break;
                    // Adds one entry for each item ticked in chkSelectEventsTopReports. Event
                    // comes from EventInternalName and the display text from EventDisplayName.
                    // With nothing ticked, no entry is added.
                    case "AuditRole3":
                        // The foreach casts each checked item to ListBoxItems. An item of another
                        // type throws InvalidCastException, which the catch below logs. Entries
                        // already added from earlier items stay in selectedEvents.
                        foreach (ListBoxItems item in chkSelectEventsTopReports.CheckedItems)
                        {
                            SelectedCategories categories = new SelectedCategories
                            {
                                Category = "lstAuditRole",
                                Event = item.EventInternalName,
                                EventDisplayName = item.EventDisplayName
                            };
                            selectedEvents.Add(categories);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
        /// <summary>
        /// Appends group events with category lstAuditGroup for the keys AuditGroup1 to
        /// AuditGroup3. Unknown keys add nothing, and errors are logged under GroupActivities and
        /// swallowed.
        /// </summary>
        private void GroupActivities(string SelectedNameReportName)
        {
            string MethodName = "GroupActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Three fixed entries in this order: add group, update group, delete group.
                    case "AuditGroup1":
                        //Add group
                        SelectedCategories addGroup = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Add group",
                            EventDisplayName = "Added group"
                        };
                        //Update group
                        SelectedCategories updateGroup = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Update group",
                            EventDisplayName = "Updated group"
                        };
                        //Delete group
                        SelectedCategories deleteGroup = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Delete group",
                            EventDisplayName = "Deleted group"
                        };
                        selectedEvents.Add(addGroup);
                        selectedEvents.Add(updateGroup);
                        selectedEvents.Add(deleteGroup);
                        break;
                    // Two fixed membership entries: add member, then remove member.
                    case "AuditGroup2":
                        //Add member to group
                        SelectedCategories addMemberToGroup = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Add member to group",
                            EventDisplayName = "Added member to group"
                        };
                        //Remove member from group
                        SelectedCategories removeMemberToGroup = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Remove member from group",
                            EventDisplayName = "Removed member from group"
                        };
                        selectedEvents.Add(addMemberToGroup);
                        selectedEvents.Add(removeMemberToGroup); 
                        break;
                    // Uses the same checked-items pattern as the role handler and reads
                    // chkSelectEventsTopReports. The events saved therefore depend on which boxes
                    // are ticked at the moment of saving.
                    case "AuditGroup3":
                        foreach (ListBoxItems item in chkSelectEventsTopReports.CheckedItems)
                        {
                            SelectedCategories categories = new SelectedCategories
                            {
                                Category = "lstAuditGroup",
                                Event = item.EventInternalName,
                                EventDisplayName = item.EventDisplayName
                            };
                            selectedEvents.Add(categories);
                        } 
                        break;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
        /// <summary>
        /// Appends user events with category lstAuditUser. The keys AuditUser1 to AuditUser4 add
        /// fixed entries, and AuditUser5 reads the top-reports checklist. The order of the cases in
        /// the switch has no effect on which branch runs.
        /// </summary>
        private void UserActivities(string SelectedNameReportName)
        {
            string MethodName = "UserActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Three fixed entries in this order: add user, delete user, update user.
                    case "AuditUser1":
                        //Add user
                        SelectedCategories addUser = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Add user",
                            EventDisplayName = "Added user"
                        };
                        //Delete user
                        SelectedCategories deleteUser = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Delete user",
                            EventDisplayName = "Deleted user"
                        };
                        //Update user
                        SelectedCategories updateUser = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Update user",
                            EventDisplayName = "Updated user"
                        };
                        selectedEvents.Add(addUser);
                        selectedEvents.Add(deleteUser);
                        selectedEvents.Add(updateUser);
                        break;
                    // Adds the three password events (reset, change, and the flag that forces a
                    // change), each with its own display name.
                    case "AuditUser2":
                        //Reset user password
                        SelectedCategories resetUserPassword = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Reset user password",
                            EventDisplayName = "Reset user password"
                        };
                        //Change user password
                        SelectedCategories changeUserPassword = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Change user password",
                            EventDisplayName = "Changed user password"
                        };
                        //Force change user password
                        SelectedCategories forceChangeUserPassword = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Set force change user password",
                            EventDisplayName = "Set property that forces user to change password"
                        };
                        selectedEvents.Add(resetUserPassword);
                        selectedEvents.Add(changeUserPassword);
                        selectedEvents.Add(forceChangeUserPassword);
                        break;
                    // Adds the two licence events, setting licence properties and changing the
                    // licence, in that order.
                    case "AuditUser3":
                        //Set license properties
                        SelectedCategories setLicenseProperties = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Set license properties",
                            EventDisplayName = "Set license properties"
                        };
                        //Change user license
                        SelectedCategories changeUserLicense = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Change user license",
                            EventDisplayName = "Changed user license"
                        };
                        selectedEvents.Add(setLicenseProperties);
                        selectedEvents.Add(changeUserLicense);
                        break;
                    // Builds entries from the ticked items of chkSelectEventsTopReports under
                    // lstAuditUser. It adds nothing when no item is ticked.
                    case "AuditUser5":
                        foreach (ListBoxItems item in chkSelectEventsTopReports.CheckedItems)
                        {
                            SelectedCategories categories = new SelectedCategories
                            {
                                Category = "lstAuditUser",
                                Event = item.EventInternalName,
                                EventDisplayName = item.EventDisplayName
                            };
                            selectedEvents.Add(categories);
                        }
                        break;
                    // Adds the same three Event values as AuditUser2, but all three carry the one
                    // display name "Recent Password Changes". The three saved entries therefore
                    // differ only in their Event field.
                    case "AuditUser4":
                        //Reset user password
                        SelectedCategories top1 = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Reset user password",
                            EventDisplayName = "Recent Password Changes"
                        };
                        //Change user password
                        SelectedCategories top2 = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Change user password",
                            EventDisplayName = "Recent Password Changes"
                        };
                        //Force change user password
                        SelectedCategories top3 = new SelectedCategories
                        {
                            Category = "lstAuditUser",
                            Event = "Set force change user password",
                            EventDisplayName = "Recent Password Changes"
                        };
                        selectedEvents.Add(top1);
                        selectedEvents.Add(top2);
                        selectedEvents.Add(top3);
                        break;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
        /// <summary>
        /// Appends mailbox events with category lstAuditMailbox. Most keys add one or two fixed
        /// entries whose Event is a single word or a hyphenated name. Auditmailbox6 reads the
        /// top-reports checklist instead. Errors are logged under MailboxActivities and swallowed.
        /// </summary>
        private void MailboxActivities(string SelectedNameReportName)
        {
            string MethodName = "MailboxActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // One entry, for signing in to a mailbox, with Event MailboxLogin.
                    case "Auditmailbox1":
                        SelectedCategories signIn = new SelectedCategories()
                        {
                            Category = "lstAuditMailbox",
                            Event = "MailboxLogin",
                            EventDisplayName = "User signed in to mailbox"
                        };
                        selectedEvents.Add(signIn);
                        break;
                    // One entry, for messages sent with Send On Behalf permissions, with Event
                    // SendOnBehalf.
                    case "Auditmailbox2":
                        SelectedCategories sendOnBehalfOf = new SelectedCategories()
                        {
                            Category = "lstAuditMailbox",
                            Event = "SendOnBehalf",
                            EventDisplayName = "Sent message using Send On Behalf permissions"
                        };
                        selectedEvents.Add(sendOnBehalfOf);
                        break;
                    // One entry, for messages sent with Send As permissions, with Event SendAs.
                    case "Auditmailbox3":
                        SelectedCategories sendAs = new SelectedCategories()
                        {
                            Category = "lstAuditMailbox",
                            Event = "SendAs",
                            EventDisplayName = "Sent message using Send As permissions"
                        };
                        selectedEvents.Add(sendAs);
                        break;
                    // Adds two entries. The second pairs the Event "Update" with the display name
                    // "Updated message". The two strings are saved exactly as written here.
                    case "Auditmailbox5":
                        SelectedCategories create = new SelectedCategories
                        {
                            Category = "lstAuditMailbox",
                            Event = "Create",
                            EventDisplayName = "Created mailbox item"
                        };
                        SelectedCategories update = new SelectedCategories
                        {
                            Category = "lstAuditMailbox",
                            Event = "Update",
                            EventDisplayName = "Updated message"
                        };
                        selectedEvents.Add(create);
                        selectedEvents.Add(update);
                        break;
                    // Two entries, for adding and then removing delegate mailbox permissions. The
                    // Event strings keep their hyphens exactly as written.
                    case "Auditmailbox4":
                        SelectedCategories add_MailboxPermission = new SelectedCategories
                        {
                            Category = "lstAuditMailbox",
                            Event = "Add-MailboxPermission",
                            EventDisplayName = "Added delegate mailbox permissions"
                        };
                        SelectedCategories remove_MailboxPermission = new SelectedCategories
                        {
                            Category = "lstAuditMailbox",
                            Event = "Remove-MailboxPermission",
                            EventDisplayName = "Removed delegate mailbox permissions"
                        };
                        selectedEvents.Add(add_MailboxPermission);
                        selectedEvents.Add(remove_MailboxPermission);
                        break;
                    // Two move entries: a move to Deleted Items first, then a move to another
                    // folder.
                    case "Auditmailbox7":
                        SelectedCategories movetoDeletedItem = new SelectedCategories
                        {
                            Category = "lstAuditMailbox",
                            Event = "MoveToDeletedItems",
                            EventDisplayName = "Moved messages to Deleted Items folder"
                        };
                        SelectedCategories move = new SelectedCategories()
                        {
                            Category = "lstAuditMailbox",
                            Event = "Move",
                            EventDisplayName = "Moved messages to another folder"
                        };
                        selectedEvents.Add(movetoDeletedItem);
                        selectedEvents.Add(move);
                        break;
                    // Two entries in this order: Copy, then SoftDelete.
                    case "Auditmailbox8":
                        SelectedCategories copy = new SelectedCategories()
                        {
                            Category = "lstAuditMailbox",
                            Event = "Copy",
                            EventDisplayName = "Copied messages to another folder"
                        };
                        SelectedCategories softDelete = new SelectedCategories
                        {
                            Category = "lstAuditMailbox",
                            Event = "SoftDelete",
                            EventDisplayName = "Deleted messages from Deleted Items folder"
                        };
                        selectedEvents.Add(copy);
                        selectedEvents.Add(softDelete);
                        break;
                    // One entry, for changes to folder permissions.
                    case "Auditmailbox9":
                        SelectedCategories modifyFolderPermissions = new SelectedCategories()
                        {
                            Category = "lstAuditMailbox",
                            Event = "ModifyFolderPermissions",
                            EventDisplayName = "Modified folder permissions"
                        };
                        selectedEvents.Add(modifyFolderPermissions);
                        break;
                    // Checked-items branch that reads chkSelectEventsTopReports and tags each
                    // entry with lstAuditMailbox.
                    case "Auditmailbox6":
                        foreach (ListBoxItems item in chkSelectEventsTopReports.CheckedItems)
                        {
                            SelectedCategories categories = new SelectedCategories
                            {
                                Category = "lstAuditMailbox",
                                Event = item.EventInternalName,
                                EventDisplayName = item.EventDisplayName
                            };
                            selectedEvents.Add(categories);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
        /// <summary>
        /// Appends site administration events with category lstAuditSPAdmin for the keys AuditSite1
        /// to AuditSite6. Here Event holds a compact identifier such as GroupAdded, while
        /// EventDisplayName holds the readable text. Errors are logged under SiteActivities.
        /// </summary>
        private void SiteActivities(string SelectedNameReportName)
        {
            string MethodName = "SiteActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Three group entries in this order: GroupAdded, GroupRemoved, GroupUpdated.
                    case "AuditSite1":
                        //Created group
                        SelectedCategories createdGroup = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "GroupAdded",
                            EventDisplayName = "Created group"
                        };
                        //Deleted group
                        SelectedCategories deletedGroup = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "GroupRemoved",
                            EventDisplayName = "Deleted group"
                        };
                        //Updated group
                        SelectedCategories updatedGroup = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "GroupUpdated",
                            EventDisplayName = "Updated group"
                        };
                        selectedEvents.Add(createdGroup);
                        selectedEvents.Add(deletedGroup);
                        selectedEvents.Add(updatedGroup);
                        break;
                    // One entry, for requests to change site admin permissions.
                    case "AuditSite2":
                        //Requested site admin permissions
                        SelectedCategories requestedSiteAdP = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "SiteAdminChangeRequest",
                            EventDisplayName = "Requested site admin permissions"
                        };
                        selectedEvents.Add(requestedSiteAdP);
                        break;
                    // One entry, for creating a site collection.
                    case "AuditSite3":
                        //Created site collection
                        SelectedCategories createdSiteCollecton = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "SiteCollectionCreated",
                            EventDisplayName = "Created site collection"
                        };
                        selectedEvents.Add(createdSiteCollecton);
                        break;
                    // Adds AddedToGroup and RemovedFromGroup. AuditSite5 adds the same two Event
                    // values among its six entries.
                    case "AuditSite4":
                        //Added user or group to SharePoint group
                        SelectedCategories addedusergroupSPGroup2 = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "AddedToGroup",
                            EventDisplayName = "Added user or group to SharePoint group"
                        };
                        //Removed user or group from SharePoint group
                        SelectedCategories RemoveusergroupSPGroup = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "RemovedFromGroup",
                            EventDisplayName = "Removed user or group from SharePoint group"
                        };
                        selectedEvents.Add(addedusergroupSPGroup2);
                        selectedEvents.Add(RemoveusergroupSPGroup);
                        break;
                    // Six entries, added in the order of the Add calls below: permission change,
                    // group add, group remove, collection admin add, sharing set, sharing revoked.
                    case "AuditSite5":
                        //Modified site permissions
                        SelectedCategories modifiedSitePermissions = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "SitePermissionsModified",
                            EventDisplayName = "Modified site permissions"
                        };
                        //Added user or group to SharePoint group
                        SelectedCategories addedusergroupSPGroup = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "AddedToGroup",
                            EventDisplayName = "Added user or group to SharePoint group"
                        };
                        //Removed user or group from SharePoint group
                        SelectedCategories removedusergroupSPGroup = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "RemovedFromGroup",
                            EventDisplayName = "Removed user or group from SharePoint group"
                        };
                        //Added site collection admin
                        SelectedCategories addedSiteCollectionadmin = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "SiteCollectionAdminAdded",
                            EventDisplayName = "Added site collection admin"
                        };
                        // Shared file, folder, or site
                        SelectedCategories sharedSite = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "SharingSet",
                            EventDisplayName = "Shared file, folder, or site"
                        };
                        // Unshared file, folder, or site
                        SelectedCategories unsharedSite = new SelectedCategories
                        {
                            Category = "lstAuditSPAdmin",
                            Event = "SharingRevoked",
                            EventDisplayName = "Unshared file, folder, or site"
                        };
                        selectedEvents.Add(modifiedSitePermissions);
                        selectedEvents.Add(addedusergroupSPGroup);
                        selectedEvents.Add(removedusergroupSPGroup);
                        selectedEvents.Add(addedSiteCollectionadmin);
                        selectedEvents.Add(sharedSite);
                        selectedEvents.Add(unsharedSite);
                        break;
                    // Checked-items branch that reads chkSelectEventsTopReports and tags each
                    // entry with lstAuditSPAdmin.
                    case "AuditSite6":
                        foreach (ListBoxItems item in chkSelectEventsTopReports.CheckedItems)
                        {
                            SelectedCategories categories = new SelectedCategories
                            {
                                Category = "lstAuditSPAdmin",
                                Event = item.EventInternalName,
                                EventDisplayName = item.EventDisplayName
                            };
                            selectedEvents.Add(categories);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
        /// <summary>
        /// Appends file and page events with category lstAuditFile for the keys AuditFolder1 to
        /// AuditFolder13. Errors are logged under the name FileActivities, which differs from the
        /// method's own name, so log searches for this method must use that string.
        /// </summary>
        private void FileAndPageActivities(string SelectedNameReportName)
        {
            string MethodName = "FileActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Three entries in this order: checked in, checked out, check-out discarded.
                    case "AuditFolder1":
                        //File Checked in 
                        SelectedCategories FileCheckedIn = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCheckedIn",
                            EventDisplayName = "Checked in file"
                        };
                        //File Checked Out
                        SelectedCategories FileCheckedOut = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCheckedOut",
                            EventDisplayName = "Checked out file"
                        };
                        //File Check Out Discarded
                        SelectedCategories FileCheckOutDiscarded = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCheckOutDiscarded",
                            EventDisplayName = "Discarded file check out"
                        };
                        selectedEvents.Add(FileCheckedIn);
                        selectedEvents.Add(FileCheckedOut);
                        selectedEvents.Add(FileCheckOutDiscarded);
                        break;
                    // Two entries: copied file, then moved file.
                    case "AuditFolder2":
                        //File Copied 
                        SelectedCategories FileCopied = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCopied",
                            EventDisplayName = "Copied file"
                        };
                        //File Moved
                        SelectedCategories FileMoved = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileMoved",
                            EventDisplayName = "Moved file"
                        };
                        selectedEvents.Add(FileCopied);
                        selectedEvents.Add(FileMoved);
                        break;
                    // Two entries: downloaded file, then uploaded file.
                    case "AuditFolder3":
                        //File Downloaded 
                        SelectedCategories FileDownloaded = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDownloaded",
                            EventDisplayName = "Downloaded file"
                        };
                        //File Uploaded
                        SelectedCategories FileUploaded = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileUploaded",
                            EventDisplayName = "Uploaded file"
                        };
                        selectedEvents.Add(FileDownloaded);
                        selectedEvents.Add(FileUploaded);
                        break;
                    // Three entries in this order: accessed, modified, renamed file.
                    case "AuditFolder4":
                        //File Accessed 
                        SelectedCategories FileAccessed = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileAccessed",
                            EventDisplayName = "Accessed file"
                        };
                        //File Modified 
                        SelectedCategories FileModified = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileModified",
                            EventDisplayName = "Modified file"
                        };
                        //File Renamed 
                        SelectedCategories FileRenamed = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileRenamed",
                            EventDisplayName = "Renamed file"
                        };
                        selectedEvents.Add(FileAccessed);
                        selectedEvents.Add(FileModified);
                        selectedEvents.Add(FileRenamed);
                        
                        break;
                    // Two entries: deleted file, then restored file.
                    case "AuditFolder5":
                        //File Deleted 
                        SelectedCategories FileDeleted = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDeleted",
                            EventDisplayName = "Deleted file"
                        };
                        //File Restored
                        SelectedCategories FileRestored = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileRestored",
                            EventDisplayName = "Restored file"
                        };
                        selectedEvents.Add(FileDeleted);
                        selectedEvents.Add(FileRestored);
                        break;
                    // Only FileAccessed, with the same Event and display name as the first
                    // AuditFolder4 entry.
                    case "AuditFolder6":
                        //File accessed
                        SelectedCategories FileAccessedStagingFolder = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileAccessed",
                            EventDisplayName = "Accessed file"
                        };
                        selectedEvents.Add(FileAccessedStagingFolder);
                        break;
                    // Only FileDownloaded, matching the first AuditFolder3 entry.
                    case "AuditFolder7":
                        //File Downloaded
                        SelectedCategories FileDownloadedStagingFolder = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDownloaded",
                            EventDisplayName = "Downloaded file"
                        };
                        selectedEvents.Add(FileDownloadedStagingFolder);
                        break;
                    // The only branch in this method that reads chkSelectEventsSpecificReports
                    // rather than chkSelectEventsTopReports. Its events come from the
                    // specific-reports checklist.
                    case "AuditFolder8":
                        foreach (ListBoxItems item in chkSelectEventsSpecificReports.CheckedItems)
                        {
                            SelectedCategories categories = new SelectedCategories
                            {
                                Category = "lstAuditFile",
                                Event = item.EventInternalName,
                                EventDisplayName = item.EventDisplayName
                            };
                            selectedEvents.Add(categories);
                        }
                        break;
                    // Reads the top-reports checklist, like the checked-items branches of the
                    // other area methods.
                    case "AuditFolder9":
                        foreach (ListBoxItems item in chkSelectEventsTopReports.CheckedItems)
                        {
                            SelectedCategories categories = new SelectedCategories
                            {
                                Category = "lstAuditFile",
                                Event = item.EventInternalName,
                                EventDisplayName = item.EventDisplayName
                            };
                            selectedEvents.Add(categories);
                        }
                        break;
                    // Two entries in this order: deletion from the first-stage recycle bin, then
                    // deletion from the second-stage recycle bin.
                    case "AuditFolder10":
                        //FileDeletedFirstStageRecycleBin
                        SelectedCategories FileDeletedFirstStageRecycleBin = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDeletedFirstStageRecycleBin",
                            EventDisplayName = "Deleted file from recycle bin"
                        };
                        //FileDeletedSecondStageRecycleBin
                        SelectedCategories FileDeletedSecondStageRecycleBin = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDeletedSecondStageRecycleBin",
                            EventDisplayName = "Deleted file from Second Stage recycle bin"
                        };
                        selectedEvents.Add(FileDeletedFirstStageRecycleBin);
                        selectedEvents.Add(FileDeletedSecondStageRecycleBin);
                        break;
                    // Three version-recycling entries in this order: all versions, all minor
                    // versions, a single version.
                    case "AuditFolder11":
                        //FileVersionsAllRecycled
                        SelectedCategories FileVersionsAllRecycled = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileVersionsAllRecycled",
                            EventDisplayName = "Recycled all versions of file"
                        };
                        //FileVersionsAllMinorsRecycled
                        SelectedCategories FileVersionsAllMinorsRecycled = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileVersionsAllMinorsRecycled",
                            EventDisplayName = "Recycled all minor versions of file"
                        };  
                        //FileVersionRecycled
                        SelectedCategories FileVersionRecycled = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileVersionRecycled",
                            EventDisplayName = "Recycled version of file"
                        };
                        selectedEvents.Add(FileVersionsAllRecycled);
                        selectedEvents.Add(FileVersionsAllMinorsRecycled);
                        selectedEvents.Add(FileVersionRecycled);
                        break;
                    // One entry, for malware detected in a file.
                    case "AuditFolder12":
                        //FileMalwareDetected
                        SelectedCategories FileMalwareDetected = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileMalwareDetected",
                            EventDisplayName = "Detected malware in file"
                        };
                        selectedEvents.Add(FileMalwareDetected);
                        break;
                    // One entry, for page views. It is the only page-level event in this method.
                    case "AuditFolder13":
                        //PageViewed
                        SelectedCategories PageViewed = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "PageViewed",
                            EventDisplayName = "Viewed page"
                        };
                        selectedEvents.Add(PageViewed);
                        break;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
        /// <summary>
        /// Appends folder events with category lstAuditFolder for the keys AuditFoldersin1 to
        /// AuditFoldersin4, reached through the foldersin activity category. Errors are logged
        /// under the name FoldersActivities and swallowed.
        /// </summary>
        private void FoldersInteractiveModeActivity(string SelectedNameReportName)
        {
            string MethodName = "FoldersActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Two entries: copied folder, then moved folder.
                    case "AuditFoldersin1":
                        //Folder Copied
                        SelectedCategories FolderCopied = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderCopied",
                            EventDisplayName = "Copied folder"
                        };
                        //Folder Moved
                        SelectedCategories FolderMoved = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderMoved",
                            EventDisplayName = "Moved folder"
                        };
                        selectedEvents.Add(FolderCopied);
                        selectedEvents.Add(FolderMoved);
                        break;
                    // Two entries: modified folder, then renamed folder.
                    case "AuditFoldersin2":
                        //Folder Modified
                        SelectedCategories FolderModified = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderModified",
                            EventDisplayName = "Modified folder"
                        };
                        //Folder Renamed
                        SelectedCategories FolderRenamed = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderRenamed",
                            EventDisplayName = "Renamed folder"
                        };
                        selectedEvents.Add(FolderModified);
                        selectedEvents.Add(FolderRenamed);
                        break;
                    // Three entries in this order: created, deleted, restored folder.
                    case "AuditFoldersin3":
                        //Folder Created
                        SelectedCategories FolderCreated = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderCreated",
                            EventDisplayName = "Created folder"
                        };
                        //Folder Deleted
                        SelectedCategories FolderDeleted = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderDeleted",
                            EventDisplayName = "Deleted folder"
                        };
                        //Folder Restored
                        SelectedCategories FolderRestored = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderRestored",
                            EventDisplayName = "Restored folder"
                        };
                        selectedEvents.Add(FolderCreated);
                        selectedEvents.Add(FolderDeleted);
                        selectedEvents.Add(FolderRestored);
                        break;
                    // Two folder entries in this order: deletion from the first-stage recycle bin,
                    // then deletion from the second-stage recycle bin.
                    case "AuditFoldersin4":
                        //Folder Deleted From Recycle Bin
                        SelectedCategories FolderDeletedFirstStageRecycleBin = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderDeletedFirstStageRecycleBin",
                            EventDisplayName = "Deleted folder from recycle bin"
                        };
                        //Folder Deleted From Secondary Recycle Bin
                        SelectedCategories FolderDeletedSecondStageRecycleBin = new SelectedCategories();
                        // The fields are set by separate assignments instead of an object
                        // initializer, but the result is the same. All three fields are filled, as
                        // in every other entry.
                        FolderDeletedSecondStageRecycleBin.Category = "lstAuditFolder";
                        FolderDeletedSecondStageRecycleBin.Event = "FolderDeletedSecondStageRecycleBin";
                        FolderDeletedSecondStageRecycleBin.EventDisplayName = "Deleted folder from second-stage recycle bin";
                        selectedEvents.Add(FolderDeletedFirstStageRecycleBin);
                        selectedEvents.Add(FolderDeletedSecondStageRecycleBin);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Logged and swallowed, so SaveEvents still writes whatever folder entries were
                // added before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, exception.Message);
            }
        }
    }
}
