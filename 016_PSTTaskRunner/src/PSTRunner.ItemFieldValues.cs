/*
 * Looks up one named field of an Exchange Web Services item and returns its value, covering mail,
 * post, calendar, contact and task properties. GetItemFieldValue is one switch on the field name.
 * For most names it type-tests the item and then reads the property through the typed second
 * argument. A few names read the base Item directly, and the Body name reloads the item from the
 * server. The Recurrence name also writes the form's RecurrData and calEventType fields, so a
 * caller that needs those must request Recurrence before reading them. Any exception is logged
 * under the form's logFolder and swallowed, and a null result becomes an empty string.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace PSTTaskRunner
{
    public partial class PSTRunner : Form
    {
        /// <summary>
        /// Returns the value of one named field for an item, boxed as object. itm decides which
        /// branch runs and obj supplies the typed data, so obj must be of the type that itm was
        /// tested for. A failed cast throws, goes to the catch below, and the result stays empty.
        /// Names the switch does not list fall to the default and return the subject. Listed names
        /// whose type tests all fail for the given item return an empty string.
        /// </summary>
        private object GetItemFieldValue(Item itm, string meta, ExchangeService exch, bool appendTZInfo, object obj)
        {
            // Starts as the empty string. A branch whose type test fails, or a call that throws
            // before any assignment, therefore still returns an empty string instead of null.
            object value = string.Empty;
            try
            {
                PropertySet propertyset = new PropertySet(BasePropertySet.FirstClassProperties);
                propertyset.RequestedBodyType = BodyType.HTML;

                switch (meta)
                {
                    // An is test also matches derived classes, so an item whose class derives from
                    // EmailMessage takes the first branch here and in the other mail cases.
                    case "From":
                        if (itm is EmailMessage)
                        {
                            value = ((EmailMessage)obj).Sender;
                        }
                        else if (itm is PostItem)
                        {
                            value = ((PostItem)obj).Sender;
                        }
                        break;
                    case "To":
                        if (itm is EmailMessage)
                        {
                            // The EmailMessage branch returns the recipient collection object
                            // itself, not text. The PostItem branch returns the DisplayTo string,
                            // so the caller may receive either type for the same field name; Cc
                            // below behaves the same way.
                            value = ((EmailMessage)obj).ToRecipients;
                        }
                        else if (itm is PostItem)
                        {
                            value = ((PostItem)obj).DisplayTo;
                        }

                        break;
                    case "Cc":
                        if (itm is EmailMessage)
                        {
                            value = ((EmailMessage)obj).CcRecipients;
                        }
                        else if (itm is PostItem)
                        {
                            value = ((PostItem)obj).DisplayCc;
                        }

                        break;
                    // Bcc is read only for EmailMessage items; a post or any other item returns an
                    // empty string.
                    case "Bcc":
                        if (itm is EmailMessage)
                        {
                            value = ((EmailMessage)obj).BccRecipients;
                        }
                        break;
                    case "Body":
                        // The body is not read from obj. itm is reloaded with a property set that
                        // asks for a plain-text body, so this case costs a round trip to the
                        // server and needs itm to be bound to a service.
                        PropertySet propset = new PropertySet(
                      PropertySet.FirstClassProperties);
                        // Request plain text body.
                        propset.RequestedBodyType = BodyType.Text;

                        // An exception from adding Body to the set is ignored, so the Load below
                        // still runs with the first-class properties.
                        try
                        {
                            propset.Add(ItemSchema.Body);
                        }
                        catch { }

                        itm.Load(propset);
                        // Reads the text from itm after the Load above, so the text is in the
                        // plain-text form requested there.
                        value = itm.Body.Text;
                        break;
                    case "IsRead":
                        if (itm is EmailMessage)
                        {
                            value = ((EmailMessage)obj).IsRead;
                        }
                        else if (itm is PostItem)
                        {
                            value = ((PostItem)obj).IsRead;
                        }
                        break;
                    // Subject through ItemSize are read from the base Item class, so they work for
                    // every item type without a cast and never reach the type-test fallback.
                    case "Subject":
                        value = itm.Subject;
                        break;
                    case "Importance":
                        value = itm.Importance;
                        break;
                    case "Sensitivity":
                        value = itm.Sensitivity;
                        break;
                    case "DateTimeReceived":
                        value = itm.DateTimeReceived;
                        break;
                    case "DateTimeSent":
                        value = itm.DateTimeSent;
                        break;
                    case "DateTimeModified":
                        // The DateTimeModified name maps to the LastModifiedTime property.
                        value = itm.LastModifiedTime;
                        break;
                    case "DateTimeCreated":
                        value = itm.DateTimeCreated;
                        break;
                    case "ItemSize":
                        value = itm.Size;
                        break;
                    case "PostedTime":
                        // PostedTime exists only on posts; every other item returns an empty
                        // string here.
                        if (itm is PostItem)
                        {
                            value = ((PostItem)obj).PostedTime;
                        }
                        break;


                    /////Calendar Properties

                    case "AppointmentSequenceNumber":
                        // In the calendar cases Appointment is tested first and MeetingRequest
                        // second. A MeetingResponse gets a value only in the cases that test for
                        // it explicitly.
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).AppointmentSequenceNumber;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).AppointmentSequenceNumber;
                        }
                        break;
                    case "AppointmentState":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).AppointmentState;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).AppointmentState;
                        }
                        break;
                    case "AppointmentType":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).AppointmentType;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).AppointmentType;
                        }
                        break;
                    case "Duration":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).Duration;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).Duration;
                        }
                        break;
                    case "End Time":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).End;
                        }
                        // This MeetingRequest test starts a new if, not an else-if. An Appointment
                        // keeps the End set just above only because it matches neither later test,
                        // and the MeetingResponse branch is reached only when the MeetingRequest
                        // test fails.
                        if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).End;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).End;
                        }
                        break;
                    case "LegacyFreeBusyStatus":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).LegacyFreeBusyStatus;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).LegacyFreeBusyStatus;
                        }
                        break;
                    case "Location":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).Location;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).Location;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).Location;
                        }
                        break;
                    case "All Day Event":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).IsAllDayEvent;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).IsAllDayEvent;
                        }
                        break;
                    // value becomes the IsRecurring flag. For recurring items the pattern is also
                    // converted by GetRecurrence.GetRecurrenceValue into RecurrData, and
                    // calEventType is set. For a non-recurring item neither field is written, so
                    // both keep whatever an earlier call left in them.
                    case "Recurrence":
                        if (itm is Appointment)
                        {
                            Appointment appt = (Appointment)obj;
                            // value is assigned before the pattern is converted. If
                            // GetRecurrenceValue throws, the catch logs it and the method returns
                            // the flag rather than an empty string.
                            value = appt.IsRecurring;
                            if (appt.IsRecurring)
                            {
                                GetRecurrence objRecurr = new GetRecurrence();
                                RecurrData = objRecurr.GetRecurrenceValue(appt.Recurrence);
                                // calEventType is 1 for a RecurringMaster, 4 for an Exception, and
                                // 1 for any other type. For example, a changed instance of a
                                // weekly series has type Exception and sets 4, while the series
                                // master sets 1.
                                if (appt.AppointmentType == AppointmentType.RecurringMaster)
                                    calEventType = 1;
                                else if (appt.AppointmentType == AppointmentType.Exception)
                                    calEventType = 4;
                                else
                                    calEventType = 1;
                            }
                        }
                        // This if stands apart from the Appointment test above. Its else-if
                        // catches Task items, and both the MeetingRequest and Task branches set
                        // calEventType to 1 whenever the item recurs.
                        if (itm is MeetingRequest)
                        {

                            MeetingRequest meetReq = (MeetingRequest)obj;
                            value = meetReq.IsRecurring;
                            if (meetReq.IsRecurring)
                            {
                                GetRecurrence objRecurr = new GetRecurrence();
                                RecurrData = objRecurr.GetRecurrenceValue(meetReq.Recurrence);
                                calEventType = 1;
                            }
                        }
                        else if (itm is Task)
                        {
                            // A task's recurrence goes through the same GetRecurrenceValue
                            // conversion as an appointment's, so RecurrData has the same form for
                            // both.
                            Task task = (Task)obj;
                            value = task.IsRecurring;
                            if (task.IsRecurring)
                            {
                                GetRecurrence objRecurr = new GetRecurrence();
                                RecurrData = objRecurr.GetRecurrenceValue(task.Recurrence);
                                calEventType = 1;
                            }
                        }
                        break;
                    case "MeetingRequestWasSent":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).MeetingRequestWasSent;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).MeetingRequestWasSent;
                        }
                        break;
                    case "Organizer":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).Organizer;
                        }
                        else if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).Organizer;
                        }
                        break;
                    // Same if / if-else layout as End Time. An Appointment's ReminderDueBy stands
                    // because it matches neither later test.
                    case "ReminderDueBy":
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).ReminderDueBy;
                        }
                        if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).ReminderDueBy;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).ReminderDueBy;
                        }
                        break;
                    case "ReminderMinutesBeforeStart":
                        // There are three separate tests here, and each matching branch overwrites
                        // value. The MeetingResponse else-if belongs to the MeetingRequest test,
                        // so it runs only when that test fails.
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).ReminderMinutesBeforeStart;
                        }
                        if (itm is Task)
                        {
                            value = ((Task)obj).ReminderMinutesBeforeStart;
                        }
                        if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).ReminderMinutesBeforeStart;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).ReminderMinutesBeforeStart;
                        }
                        break;
                    case "Start Time":
                        // Same layout as End Time: Appointment first, then MeetingRequest, with
                        // MeetingResponse reached only through the else-if.
                        if (itm is Appointment)
                        {
                            value = ((Appointment)obj).Start;
                        }
                        if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).Start;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).Start;
                        }
                        break;
                    // These names read recipients only from meeting requests and responses.
                    // Ordinary mail uses the To, Cc and Bcc names above, so an EmailMessage that
                    // is not a meeting message returns an empty string here.
                    case "ToRecipients":
                        if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).ToRecipients;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).ToRecipients;
                        }
                        break;
                    case "CcRecipients":
                        if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).CcRecipients;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).CcRecipients;
                        }
                        break;
                    case "BccRecipients":
                        if (itm is MeetingRequest)
                        {
                            value = ((MeetingRequest)obj).BccRecipients;
                        }
                        else if (itm is MeetingResponse)
                        {
                            value = ((MeetingResponse)obj).BccRecipients;
                        }
                        break;

                    /////Contact Properties
                    case "Alias":
                        // Each contact case returns an empty string for any item that is not a
                        // Contact.
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).Alias;
                        }
                        break;
                    case "AssistantName":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).AssistantName;
                        }
                        break;
                    case "Manager":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).Manager;
                        }
                        break;
                    case "MiddleName":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).MiddleName;
                        }
                        break;
                    case "Mileage":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).Mileage;
                        }
                        break;
                    case "NickName":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).NickName;
                        }
                        break;
                    case "Business Phone":
                        if (itm is Contact)
                        {
                            // Each phone name reads one fixed entry of the PhoneNumbers
                            // dictionary. Business Phone uses BusinessPhone, Home Phone uses
                            // HomePhone, Mobile Number uses MobilePhone, and Fax Number uses
                            // BusinessFax. The other phone entries cannot be requested.
                            value = ((Contact)obj).PhoneNumbers[PhoneNumberKey.BusinessPhone];
                        }
                        break;
                    case "Home Phone":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).PhoneNumbers[PhoneNumberKey.HomePhone];
                        }
                        break;
                    case "Mobile Number":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).PhoneNumbers[PhoneNumberKey.MobilePhone];
                        }
                        break;
                    case "Fax Number":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).PhoneNumbers[PhoneNumberKey.BusinessFax];
                        }
                        break;
                    case "Address":
                        if (itm is Contact)
                        {
                            // Only the Home address entry is used. Its five parts are joined with
                            // a comma and a space in the order street, city, state, postal code,
                            // country or region. String.Format prints null parts as nothing, so an
                            // entry with only City set to C gives ", C, , , ".
                            PhysicalAddressEntry physadd = ((Contact)obj).PhysicalAddresses[PhysicalAddressKey.Home];
                            value = String.Format("{0}, {1}, {2}, {3}, {4}", physadd.Street, physadd.City, physadd.State, physadd.PostalCode, physadd.CountryOrRegion);
                        }
                        break;
                    case "Email Address":
                        if (itm is Contact)
                        {
                            // Only the first e-mail slot, EmailAddress1, is returned, and only its
                            // Address part.
                            value = ((Contact)obj).EmailAddresses[EmailAddressKey.EmailAddress1].Address;
                        }
                        break;
                    case "Company":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).CompanyName;
                        }
                        break;
                    case "Notes":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).Notes;
                        }
                        break;
                    case "OfficeLocation":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).OfficeLocation;
                        }
                        break;
                    case "First Name":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).GivenName;
                        }
                        break;
                    case "Job Title":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).JobTitle;
                        }
                        break;
                    case "Full Name":
                        if (itm is Contact)
                        {
                            // The Full Name field is filled from DisplayName.
                            value = ((Contact)obj).DisplayName;
                        }
                        break;
                    case "Last Name":
                        if (itm is Contact)
                        {
                            // Last Name and the Surname case below both return the Surname
                            // property.
                            value = ((Contact)obj).Surname; ;
                        }
                        break;
                    case "Profession":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).Profession;
                        }
                        break;
                    case "Surname":
                        if (itm is Contact)
                        {
                            value = ((Contact)obj).Surname;
                        }
                        break;

                    ////Task Properties
                    case "ActualWork":
                        // Each task case returns an empty string for any item that is not a Task.
                        if (itm is Task)
                        {
                            value = ((Task)obj).ActualWork;
                        }
                        break;
                    case "BillingInformation":
                        if (itm is Task)
                        {
                            value = ((Task)obj).BillingInformation;
                        }
                        break;
                    case "ChangeCount":
                        if (itm is Task)
                        {
                            value = ((Task)obj).ChangeCount;
                        }
                        break;
                    case "Companies":
                        if (itm is Task)
                        {
                            // Companies and, below, Contacts are returned as the collection
                            // objects themselves, not joined into text.
                            value = ((Task)obj).Companies;
                        }
                        break;
                    case "CompleteDate":
                        if (itm is Task)
                        {
                            value = ((Task)obj).CompleteDate;
                        }
                        break;
                    case "Contacts":
                        if (itm is Task)
                        {
                            value = ((Task)obj).Contacts;
                        }
                        break;
                    case "DueDate":
                        if (itm is Task)
                        {
                            value = ((Task)obj).DueDate;
                        }
                        break;
                    case "IsComplete":
                        if (itm is Task)
                        {
                            value = ((Task)obj).IsComplete;
                        }
                        break;
                    case "Owner":
                        if (itm is Task)
                        {
                            value = ((Task)obj).Owner;
                        }
                        break;
                    case "% Complete":
                        if (itm is Task)
                        {
                            // PercentComplete is returned unchanged as a number, without a percent
                            // sign.
                            value = ((Task)obj).PercentComplete;
                        }
                        break;
                    case "StartDate":
                        if (itm is Task)
                        {
                            value = ((Task)obj).StartDate;
                        }
                        break;
                    case "Task Status":
                        if (itm is Task)
                        {
                            Task task = (Task)obj;
                            // The status enum is turned into display text. For example, InProgress
                            // becomes "In Progress" and WaitingOnOthers becomes "Waiting on
                            // someone else". Any value not listed falls to the default and reads
                            // "Not Started".
                            switch (task.Status)
                            {
                                case TaskStatus.NotStarted:
                                    value = "Not Started";
                                    break;
                                case TaskStatus.Completed:
                                    value = "Completed";
                                    break;
                                case TaskStatus.Deferred:
                                    value = "Deferred";
                                    break;
                                case TaskStatus.InProgress:
                                    value = "In Progress";
                                    break;
                                case TaskStatus.WaitingOnOthers:
                                    value = "Waiting on someone else";
                                    break;
                                default:
                                    value = "Not Started";
                                    break;

                            }
                        }
                        break;
                    case "StatusDescription":
                        if (itm is Task)
                        {
                            value = ((Task)obj).StatusDescription;
                        }
                        break;
                    case "TotalWork":
                        if (itm is Task)
                        {
                            value = ((Task)obj).TotalWork;
                        }
                        break;

                    default:
                        // Any name the switch does not list returns the subject, so a misspelled
                        // field name gives the subject instead of an error or an empty value.
                        value = itm.Subject;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The log path is reset to a Log subfolder of logFolder before every write. The
                // entry records the label GetExchangeMetadata, the field name and the exception
                // message.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder+"\\Log";

                // The exception is not rethrown. The caller gets value as it stood when the error
                // occurred, which is usually the initial empty string.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetExchangeMetadata", meta, ex.Message);

            }

            // A property that comes back null, such as an unset contact field, becomes an empty
            // string, so callers never receive null. Value types such as dates and sizes come back
            // boxed.
            if (value == null)
            {
                value = string.Empty;
            }
            return value;
        }
    }
}
