// Stand-in for the Outlook object model's constants (Microsoft.Office.Interop.Outlook): the ones the
// parts name, with Outlook's values.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderTasks = 13
    }

    public enum OlItemType
    {
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3
    }

    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2
    }

    public enum OlMeetingStatus
    {
        olNonMeeting = 0,
        olMeeting = 1
    }

    public enum OlRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5
    }

    public enum OlTaskStatus
    {
        olTaskNotStarted = 0,
        olTaskInProgress = 1,
        olTaskComplete = 2,
        olTaskWaiting = 3,
        olTaskDeferred = 4
    }
}
