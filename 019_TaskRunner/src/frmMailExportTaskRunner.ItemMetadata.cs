/*
 * Reads one named column value from an Exchange item, for the form's export. GetItemMetadata takes
 * an item that has already been retrieved, a column name and the Exchange service. It picks a
 * branch by exact, case-sensitive comparison of the column name. Most branches check the item's
 * runtime type, bind to it again through the service by its Id, and copy one property into the
 * result. The From and Body branches instead add an extended property to a property set and load
 * it into the item itself. The Recurrence branch also writes the form's RecurrData and
 * calEventType fields as a side effect, so those fields change only when that column is asked for
 * on a recurring item. Errors are logged instead of thrown, and a null result becomes the empty
 * string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using System.Resources;
using Pelvera.Office.Application.Logging;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace TaskRunner
{
    #region "Class Loading File and Close Event Handling"
    public partial class frmMailExportTaskRunner : Form
    {
        #region "Metadata Fetch"

        /// <summary>
        /// To Get Metadata of an Exchange Mail Object
        /// </summary>
        private object GetItemMetadata(Microsoft.Exchange.WebServices.Data.Item item, String sColumnName, ExchangeService service)
        {
            // metaVal starts as the empty string. A branch whose type checks all fail, or an
            // exception thrown before any assignment, therefore leaves the caller with "" rather
            // than null.
            Object metaVal = string.Empty;
            // Receives the raw extended property value from TryGetProperty in the From branch; no
            // other branch reads it.
            object val = null;

            // Every Load and Bind below is a round trip to the server. Any exception they raise,
            // or any exception from reading a value that turned out to be absent, ends up in the
            // catch at the bottom. That catch logs it and lets the method return normally with
            // whatever metaVal held at that moment.
            try
            {

                // Add Property Set
                PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);

                //Request items Body in Text Format
                props.RequestedBodyType = BodyType.Text;

                #region "Metadata Fetch"

                //For From of type String
                if (sColumnName == "From")
                {
                    //Taking Property Schema
                    Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition from = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);
                    //Adding to PropertySet
                    props.Add(from);
                    // Loading Item to Get Values 
                    item.Load(props);
                    //Getting the property stored in ExtendedProperties and saving it in var val
                    item.TryGetProperty(from, out val);
                    // If TryGetProperty finds no value, val stays null and ToString throws. The
                    // catch then logs the column and the method returns the initial empty string.
                    metaVal = val.ToString();
                }
                else if (sColumnName == "To")
                {
                    //Get To Recipients as string
                    metaVal = item.DisplayTo;
                }
                else if (sColumnName == "Cc")
                {
                    //Get Cc Recipients as string
                    metaVal = item.DisplayCc;
                }
                else if (sColumnName == "Body")
                {
                    //Taking Property Schema
                    Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition body = new ExtendedPropertyDefinition(4096, MapiPropertyType.String);
                    //Adding to PropertySet
                    props.Add(body);
                    // Loading Item to Get Values 
                    item.Load(props);
                    //Get Body Text
                    metaVal = item.Body.Text;
                }
                else if (sColumnName == "Subject")
                {
                    //Get Subject
                    metaVal = item.Subject;
                }
                else if (sColumnName == "DateTimeReceived")
                {
                    //Get Received Time
                    metaVal = item.DateTimeReceived;
                }
                else if (sColumnName == "DateTimeSent")
                {
                    //Get Sent Time
                    metaVal = item.DateTimeSent;
                }
                else if (sColumnName == "ItemSize (KB)")
                {
                    //Get Item Size
                    metaVal = item.Size / 1024;
                }
                else if (sColumnName == "Bcc")
                {
                    //For a Bcc Recipients of type string
                    string strBcc = string.Empty;
                    // Check the Item type
                    if (item is EmailMessage)
                    {
                        //Bind to EmailMessage
                        EmailMessage email = Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(service, item.Id);

                        //Iterate through each recipient
                        foreach (EmailAddress bcc in email.BccRecipients)
                        {
                            //Concat 
                            strBcc += "," + bcc.Address;
                        }
                        //Check if Count is greater than zero
                        if (email.BccRecipients.Count > 0)
                        {
                            //Remove leading commas
                            metaVal = strBcc.TrimStart(',');
                        }
                        else
                        {
                            // Reached when the message has no Bcc recipients. With recipients A
                            // and B, the loop above builds ",A,B" and TrimStart turns it into
                            // "A,B". Only leading commas are removed, so the separators between
                            // addresses remain.
                            metaVal = string.Empty;
                        }
                    }
                    else
                    {
                        // Items that are not EmailMessage get an empty Bcc value without any extra
                        // server call.
                        metaVal = string.Empty;
                    }
                }
                else if (sColumnName == "PostedTime")
                {
                    // Only PostItem is handled. For any other item type nothing is assigned, so
                    // the initial empty string is returned.
                    if (item is PostItem)
                    {
                        //Bind To PostItem
                        PostItem post = PostItem.Bind(service, item.Id);
                        //To Get PostedTime
                        metaVal = post.PostedTime;
                    }
                }
                else if (sColumnName == "AppointmentSequenceNumber")
                {
                    // Appointment and MeetingRequest are tested with separate ifs, not else-if. If
                    // an item satisfied both tests, the value assigned second would be the one
                    // returned. Each matching test costs a Bind, which fetches the item afresh
                    // from the server by its Id.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To Get Appointment Sequence Number
                        metaVal = app.AppointmentSequenceNumber;
                    }
                    // A meeting request exposes the same appointment fields, so the sequence
                    // number is read from the bound request itself.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To Get Appointment Sequence Number
                        metaVal = mtg.AppointmentSequenceNumber;
                    }
                }
                else if (sColumnName == "AppointmentState")
                {
                    // metaVal receives the AppointmentState value as the property returns it, not
                    // as text; any formatting is left to the caller.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To Get Appointment State
                        metaVal = app.AppointmentState;
                    }
                    // Same pattern as the sequence number: a bound MeetingRequest supplies its own
                    // AppointmentState.
                    if (item is MeetingRequest)
                    {
                        //Bind to MeetingRequest
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To Get Appointment State
                        metaVal = mtg.AppointmentState;
                    }
                }
                else if (sColumnName == "AppointmentType")
                {
                    // AppointmentType is returned as an enum value. The Recurrence branch below
                    // compares this same property to choose calEventType.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To Get Appointment Type
                        metaVal = app.AppointmentType;
                    }
                    // For a meeting request, the type comes from the request item.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Requst
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To Get Appointment Type
                        metaVal = mtg.AppointmentType;
                    }
                }
                else if (sColumnName == "Duration")
                {
                    // Duration is returned as the property object rather than as formatted text.
                    if (item is Appointment)
                    {
                        //Bind To Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To Get Duration
                        metaVal = app.Duration;
                    }
                    // Meeting requests provide Duration the same way. MeetingResponse items are
                    // not checked in this branch, so they get the empty string.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To Get Duration
                        metaVal = mtg.Duration;
                    }
                }
                else if (sColumnName == "End Time")
                {
                    // End Time accepts three item types. Each check binds separately, so the value
                    // from the last matching check is the one kept.
                    if (item is Appointment)
                    {
                        //Bind To Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To Get End Time of Appointment
                        metaVal = app.End;
                    }
                    // A meeting request's End is read from the bound request.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To Get End Time
                        metaVal = mtg.End;
                    }
                    // MeetingResponse items are covered here, unlike in the Duration branch above.
                    if (item is MeetingResponse)
                    {
                        //Bind to Meeting Response
                        MeetingResponse mtg = MeetingResponse.Bind(service, item.Id);
                        //To Get End Time
                        metaVal = mtg.End;
                    }
                }
                else if (sColumnName == "LegacyFreeBusyStatus")
                {
                    // LegacyFreeBusyStatus is returned as an enum value; appointments and meeting
                    // requests are the only types handled.
                    if (item is Appointment)
                    {
                        //Bind To Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To Get Legacy FreeBusy Status
                        metaVal = app.LegacyFreeBusyStatus;
                    }
                    // Meeting requests expose the same status, read after binding by Id.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To Get Legacy FreeBusy Status
                        metaVal = mtg.LegacyFreeBusyStatus;
                    }

                }
                else if (sColumnName == "Location")
                {
                    // Location is read from whichever of the three item types matches. A null
                    // location becomes "" at the end of the method.
                    if (item is Appointment)
                    {
                        //Bind To Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To Get Appointment Location
                        metaVal = app.Location;
                    }
                    // The meeting request's own Location is used.
                    if (item is MeetingRequest)
                    {
                        //Bind To Meeting Request
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To Get MeetingRequest Location
                        metaVal = mtg.Location;
                    }
                    // Meeting responses also carry Location, so they are handled here just as in
                    // End Time.
                    if (item is MeetingResponse)
                    {
                        //Bind to Meeting Response
                        MeetingResponse mtg = MeetingResponse.Bind(service, item.Id);
                        //To Get Meeting Response Location
                        metaVal = mtg.Location;
                    }
                }
                else if (sColumnName == "All Day Event")
                {
                    // IsAllDayEvent gives a boolean, which is boxed into metaVal.
                    if (item is Appointment)
                    {
                        //Bind To Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //Get whether Appointment is All day or Not
                        metaVal = app.IsAllDayEvent;
                    }
                    // Meeting requests expose the same all-day flag.
                    if (item is MeetingRequest)
                    {
                        //Bind To Appointment
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //Get wherher Appointment is All day or Not
                        metaVal = mtg.IsAllDayEvent;
                    }
                }
                else if (sColumnName == "Recurrence")
                {
                    // metaVal gets IsRecurring, a boolean. The recurrence pattern itself is not
                    // returned; it goes into the form field RecurrData.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //To save Recurrence Value
                        metaVal = app.IsRecurring;
                        //If Appointment is Recuuring 
                        if (app.IsRecurring == true)
                        {
                            //Calling GetRecurrence class library function to get recurrance.
                            GetRecurrence getrecur = new GetRecurrence();
                            // GetRecurrenceValue turns the Recurrence object into the value stored
                            // in RecurrData. That field is written only when the item is
                            // recurring, so a non-recurring item leaves whatever an earlier call
                            // stored.
                            RecurrData = getrecur.GetRecurrenceValue(app.Recurrence);

                            // calEventType is chosen from the appointment's type. RecurringMaster
                            // gives 1, Exception gives 4, and every other type reaches the final
                            // else, which also gives 1.
                            if (app.AppointmentType == AppointmentType.RecurringMaster)
                            {
                                // The master of a recurring series sets 1.
                                calEventType = 1;
                            }
                            else if (app.AppointmentType == AppointmentType.Exception)
                            {
                                // An exception to a series is the only case in this method that
                                // sets 4.
                                calEventType = 4;
                            }
                            else
                            {
                                // Occurrences and any other appointment type set 1, the same value
                                // as the master.
                                calEventType = 1;
                            }
                        }
                    }

                    // For a meeting request, calEventType is set to 1 whenever it recurs. There is
                    // no master or exception distinction like the one made for appointments.
                    if (item is MeetingRequest)
                    {
                        //Bind To Meeting Request
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //To save Recurrence Value
                        metaVal = mtg.IsRecurring;
                        //If Meeting Request is Recuuring 
                        if (mtg.IsRecurring == true)
                        {
                            //Calling GetRecurrence class library function to get recurrance.
                            GetRecurrence getrecur = new GetRecurrence();
                            // The same GetRecurrence call as for appointments, applied to the
                            // request's Recurrence.
                            RecurrData = getrecur.GetRecurrenceValue(mtg.Recurrence);
                            // Meeting requests always map to 1 here.
                            calEventType = 1;

                        }
                    }
                    // Tasks also expose IsRecurring and Recurrence, so a recurring task updates
                    // RecurrData and calEventType as well.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        //To Bind To Task
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        //To save Recurrence Value
                        metaVal = tsk.IsRecurring;
                        //If Task is Recuuring 
                        if (tsk.IsRecurring == true)
                        {
                            //Calling GetRecurrence class library function to get recurrance.
                            GetRecurrence getrecur = new GetRecurrence();
                            // The task's recurrence pattern overwrites RecurrData.
                            RecurrData = getrecur.GetRecurrenceValue(tsk.Recurrence);
                            // Recurring tasks always map to 1.
                            calEventType = 1;

                        }
                    }
                }
                else if (sColumnName == "MeetingRequestWasSent")
                {
                    // MeetingRequestWasSent is a boolean flag, read from appointments and meeting
                    // requests only.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //Get Meeting Request Sent flag
                        metaVal = app.MeetingRequestWasSent;
                    }
                    // The meeting request's own flag is used.
                    if (item is MeetingRequest)
                    {
                        //Bind To Meeting Request
                        MeetingRequest mtgrqst = MeetingRequest.Bind(service, item.Id);
                        //Get Meeting Request Sent flag
                        metaVal = mtgrqst.MeetingRequestWasSent;
                    }
                }
                else if (sColumnName == "Organizer")
                {
                    // Organizer is returned as the address object, not as a formatted string; the
                    // caller decides how to render it.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment mtgrqst = Appointment.Bind(service, item.Id);
                        //Get Organizer
                        metaVal = mtgrqst.Organizer;
                    }
                    // Meeting requests supply Organizer the same way.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtgrqst = MeetingRequest.Bind(service, item.Id);
                        //Get Organizer
                        metaVal = mtgrqst.Organizer;
                    }
                }
                else if (sColumnName == "ReminderDueBy")
                {
                    // ReminderDueBy is returned as a date value from any of three item types.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment mtgrqst = Appointment.Bind(service, item.Id);
                        //Get Reminder Date
                        metaVal = mtgrqst.ReminderDueBy;
                    }
                    // Meeting requests are bound and read the same way.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtgrqst = MeetingRequest.Bind(service, item.Id);
                        //Get Reminder Date
                        metaVal = mtgrqst.ReminderDueBy;
                    }
                    // Meeting responses also carry a reminder date.
                    if (item is MeetingResponse)
                    {
                        //Bind to Meeting Response
                        MeetingResponse mtgrqst = MeetingResponse.Bind(service, item.Id);
                        //Get Reminder Date
                        metaVal = mtgrqst.ReminderDueBy;
                    }
                }
                else if (sColumnName == "ReminderMinutesBeforeStart")
                {
                    // ReminderMinutesBeforeStart is handled for four item types, including Task.
                    // The value is an integer count of minutes.
                    if (item is Appointment)
                    {
                        //Bind to Appointment
                        Appointment mtgrqst = Appointment.Bind(service, item.Id);
                        //Get ReminderMinutes Before Start Date
                        metaVal = mtgrqst.ReminderMinutesBeforeStart;
                    }
                    // A Task is bound by Id like the others; its reminder minutes are read from
                    // the task.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        //Bind To Task
                        Microsoft.Exchange.WebServices.Data.Task mtgrqst = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        //Get ReminderMinutes Before Start Date
                        metaVal = mtgrqst.ReminderMinutesBeforeStart;
                    }
                    // Meeting requests supply the same minutes value.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtgrqst = MeetingRequest.Bind(service, item.Id);
                        //Get ReminderMinutes Before Start Date
                        metaVal = mtgrqst.ReminderMinutesBeforeStart;
                    }
                    // Meeting responses are the fourth accepted type.
                    if (item is MeetingResponse)
                    {
                        //Bind to MeetingResponse
                        MeetingResponse mtgrqst = MeetingResponse.Bind(service, item.Id);
                        //Get ReminderMinutes Before Start Date
                        metaVal = mtgrqst.ReminderMinutesBeforeStart;
                    }
                }
                else if (sColumnName == "Start Time")
                {
                    // Start Time is read from appointments, meeting requests or meeting responses.
                    // Other items get "".
                    if (item is Appointment)
                    {
                        //Bind To Appointment
                        Appointment app = Appointment.Bind(service, item.Id);
                        //Get Start Time
                        metaVal = app.Start;
                    }
                    // The meeting request's own Start is used.
                    if (item is MeetingRequest)
                    {
                        //Bind to MeetingRequest
                        MeetingRequest mtg = MeetingRequest.Bind(service, item.Id);
                        //Get Start Time
                        metaVal = mtg.Start;
                    }
                    // Meeting responses carry Start as well.
                    if (item is MeetingResponse)
                    {
                        //Bind to MeetingResponse
                        MeetingResponse mtg = MeetingResponse.Bind(service, item.Id);
                        //Get Start Time
                        metaVal = mtg.Start;
                    }
                }
                else if (sColumnName == "ToRecipients")
                {
                    // ToRecipients returns the recipient collection object, and only for meeting
                    // requests and responses. The "To" column instead returns the DisplayTo string
                    // for any item.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtgrqst = MeetingRequest.Bind(service, item.Id);
                        //Get To Recipients
                        metaVal = mtgrqst.ToRecipients;
                    }
                    // Meeting responses return their own To collection.
                    if (item is MeetingResponse)
                    {
                        //Bind to Meeting Response
                        MeetingResponse mtgrqst = MeetingResponse.Bind(service, item.Id);
                        //Get To Recipients
                        metaVal = mtgrqst.ToRecipients;
                    }
                }
                else if (sColumnName == "CcRecipients")
                {
                    // CcRecipients also returns the collection object; the "Cc" column is the
                    // string form available for every item.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtgrqst = MeetingRequest.Bind(service, item.Id);
                        //Get Cc Recipients
                        metaVal = mtgrqst.CcRecipients;
                    }
                    // Meeting responses return their own Cc collection.
                    if (item is MeetingResponse)
                    {
                        //Bind to MeetingResponse
                        MeetingResponse mtgrqst = MeetingResponse.Bind(service, item.Id);
                        //Get Cc Recipients
                        metaVal = mtgrqst.CcRecipients;
                    }

                }
                else if (sColumnName == "BccRecipients")
                {
                    // BccRecipients returns the collection for meeting requests and responses. The
                    // "Bcc" column above builds a comma-separated string from an EmailMessage
                    // binding instead.
                    if (item is MeetingRequest)
                    {
                        //Bind to Meeting Request
                        MeetingRequest mtgrqst = MeetingRequest.Bind(service, item.Id);
                        //Get Bcc Recipients
                        metaVal = mtgrqst.BccRecipients;
                    }
                    // Meeting responses return their own Bcc collection.
                    if (item is MeetingResponse)
                    {
                        //Bind to MeetingResponse
                        MeetingResponse mtgrqst = MeetingResponse.Bind(service, item.Id);
                        //Get Bcc Recipients
                        metaVal = mtgrqst.BccRecipients;
                    }
                }
                else if (sColumnName == "Alias")
                {
                    // From here, each contact column binds the Contact by Id and returns one
                    // property. Items that are not contacts get "".
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Alias
                        metaVal = ctct.Alias;
                    }
                }
                else if (sColumnName == "AssistantName")
                {
                    // AssistantName is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Assistant Name
                        metaVal = ctct.AssistantName;
                    }
                }
                else if (sColumnName == "Manager")
                {
                    // Manager is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Manager
                        metaVal = ctct.Manager;
                    }
                }
                else if (sColumnName == "MiddleName")
                {
                    // MiddleName is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Middle Name
                        metaVal = ctct.MiddleName;
                    }
                }
                else if (sColumnName == "Mileage")
                {
                    // Mileage is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Mileage
                        metaVal = ctct.Mileage;
                    }
                }
                else if (sColumnName == "NickName")
                {
                    // NickName is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get NickName
                        metaVal = ctct.NickName;
                    }
                }
                else if (sColumnName == "Business Phone")
                {
                    // Phone numbers come from the PhoneNumbers dictionary. The key selects which
                    // stored number is returned; here it is the business number.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Business Phone
                        metaVal = ctct.PhoneNumbers[PhoneNumberKey.BusinessPhone];
                    }
                }
                else if (sColumnName == "Home Phone")
                {
                    // The home entry of the same dictionary is used.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get HomePhone
                        metaVal = ctct.PhoneNumbers[PhoneNumberKey.HomePhone];
                    }
                }
                else if (sColumnName == "Mobile Number")
                {
                    // The mobile entry of the same dictionary is used.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get MobilePhone
                        metaVal = ctct.PhoneNumbers[PhoneNumberKey.MobilePhone];
                    }
                }
                else if (sColumnName == "Fax Number")
                {
                    // "Fax Number" reads the business fax entry.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Fax Number
                        metaVal = ctct.PhoneNumbers[PhoneNumberKey.BusinessFax];
                    }
                }
                else if (sColumnName == "Address")
                {
                    // Only the Home physical address is read. Its five parts are joined with ", ",
                    // so a home entry with no state gives text shaped like "Street, City, ,
                    // PostalCode, Country".
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Physical Addresses
                        Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry address = ctct.PhysicalAddresses[PhysicalAddressKey.Home];
                        //Concat to get full address
                        string Address = string.Format("{0}, {1}, {2}, {3}, {4}",
                            address.Street,
                            address.City,
                            address.State,
                            address.PostalCode,
                            address.CountryOrRegion);
                        //Address Value
                        metaVal = Address;
                    }
                }
                else if (sColumnName == "Email Address")
                {
                    // Only the first email slot, EmailAddress1, is read, and its Address string
                    // becomes the value.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get First Email Address
                        metaVal = ctct.EmailAddresses[EmailAddressKey.EmailAddress1].Address;
                    }
                }
                else if (sColumnName == "Company")
                {
                    // CompanyName is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Company Name
                        metaVal = ctct.CompanyName;
                    }
                }
                else if (sColumnName == "Notes")
                {
                    // Notes is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Captured Notes or Body
                        metaVal = ctct.Notes;
                    }
                }
                else if (sColumnName == "OfficeLocation")
                {
                    // OfficeLocation is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Office Location
                        metaVal = ctct.OfficeLocation;
                    }
                }
                else if (sColumnName == "First Name")
                {
                    // "First Name" maps to GivenName.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get GivenName 
                        metaVal = ctct.GivenName;
                    }
                }
                else if (sColumnName == "Job Title")
                {
                    // Job Title is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Job Title
                        metaVal = ctct.JobTitle;
                    }
                }
                else if (sColumnName == "Full Name")
                {
                    // "Full Name" reads DisplayName, not PhoneticFullName.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get DisplayName
                        metaVal = ctct.DisplayName;
                    }
                }
                else if (sColumnName == "Last Name")
                {
                    // "Last Name" and the "Surname" column below both read Surname, so either
                    // column name gives the same value.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get SurName
                        metaVal = ctct.Surname;
                    }
                }
                else if (sColumnName == "Profession")
                {
                    // Profession is read as a string.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get Profession
                        metaVal = ctct.Profession;
                    }
                }
                else if (sColumnName == "Surname")
                {
                    // Surname is read again under its own column name.
                    if (item is Contact)
                    {
                        //Bind to Contact
                        Contact ctct = Contact.Bind(service, item.Id);
                        //Get SurName
                        metaVal = ctct.Surname;
                    }
                }
                else if (sColumnName == "ActualWork")
                {
                    // From here, each task column binds the Task by Id and returns one property.
                    // Items that are not tasks get "".
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        //Bind To Task
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        //Get Actual Work
                        metaVal = tsk.ActualWork;
                    }
                }
                else if (sColumnName == "BillingInformation")
                {
                    // BillingInformation applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        // A fresh server fetch is made for every task column requested, even on
                        // the same item.
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // BillingInformation is returned as a string.
                        metaVal = tsk.BillingInformation;

                    }
                }
                else if (sColumnName == "ChangeCount")
                {
                    // ChangeCount applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // ChangeCount is an integer.
                        metaVal = tsk.ChangeCount;

                    }
                }
                else if (sColumnName == "Companies")
                {
                    // Companies applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // Companies is returned as the collection object, not as joined text.
                        metaVal = tsk.Companies;

                    }
                }
                else if (sColumnName == "CompleteDate")
                {
                    // CompleteDate applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // CompleteDate may be empty; a null value becomes "" at the end of the
                        // method.
                        metaVal = tsk.CompleteDate;

                    }
                }
                else if (sColumnName == "Contacts")
                {
                    // Contacts applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // Contacts is returned as the collection object.
                        metaVal = tsk.Contacts;

                    }
                }
                else if (sColumnName == "DueDate")
                {
                    // DueDate applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // A task without a due date gives null, which is turned into "" below.
                        metaVal = tsk.DueDate;

                    }
                }
                else if (sColumnName == "IsComplete")
                {
                    // IsComplete applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // IsComplete is a boolean.
                        metaVal = tsk.IsComplete;

                    }
                }
                else if (sColumnName == "Owner")
                {
                    // Owner applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // Owner is returned as a string.
                        metaVal = tsk.Owner;

                    }
                }
                else if (sColumnName == "% Complete")
                {
                    // "% Complete" applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // PercentComplete is returned as a number, not as text with a percent
                        // sign.
                        metaVal = tsk.PercentComplete;

                    }
                }
                else if (sColumnName == "Sensitivity")
                {
                    // Sensitivity is read only from tasks in this method.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // Sensitivity is returned as a raw enum value, unlike Task Status below.
                        metaVal = tsk.Sensitivity;

                    }
                }
                else if (sColumnName == "StartDate")
                {
                    // StartDate applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // StartDate may be null, which becomes "".
                        metaVal = tsk.StartDate;

                    }
                }
                else if (sColumnName == "Task Status")
                {
                    // Task Status is the only column that converts an enum into display text.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        // The task is bound so that its Status can be read.
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // Each known status maps to a fixed label; for example, InProgress becomes
                        // "In Progress".
                        switch (tsk.Status)
                        {
                            // NotStarted maps to "Not Started".
                            case TaskStatus.NotStarted:
                                // This label is the same text the default case uses.
                                metaVal = "Not Started";
                                break;
                            // Completed keeps its own name as the label.
                            case TaskStatus.Completed:
                                metaVal = "Completed";
                                break;
                            // Deferred keeps its own name as the label.
                            case TaskStatus.Deferred:
                                metaVal = "Deferred";
                                break;
                            // InProgress gains a space in its label.
                            case TaskStatus.InProgress:
                                metaVal = "In Progress";
                                break;
                            // WaitingOnOthers gets a longer label.
                            case TaskStatus.WaitingOnOthers:
                                metaVal = "Waiting on someone else";
                                break;
                            // Any status not listed above also gets "Not Started", so it looks the
                            // same as a task that has not started.
                            default:
                                metaVal = "Not Started";
                                break;
                        }

                    }
                }
                else if (sColumnName == "StatusDescription")
                {
                    // StatusDescription applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // StatusDescription is the server's own text for the status; it is not
                        // mapped like Task Status.
                        metaVal = tsk.StatusDescription;

                    }
                }
                else if (sColumnName == "TotalWork")
                {
                    // TotalWork applies only to tasks.
                    if (item is Microsoft.Exchange.WebServices.Data.Task)
                    {
                        Microsoft.Exchange.WebServices.Data.Task tsk = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                        // TotalWork is returned as reported by the task, possibly null, which
                        // becomes "".
                        metaVal = tsk.TotalWork;
                    }
                }
                else
                {
                    // Any column name that matches no branch falls back to the Subject. This
                    // includes names that differ only in case or spacing, such as "subject".
                    metaVal = item.Subject;
                }

                #endregion
            }
            catch (Exception er)
            {
                // The log path is set before every write, which puts the log in a Log subfolder of
                // the form's logFolder.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                // The entry records the fixed tag "GetExchangeMetadata", the column name and the
                // exception message. The exception is not rethrown, so the caller cannot tell a
                // failure from an empty value.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetExchangeMetadata", sColumnName, er.Message);
            }

            // This handles properties that return null, such as a blank Subject, DisplayCc or
            // Location.
            if (metaVal == null)
            {
                // Callers receive "" rather than null for every missing value.
                metaVal = string.Empty;
            }

            // The returned object's type depends on the column: strings, dates, integers,
            // booleans, enums or collection objects. ItemSize (KB) uses integer division, so 1536
            // bytes gives 1 and 1023 bytes gives 0.
            return metaVal;

        }
        #endregion
    }
    #endregion
}
