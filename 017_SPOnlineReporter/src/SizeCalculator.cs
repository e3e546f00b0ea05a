using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// Sizes for the inventory reports, in MB: a list is the sum of the sizes of the files in it, a
    /// site the sum of its lists. A stop request (taskCancelled) ends the count with what was added
    /// up so far; a failure is logged and counts 0.
    /// </summary>
    public class SizeCalculator
    {
        private const double BytesPerMB = 1024 * 1024;

        public double GetListSize(List list, ClientContext context, bool taskCancelled)
        {
            double size = 0;
            try
            {
                if (taskCancelled)
                    return 0;
                ListItemCollection items = list.GetItems(CamlQuery.CreateAllItemsQuery());
                context.Load(items);
                context.ExecuteQuery();
                foreach (ListItem item in items)
                {
                    object fileSize = item.FieldValues.ContainsKey("File_x0020_Size") ? item["File_x0020_Size"] : null;
                    if (fileSize != null)
                        size += Convert.ToDouble(fileSize) / BytesPerMB;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("SizeCalculator", "GetListSize", ex.Message);
            }
            return size;
        }

        public double getSiteSize(Web site, ClientContext context, bool taskCancelled)
        {
            double size = 0;
            try
            {
                context.Load(site.Lists);
                context.ExecuteQuery();
                foreach (List list in site.Lists.ToList())
                {
                    if (taskCancelled)
                        break;
                    size += GetListSize(list, context, taskCancelled);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("SizeCalculator", "getSiteSize", ex.Message);
            }
            return size;
        }
    }
}
