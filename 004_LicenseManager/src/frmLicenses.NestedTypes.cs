/*
 * Holds the form's shared static state, plain data holders for organisations, users, service rows
 * and bulk licence changes, and a labelled checkbox column for a grid. The column hands out a
 * labelled cell as its template. Each cell paints the normal check box first and then draws its
 * label text to the right of the check box area. A cell with no label of its own takes the
 * column's label the first time it is painted. The data types hold only properties and do no work
 * of their own.
 */
#region Using Directives
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Graph;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Action = System.Action;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using Console = System.Console;
using ErrorRecord = System.Management.Automation.ErrorRecord;
#endregion Directives

#region Definition
namespace LicenseManager
{
    public partial class frmLicenses : Form
    {
        #region MemberVariables

        /// <summary>
        /// Being static, this one list is shared by every instance of the form. It is created
        /// empty, so callers can add to it without a null check.
        /// </summary>
        private static List<OrganizationInformation> organizations = new List<OrganizationInformation>();

        private static List<UsersInformation> allUsers = new List<UsersInformation>();

        /// <summary>
        /// As with any Dictionary, Add throws on a key that is already present, while assigning
        /// through the indexer overwrites the old value.
        /// </summary>
        private static Dictionary<string, string> stringLookup = new Dictionary<string, string>();
        /// <summary>
        /// Starts at zero and, being static, keeps its count across every instance of the form.
        /// </summary>
        private static Int32 cellClickCount = 0;

        public class OrganizationInformation
        {
            public string AccountName { get; set; }

            public string AccountId { get; set; }

            /// <summary>
            /// The unit counts are kept as strings, so any arithmetic on them needs parsing first.
            /// </summary>
            public string ActiveUnits { get; set; }

            public string ConsumedUnits { get; set; }

            public string LockedOutUnits { get; set; }

            /// <summary>
            /// Like every list property here, this is null until assigned, so readers must check
            /// for null or assign a list first.
            /// </summary>
            public List<ServiceDetails> ServiceInformation { get; set; }

            public string PartNumber { get; set; }

            public string SuspendedUnits { get; set; }

            public string WarningUnits { get; set; }
        }

        public class UsersInformation
        {
            /// <summary>
            /// Most of these properties are typed object rather than string, so they keep whatever
            /// type was stored and need converting before they are used as text.
            /// </summary>
            public object DisplayName { get; set; }

            public string UserPrincipalName { get; set; }

            public object ObjectId { get; set; }

            public object FirstName { get; set; }

            public object LastName { get; set; }

            public object EmailAddress { get; set; }

            public object MobilePhone { get; set; }

            public object Fax { get; set; }

            public object Office { get; set; }

            public object Department { get; set; }

            public object StreetAddress { get; set; }

            public object PostalCode { get; set; }

            public object City { get; set; }

            public object State { get; set; }

            public object Country { get; set; }

            public object BlackberryUser { get; set; }

            public List<object> AccountSKUId { get; set; }

            public object Licensed { get; set; }

            public List<ServiceDetails> ServiceInformation { get; set; }

            public object UsageLocation { get; set; }

            public object Title { get; set; }
        }

        public class ServiceDetails
        {
            public string AccountSKUId { get; set; }

            public string ServiceName { get; set; }

            public string ServiceType { get; set; }

            public string ServiceStatus { get; set; }

            public string TargetClass { get; set; }
        }

        /// <summary>
        /// The column's Label is the fallback text for any of its cells that have no label of their
        /// own.
        /// </summary>
        public class MyDGVCheckBoxColumn : DataGridViewCheckBoxColumn
        {
            private string labelValue;

            public string Label
            {
                get
                {
                    return this.labelValue;
                }

                set
                {
                    this.labelValue = value;
                }
            }

            /// <summary>
            ///  Use the labelled checkbox cell as the template for this column.
            /// </summary>
            public override DataGridViewCell CellTemplate
            {
                get
                {
                    // A new cell is built on every read, so no state is shared between reads. The
                    // label is not copied here; the cell takes it from the column at paint time.
                    return new MyDGVCheckBoxCell();
                }
            }
        }

        public class MyDGVCheckBoxCell : DataGridViewCheckBoxCell
        {
            private string labelValue;

            public string Label
            {
                get
                {
                    return this.labelValue;
                }

                set
                {
                    this.labelValue = value;
                }
            }

            /// <summary>
            ///  Override the Paint method to draw the Label.
            /// </summary>
            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                // Let the CheckBoxCell do all the normal painting.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                // Get the bounds of the content area of the cell
                Rectangle contentBounds = this.GetContentBounds(rowIndex);
                // Starts at 0,0, and both coordinates are set below.
                Point newLocation = default(Point);
                // Position the Label just to the right of the content area.
                newLocation.Y = cellBounds.Y + 2;
                // contentBounds is relative to the cell, so its Right is added to the cell's X.
                // For example, for a cell at X=100 whose check box ends at 17, the text starts at
                // 100+17+2=119.
                newLocation.X = cellBounds.X + contentBounds.Right + 2;
                // Take the column's label if none has been set for this cell.
                if (Label == null)
                {
                    // The cast throws InvalidCastException if the cell sits in a column of any
                    // other type.
                    MyDGVCheckBoxColumn dgvCol = (MyDGVCheckBoxColumn)this.OwningColumn;
                    // The column's label is written into this cell's own field, so once a non-null
                    // label has been copied, later changes to the column's label do not reach this
                    // cell.
                    this.labelValue = dgvCol.Label;
                }

                // Draw the Label.
                graphics.DrawString(Label, DefaultFont, Brushes.Black, newLocation);
            }
        }

        /// <summary>
        /// Going by its properties, this holds one user's pending bulk change: the user, the
        /// tenant, the chosen rule and the plan selections for each licence.
        /// </summary>
        public class BulkUsersInformation
        {
            public string UserPrincipalName { get; set; }

            public string TenantName { get; set; }

            public List<BulkSelectedLicenses> ServiceInformation { get; set; }

            public string SelectedLicenseRule { get; set; }

            public string UserName { get; set; }

            public string Guid { get; set; }
        }

        /// <summary>
        /// Pairs one licence plan with the plans selected under it and the list of changes recorded
        /// against it.
        /// </summary>
        public class BulkSelectedLicenses
        {
            public string LicensePlan { get; set; }

            public List<string> SelectedPlans { get; set; }

            public List<ModifiedDetails> ModifiedLicenseDetails { get; set; }
        }

        public class ModifiedDetails
        {
            public string PlanName { get; set; }

            public string Action { get; set; }

            // the plan of the licence that the rule changed (LicTaskRunner's licence audit)
            public string ServiceName { get; set; }
        }

        /// <summary>
        /// Takes no arguments and returns nothing, so any method of that shape can be passed
        /// wherever an update callback is expected.
        /// </summary>
        public delegate void UpdateCallback();

        #endregion MemberVariables
    }
}
#endregion Definition
