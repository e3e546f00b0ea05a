/*
 * Pairs a column name with the .NET type its values hold.
 */
using System;

namespace AuditTaskRunner
{
    public class ColumnsToCreate
    {
        public string ColumnName { get; set; }
        public Type DataType { get; set; }
    }
}
