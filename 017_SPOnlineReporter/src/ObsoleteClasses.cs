/*
 * Plain data classes describe audit events, Exchange folder and item filter rows, and recipients,
 * holding public fields and properties with no behaviour. AuditEventsList is the only type given
 * XML attributes, so XmlSerializer can read or write an Events root that holds a Mappings element
 * of Event entries, each one an AuditEvents. Every class has a public parameterless constructor,
 * which XmlSerializer needs in order to create instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using System.Xml.Serialization;
using System.ServiceModel;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using PelveraTaskScheduler;
using System.Data.SQLite;
using System.Windows.Threading;
using Microsoft.SharePoint.Client.WebParts;
using System.Windows.Controls.Primitives;
using MailArchiver;
using Pelvera.Office.Application;


namespace SPOnlineReporter
{
    [XmlRoot("Events")]
    public class AuditEventsList
    {
        /// <summary>
        /// Serializes as a Mappings wrapper element with one Event child per list entry, and the
        /// typeof argument ties that element name to AuditEvents.
        /// </summary>
        [XmlArray("Mappings")]
        [XmlArrayItem("Event", typeof(ColumnMapping.AuditEvents))]

        public List<ColumnMapping.AuditEvents> eventDetails;

        public AuditEventsList()
        {
            // Starting with an empty list lets callers add events at once without a null check.
            eventDetails = new List<ColumnMapping.AuditEvents>();
        }
    }

    public class ColumnMapping
    {
        public ColumnMapping()
        {

        }

        public class ExchangeFolderMapping
        {
            public string property { get; set; }
            public string condition { get; set; }
            public string value { get; set; }
            public string logical { get; set; }

            public ExchangeFolderMapping()
            {

            }
        }

        public class ExchangeFolderMappingDetails
        {
            /// <summary>
            /// Unlike AuditEventsList, the list properties in these Details classes start as null,
            /// so code must assign a list before adding entries.
            /// </summary>
            public List<ExchangeFolderMapping> joinDetails { get; set; }

            public ExchangeFolderMappingDetails()
            {

            }
        }

        public class ExchangeItemMapping
        {
            public string property { get; set; }
            public string condition { get; set; }
            public string value { get; set; }
            public Boolean exclude { get; set; }

            public ExchangeItemMapping()
            {

            }
        }

        public class ExchangeItemMappingDetails
        {
            public List<ExchangeItemMapping> joinDetails { get; set; }

            public ExchangeItemMappingDetails()
            {

            }
        }

        public class RecipientDetails
        {
            public string smtpAddress { get; set; }
            public string displayName { get; set; }
            public string distinguishedname { get; set; }
            public string alias { get; set; }
            public string identity { get; set; }

            public RecipientDetails()
            {

            }
        }

        public class RecipientListDetails
        {
            public List<RecipientDetails> recipientDetails { get; set; }
            public RecipientListDetails()
            {

            }
        }

        public class AuditEvents
        {
            public string Event { get; set; }
            public string Category { get; set; }
            public string EventDisplayName { get; set; }
            public AuditEvents()
            {

            }
        }

        /// <summary>
        /// This holds the same element type as AuditEventsList but has no XML attributes, so
        /// XmlSerializer would use its default names: an AuditEventDetails root, an eventDetails
        /// element and AuditEvents items.
        /// </summary>
        public class AuditEventDetails
        {
            public List<AuditEvents> eventDetails { get; set; }

            public AuditEventDetails()
            {

            }
        }

    }

}
