using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxneVio
{
    public static class DataColumnCollectionExtensions
    {

        /// <summary>
        /// Removes each named column and skips names that are absent. The Contains check always
        /// passes because c comes from columns, so it is the empty catch that swallows missing or
        /// undeletable columns.
        /// </summary>
        public static void RemoveColumns(this DataColumnCollection column, params string[] columns)
        {
            foreach (string c in columns)
            {
                try
                {
                    if (columns.Contains(c))
                        column.Remove(c);
                }
                catch { }
            }
        }

        /// <summary>
        /// Lets LINQ operators run over the non-generic column collection.
        /// </summary>
        public static IEnumerable<DataColumn> AsEnumerable(this DataColumnCollection source)
        {
            return source.Cast<DataColumn>();
        }
    }
}
