using System;
using System.Drawing;
using System.Windows.Forms;

namespace LicenseManager
{
    /// <summary>
    /// The predicates that the wizard's list and grid queries use, each holding the values its
    /// query compares with. Grid rows are tagged "parent|upn|sku" or "child|upn|sku"; a child row's
    /// second cell turns light green when its plan is newly checked and light coral when unchecked.
    /// </summary>
    public partial class frmLicenses
    {
        private sealed class DelegateCache
        {
            public static readonly DelegateCache DefaultInstance = new DelegateCache();
            public static Func<ServiceDetails, bool> ServiceAvailableFilter;
            public static Func<ServiceDetails, bool> ServiceActiveFilter;

            public bool IsGreenRow(DataGridViewRow row)
            {
                return row.Cells[1].Style.BackColor == Color.LightGreen;
            }

            public bool IsCoralRow(DataGridViewRow row)
            {
                return row.Cells[1].Style.BackColor == Color.LightCoral;
            }

            // A plan the user holds and that is enabled.
            public bool IsServiceAvailable(ServiceDetails service)
            {
                return string.Equals(service.ServiceStatus, "success", StringComparison.OrdinalIgnoreCase);
            }

            // A subscription's plan that is provisioned and assigned per user (as the tree lists them).
            public bool IsServiceActive(ServiceDetails service)
            {
                return string.Equals(service.ServiceStatus, "success", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(service.TargetClass, "tenant", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(service.TargetClass, "company", StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class ListItemUserFilter
        {
            public UsersInformation userInfo;

            public bool MatchesUserName(ListViewItem item)
            {
                return userInfo.DisplayName != null && item.Text == userInfo.DisplayName.ToString();
            }
        }

        private sealed class ParentRowFilter
        {
            public UsersInformation userInfo;

            public bool MatchesParentRow(DataGridViewRow row)
            {
                return row.Tag != null && row.Tag.ToString().StartsWith("parent|" + userInfo.UserPrincipalName + "|", StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class OrgEntry
        {
            public OrganizationInformation orgInfo;
        }

        private sealed class ServiceEntry
        {
            public OrgEntry OrgHolder;
            public ServiceDetails detail;

            // The user's plan of the same name in the same subscription.
            public bool MatchesService(ServiceDetails service)
            {
                return service.ServiceName == detail.ServiceName && service.AccountSKUId == OrgHolder.orgInfo.AccountId;
            }
        }

        private static bool IsChecked(DataGridViewRow row)
        {
            return row.Cells[2].Value != null && row.Cells[2].Value.ToString().ToLower() == "true";
        }

        private static bool HasTag(DataGridViewRow row, string tag)
        {
            return row.Tag != null && row.Tag.ToString() == tag;
        }

        private sealed class AddPlanFilter
        {
            public string tagValue;
            public string parentTagValue;

            public bool MatchesParentTagValue(DataGridViewRow row)
            {
                return HasTag(row, parentTagValue);
            }

            public bool MatchesUncheckedTagRow(DataGridViewRow row)
            {
                return HasTag(row, tagValue) && !IsChecked(row);
            }

            public bool MatchesGreenTag(DataGridViewRow row)
            {
                return HasTag(row, tagValue) && DelegateCache.DefaultInstance.IsGreenRow(row);
            }
        }

        private sealed class CoralRowTagFilter
        {
            public string tagValue;
            public string parentTagValue;

            public bool MatchesParentTagValueCoral(DataGridViewRow row)
            {
                return HasTag(row, parentTagValue);
            }

            public bool MatchesUncheckedTagCoral(DataGridViewRow row)
            {
                return HasTag(row, tagValue) && !IsChecked(row);
            }

            public bool MatchesCoralTag(DataGridViewRow row)
            {
                return HasTag(row, tagValue) && DelegateCache.DefaultInstance.IsCoralRow(row);
            }
        }
    }
}
