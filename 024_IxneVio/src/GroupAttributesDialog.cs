namespace IxneVio
{
    /// <summary>
    /// The attribute search dialog of the group picker: UserAttributeMain offering the group
    /// properties. It opens with no conditions; on OK they are left in the static
    /// GroupitemmappingList and GroupANDCondition/GroupORCondition, which GroupPickerDialogMain
    /// reads to narrow or exclude its groups. On Cancel GroupitemmappingList stays null.
    /// </summary>
    public class GroupAttributesDialog : UserAttributeMain
    {
        public static SearchAttributeMappingList GroupitemmappingList;
        public static bool GroupANDCondition;
        public static bool GroupORCondition;

        public GroupAttributesDialog()
        {
            IncludeGroups = true;
            GroupitemmappingList = null;
            Closed += (s, e) =>
            {
                if (DialogResult == true)
                {
                    GroupitemmappingList = itemmappingList;
                    GroupANDCondition = ANDCondition;
                    GroupORCondition = ORCondition;
                }
            };
        }
    }
}
