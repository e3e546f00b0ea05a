using System.Data;

namespace IxneVio
	{
		/// <summary>
		/// Represents the class for the strongly named row class which is used
		/// by the ExternalShareTable class to stroe a row of data.
		/// </summary>
		public class ExternalShareRow : DataRow
		{
			/// <summary>
			/// Initializes a new instance of the ExternalShareRow class.
			/// </summary>
			internal ExternalShareRow(DataRowBuilder builder) : 
					base(builder) 
			{
			   
			}		public string URL
			{
				get
				{
					// A null cell is stored as DBNull, so this cast throws on a row where the
					// column was never set. The same holds for every getter below.
					return ((string)(base["URL"]));
				}
				set
				{
					// Assigning null stores DBNull because the column allows nulls. A later get
					// then throws.
					base["URL"] = value;
				}
			}
			public string SharingStatus
			{
				get
				{
					return ((string)(base["SharingStatus"]));
				}
				set
				{
					base["SharingStatus"] = value;
				}
			}
			public string Owner
			{
				get
				{
					return ((string)(base["Owner"]));
				}
				set
				{
					base["Owner"] = value;
				}
			}
			public string Title
			{
				get
				{
					return ((string)(base["Title"]));
				}
				set
				{
					base["Title"] = value;
				}
			}
			public string ModifiedDate
			{
				get
				{
					return ((string)(base["ModifiedDate"]));
				}
				set
				{
					base["ModifiedDate"] = value;
				}
			}
			public string Status
			{
				get
				{
					return ((string)(base["Status"]));
				}
				set
				{
					base["Status"] = value;
				}
			}
			public string Template
			{
				get
				{
					return ((string)(base["Template"]));
				}
				set
				{
					base["Template"] = value;
				}
			}
			public string MaxLevel
			{
				get
				{
					return ((string)(base["MaxLevel"]));
				}
				set
				{
					base["MaxLevel"] = value;
				}
			}
			public string UsedContent
			{
				get
				{
					return ((string)(base["UsedContent"]));
				}
				set
				{
					base["UsedContent"] = value;
				}
			}
			public string WarnLevel
			{
				get
				{
					return ((string)(base["WarnLevel"]));
				}
				set
				{
					base["WarnLevel"] = value;
				}
			}
		}
	}
