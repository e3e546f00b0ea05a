using System.Data;
using System.Linq;

namespace ManagerTaskRunner
{    
    public static class DataColumnCollectionExtensions
    {
        public static void RemoveColumns(this DataColumnCollection column, params string[] columns)
        {
            foreach (string columnName in columns)
            {
                if (column.Contains(columnName))
                {
                    column.Remove(columnName);
                }
            }
        }
    }
}
