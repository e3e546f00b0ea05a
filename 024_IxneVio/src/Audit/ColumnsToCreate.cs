/*
 * Pairs a column name with a CLR type as two settable properties, with no logic or validation.
 */
using System;

namespace IxneVio.Audit
{
    public class ColumnsToCreate
    {
        public string ColumnName { get; set; }
        public Type DataType { get; set; }
    }
}
