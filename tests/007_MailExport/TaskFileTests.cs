using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using MailExport;
using Xunit;

namespace Tests.MailExportTasks
{
    // The export wizards write a task's recipients and item conditions with XmlSerializer
    // (Recipients.xml, ItemConditions.xml); the task runners read them back by element name.
    public class TaskFileTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "task-" + Guid.NewGuid().ToString("N"));

        public TaskFileTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        void Write<T>(T list, string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = new StreamWriter(Path.Combine(folder, file)))
            {
                serializer.Serialize(writer, list);
            }
        }

        [Fact]
        public void RecipientsWrittenByTheWizardAreReadBackByTheRunner()
        {
            RecipientMappingList recipients = new RecipientMappingList();
            recipients.mappingDetails.Add(new RecipientDetails { displayName = "Alex Wilber", smtpAddress = "alexw@contoso.example", alias = "alexw" });
            recipients.mappingDetails.Add(new RecipientDetails { displayName = "Megan Bowen", smtpAddress = "meganb@contoso.example", alias = "meganb" });
            Write(recipients, "Recipients.xml");

            // As the PST runner reads them: each User element's displayName and smtpAddress.
            XDocument document = XDocument.Load(Path.Combine(folder, "Recipients.xml"));
            Assert.Equal("Recipients", document.Root.Name.LocalName);
            List<RecipientDetails> read = document.Descendants("User")
                .Select(x => new RecipientDetails { displayName = x.Element("displayName").Value, smtpAddress = x.Element("smtpAddress").Value })
                .ToList();
            Assert.Equal(new[] { "alexw@contoso.example", "meganb@contoso.example" }, read.Select(r => r.smtpAddress));
            Assert.Equal(new[] { "Alex Wilber", "Megan Bowen" }, read.Select(r => r.displayName));

            // And loaded whole again, as the schedulers that edit a task do.
            using (StreamReader reader = new StreamReader(Path.Combine(folder, "Recipients.xml")))
            {
                RecipientMappingList loaded = (RecipientMappingList)new XmlSerializer(typeof(RecipientMappingList)).Deserialize(reader);
                Assert.Equal("meganb", loaded.mappingDetails[1].alias);
            }
        }

        [Fact]
        public void ItemConditionsKeepTheirExcludeFlagForTheRunner()
        {
            ItemMappingList conditions = new ItemMappingList();
            conditions.mappingDetails.Add(new ExchangeItemMapping { property = "subject", condition = "contains", value = "invoice", exclude = false });
            conditions.mappingDetails.Add(new ExchangeItemMapping { property = "from", condition = "contains", value = "noreply", exclude = true });
            Write(conditions, "ItemConditions.xml");

            // As the runners read them: each Join element, exclude through bool.Parse.
            XDocument document = XDocument.Load(Path.Combine(folder, "ItemConditions.xml"));
            List<ExchangeItemMapping> read = document.Descendants("Join").Select(x => new ExchangeItemMapping
            {
                property = x.Element("property").Value,
                condition = x.Element("condition").Value,
                value = x.Element("value").Value,
                exclude = bool.Parse(x.Element("exclude").Value)
            }).ToList();
            Assert.Equal(2, read.Count);
            Assert.Equal("invoice", read[0].value);
            Assert.False(read[0].exclude);
            Assert.Equal("from", read[1].property);
            Assert.True(read[1].exclude);
        }
    }
}
