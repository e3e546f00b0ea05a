using System;
using System.Data;
namespace IxneVio
{
    /// <summary>
    /// Class that carries the parameters to fire the ExternalShareRowChanged event.
    /// </summary>
    public class ExternalShareRowChangedEventArgs
    {
        /// <summary>
        /// Both fields are set once in the constructor and are read-only from outside.
        /// </summary>
        protected DataRowAction action;
        protected ExternalShareRow row;

        /// <summary>
        /// Gets the DataRowAction.
        /// </summary>
        public DataRowAction Action{
                get{
                        return action;
                }
        }

        /// <summary>
        /// Gets the ExternalShareRow.
        /// </summary>
        public ExternalShareRow Row{
                get{
                        return row;
                }
        }

        /// <summary>
        /// Initializes a new instance of the ExternalShareRowChangedEventArgs class.
        /// </summary>
        public ExternalShareRowChangedEventArgs(DataRowAction action, ExternalShareRow row)
        {
            this.action = action;
            this.row = row;
        }
    }
}
