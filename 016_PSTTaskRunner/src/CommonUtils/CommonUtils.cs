using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MailExport;
using Microsoft.Exchange.WebServices.Data;

namespace CommonUtils
{
    /// <summary>Numbers the aggregations of a feeder task's per-user runs.</summary>
    public static class CommonRequests
    {
        private static int lastAggregationId;

        /// <summary>A new aggregation id, one higher than the last of this process.</summary>
        public static int GetAggregationId()
        {
            return Interlocked.Increment(ref lastAggregationId);
        }
    }

    /// <summary>Folder walks and the id lists of exported items.</summary>
    public static class CommonLibrary
    {
        /// <summary>Adds every folder below that folder to the list, depth first.</summary>
        public static async System.Threading.Tasks.Task ListFolders(Folder folder, List<Folder> folders)
        {
            if (folder.ChildFolderCount <= 0)
                return;
            foreach (Folder child in folder.FindFolders(new FolderView(int.MaxValue)).Folders)
            {
                folders.Add(child);
                await ListFolders(child, folders);
            }
        }

        /// <summary>Appends the ids to the list file, one a line.</summary>
        public static void appendUniqueId(string path, List<string> ids)
        {
            File.AppendAllLines(path, ids);
        }
    }

    /// <summary>Joins EWS search filters.</summary>
    public static class SearchHelper
    {
        public static SearchFilter GetAndFilter(IEnumerable<SearchFilter> filters)
        {
            return new SearchFilter.SearchFilterCollection(LogicalOperator.And, filters.ToArray());
        }

        public static SearchFilter GetOrFilter(IEnumerable<SearchFilter> filters)
        {
            return new SearchFilter.SearchFilterCollection(LogicalOperator.Or, filters.ToArray());
        }

        /// <summary>The keyword filters as one filter that any of them meets (the items found so far aren't narrowed further).</summary>
        public static List<SearchFilter> GetSearchFilterArray_AnyOf(List<SearchFilter> keywordFilters, FindItemsResults<Item> foundItems)
        {
            return new List<SearchFilter> { GetOrFilter(keywordFilters) };
        }
    }

    /// <summary>The task's item conditions (ItemConditions.xml) checked on an item's fields.</summary>
    public static class ItemConditionChecker
    {
        /// <summary>
        /// Whether the conditions leave the item out: a condition that matches and excludes, or one that
        /// doesn't match and includes. Text conditions: contains, equals, "!" (doesn't contain); date
        /// conditions on received or sent: on, on or after, on or before.
        /// </summary>
        public static bool ValidateConditions(List<ExchangeItemMapping> conditions, string sender, string subject, string bodyText, string bodyHtml,
            DateTime received, DateTime sent, string to, string cc)
        {
            foreach (ExchangeItemMapping condition in conditions)
            {
                string property = (condition.property ?? string.Empty).ToLower(), value = condition.value ?? string.Empty;
                bool matches;
                if (property == "received" || property == "sent")
                {
                    DateTime day = (property == "received" ? received : sent).Date, given;
                    if (!DateTime.TryParse(value, out given))
                        continue;
                    string test = (condition.condition ?? string.Empty).ToLower();
                    matches = test == "on or after" ? day >= given.Date : test == "on or before" ? day <= given.Date : day == given.Date;
                }
                else
                {
                    string text = property == "from" ? sender : property == "subject" ? subject : property == "body" ? bodyText + " " + bodyHtml
                        : property == "to" ? to : property == "cc" ? cc : null;
                    if (text == null)
                        continue;
                    string test = (condition.condition ?? string.Empty).ToLower();
                    matches = test == "equals" || test == "=" ? string.Equals(text, value, StringComparison.OrdinalIgnoreCase)
                        : test == "!" ? text.IndexOf(value, StringComparison.OrdinalIgnoreCase) < 0
                        : text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (matches == condition.exclude)
                    return true;
            }
            return false;
        }
    }
}
