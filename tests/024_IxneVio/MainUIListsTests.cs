using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MainUI is WPF, which doesn't run under Mono: its report lists are checked against what its code
    /// reads (the areas AddNewTabItem's branches compare, the report names the audit viewer handles).
    /// </summary>
    public class MainUIListsTests
    {
        static readonly string Src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "024_IxneVio", "src");
        static readonly XNamespace P = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        static string[] Quoted(string pattern, params string[] files)
        {
            return files.SelectMany(f => Regex.Matches(File.ReadAllText(Path.Combine(Src, f)), pattern).Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToArray();
        }

        [Fact]
        public void EveryAreaIsOpenedFromAnEntryThatItsBranchAndWindowRead()
        {
            string[] areas = Quoted("FeatureType\\s*==\\s*\"([^\"]+)\"", "MainUI.ReportTabItems.cs");
            string[] namedReports = Quoted("case \"(Audit[^\"]+)\"", "Audit/NamedReports.SharingFolderAndGroupEvents.cs", "Audit/NamedReports.UserMailboxAndSiteEvents.cs");
            var view = XDocument.Load(Path.Combine(Src, "MainUI.xaml"));
            var tagged = view.Descendants(P + "ListBoxItem").Where(i => (i.Attribute("Tag")?.Value ?? "").Contains("|")).ToList();

            foreach (var item in view.Descendants(P + "ListBox").Where(l => (string)l.Attribute("SelectionChanged") == "lstReports_SelectionChanged")
                .SelectMany(l => l.Elements(P + "ListBoxItem")))
            {
                string name = (string)item.Attribute(XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml") + "Name");
                string area = item.Attribute("Tag").Value.Split('|')[1];
                Assert.Contains(area, areas);
                // The handler reads the caption as the Grid's first AccessText.
                var grid = item.Elements().Single();
                Assert.Equal(P + "Grid", grid.Name);
                Assert.Equal(P + "AccessText", grid.Elements().First().Name);
                if (area.StartsWith("compliance") || area.StartsWith("sharing") || area.StartsWith("folder"))
                {
                    Assert.Contains(name, namedReports);
                    Assert.Equal(P + "CheckBox", grid.Elements().ElementAt(1).Name);
                    Assert.Equal("lstAuditFile_LeftButtonDown", (string)grid.Elements().First().Attribute("MouseLeftButtonDown"));
                }
            }
            // "manager" and "manager license" are other names of "Exchangemanager" and "exchange".
            var reached = tagged.SelectMany(i => i.Attribute("Tag").Value.Split('|'));
            Assert.Equal(new[] { "manager", "manager license" }, areas.Except(reached).OrderBy(a => a));
        }
    }
}
