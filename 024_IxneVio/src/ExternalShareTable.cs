using System;
using System.Data;
using System.Collections.Generic;
namespace IxneVio
	{
		/// <summary>
		/// Represents the strongly named ExternalShareTable class.
		/// </summary>
		public class ExternalShareTable : DataTable
		{
			/// <summary>
			/// Initializes a new instance of the ExternalShareTable class.
			/// </summary>
			public ExternalShareTable() 
			{
                // Every column is a string, including the dates and the levels, so sorting follows
                // text order. For example, "10" sorts before "9".
                Columns.Add(new DataColumn("URL", typeof(string)));
                 Columns.Add(new DataColumn("SharingStatus", typeof(string)));
                 Columns.Add(new DataColumn("Owner", typeof(string)));
                 Columns.Add(new DataColumn("Title", typeof(string)));
                 Columns.Add(new DataColumn("ModifiedDate", typeof(string)));
                 Columns.Add(new DataColumn("Status", typeof(string)));
                 Columns.Add(new DataColumn("Template", typeof(string)));
                 Columns.Add(new DataColumn("MaxLevel", typeof(string)));
                 Columns.Add(new DataColumn("UsedContent", typeof(string)));
                Columns.Add(new DataColumn("WarnLevel", typeof(string)));
            }
					/// <summary>
					/// Raised after each base RowChanged, carrying the typed row.
					/// </summary>
					public event IxneVio.ExternalShareRowChangedDlgt ExternalShareRowChanged;
			
			/// <summary>
			/// Gets the type of the current row.
			/// </summary>
			protected override Type GetRowType() 
			{
				// Returns the Type of the ExternalShareRow
				return typeof(IxneVio.ExternalShareRow);
			}
			
			/// <summary>
			/// Creates a new ExternalShareRow with the same schema as the table.
			/// </summary>
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) 
			{
				// Returns the ExternalShareRow
				return new IxneVio.ExternalShareRow(builder);
			}
			
			/// <summary>
			/// Raises the <see cref="E:RowChanged"/> event.
			/// </summary>
			protected override void OnRowChanged(DataRowChangeEventArgs e) 
			{
    			// The base call runs first, so plain RowChanged subscribers hear of the change
    			// before typed ones.
    			base.OnRowChanged(e);
				// The cast holds because NewRowFromBuilder always builds ExternalShareRow.
				IxneVio.ExternalShareRowChangedEventArgs args = new IxneVio.ExternalShareRowChangedEventArgs(e.Action, ((IxneVio.ExternalShareRow)(e.Row)));
				OnExternalShareRowChanged(args);
			}
			
			/// <summary>
			/// Fires the ExternalShareRowChanged event.
			/// </summary>
			protected virtual void OnExternalShareRowChanged(IxneVio.ExternalShareRowChangedEventArgs args)
			{
				// Copying the handler to a local before the null check keeps a concurrent
				// unsubscribe from causing a null call.
				IxneVio.ExternalShareRowChangedDlgt handler = this.ExternalShareRowChanged;
				if ((handler != null))
				{
					handler(this, args);
				}
			}
			
			/// <summary>
			/// The cast throws if a row of another type was added through Rows directly.
			/// </summary>
			public IxneVio.ExternalShareRow this[int idx]
			{
				get {
					return ((IxneVio.ExternalShareRow)(this.Rows[idx]));
				}
			}
			public void Add(IxneVio.ExternalShareRow row)
			{
			    this.Rows.Add(row);
			}
			public void Remove(IxneVio.ExternalShareRow row)
			{
			    this.Rows.Remove(row);
			}
			/// <summary>
			/// Returns a detached row. It joins the table only through Add.
			/// </summary>
			public ExternalShareRow GetNewRow()
			{
			    return ((IxneVio.ExternalShareRow)(this.NewRow()));
			}
		}
	}
