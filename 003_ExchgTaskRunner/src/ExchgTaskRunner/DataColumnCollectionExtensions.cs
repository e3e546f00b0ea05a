/*
 * Provides an extension that drops any of the named columns a DataColumnCollection holds.
 */
using System;
using System.Data;
using System.Linq;

namespace ExchgTaskRunner
{
	public static class DataColumnCollectionExtensions
	{
		public static void RemoveColumns(this DataColumnCollection column, params string[] columns)
		{
			foreach (var item in columns)
			{
				// Checking first keeps Remove from throwing on an absent or duplicate name.
				if (column.Contains(item))
				{
					column.Remove(item);
				}
			}
		}
	}
}
