/*
 * Holds report and delivery settings as plain auto-properties with public getters and setters,
 * with no logic, validation or links between them. Nothing in this class fills or reads the
 * values: an unset string is null, an unset bool false, an unset int 0 and an unset DateTime
 * DateTime.MinValue.
 */
using System;

namespace IxneVio
{
   public class ExchgXmlDetails
    {
          public  string ReportName
        {
            set;
            get;
        }

        public string ReportHeader
        {
            set;
            get;
        }

        public string ReportCategory
        {
            set;
            get;
        }

        public string ReportCategoryHeader
        {
            set;
            get;
        }

        /// <summary>
        /// Nothing ties StartDate to EndDate, so a start later than the end is stored as is, and
        /// any range check has to happen where the values are used.
        /// </summary>
        public DateTime StartDate
        {
            set;
            get;
        }

        public DateTime EndDate
        {
            set;
            get;
        }

        public string StatisticsType
        {
            set;
            get;
        }

        /// <summary>
        /// Any int is accepted here, including zero or negative values.
        /// </summary>
        public int InactiveDays
        {
            set;
            get;
        }

        public string UserName
        {
            set;
            get;
        }


        /// <summary>
        /// Setting ExportChecked to false leaves ExportPath and OverwriteConditions as they were,
        /// because the class never clears dependent fields.
        /// </summary>
        public bool ExportChecked
        {
            set;
            get;
        }

        public string ExportPath
        {
            get;
            set;
        }

        public string OverwriteConditions
        {
            get;
            set;
        }

        public bool EmailChecked
        {
            get;
            set;
        }

        public bool EmailtoOwnerChecked
        {
            get;
            set;
        }

        public string EmailOwnerAttachmentFormat
        {
            get;
            set;
        }

        public bool EmailOwnerCompressChecked
        {
            get;
            set;
        }

        public bool EmailtoManualChecked
        {
            get;
            set;
        }

        public string SmtpServer
        {
            get;
            set;
        }

        public string EmailFrom
        {
            get;
            set;
        }

        /// <summary>
        /// EmailTo is a single string, and the class does no splitting or address checking, so any
        /// list format is up to the code that reads it.
        /// </summary>
        public string EmailTo
        {
            get;
            set;
        }

        public string EmailSubject
        {
            get;
            set;
        }

        public string EmailAttachmentFormat
        {
            get;
            set;
        }

        public bool EmailCompressChecked
        {
            get;
            set;
        }

        public string EmailBodyText
        {
            get;
            set;
        }


        public string  strCustomFields1
        {
            get;
            set;
        }

        public string strCustomFields2
        {
            get;
            set;
        }


        public string Description
        {
            get;
            set;
        }

        public string TenantName
        {
            get;
            set;
        }

        public string Exceed
        {
            get;
            set;
        }

        public string InternalSignal
        {
            get;
            set;
        }

        public string RecipientSelection
        {
            get;
            set;
        }

        /// <summary>
        /// AllOrOne is an int rather than a bool, so values other than 0 and 1 are stored without
        /// complaint.
        /// </summary>
        public int AllOrOne
        {
            get;
            set;
        }

        public string DateSeries
        {
            get;
            set;
        }

        public bool IncludeSubFolders
        {
            get;
            set;
        }

        public bool IncludeCustomFolders
        {
            get;
            set;
        }

    }
}
