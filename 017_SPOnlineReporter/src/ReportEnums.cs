namespace SPOnlineReporter
{
    /// <summary>
    /// The inventory reports, by the internal report names that TempTaskRunner parses
    /// (Enum.Parse of the report name) and GetInventory.GetInventoryCollection dispatches on.
    /// </summary>
    public enum InventoryEnum
    {
        listinventory,
        listiteminventory,
        siteinventory
    }

    /// <summary>
    /// The security reports, by the internal report names that GetSecurity.GetSecurityCollection
    /// dispatches on.
    /// </summary>
    public enum SecurityEnum
    {
        userperm,
        siteeffectiveperm = userperm,
        listeffectiveperm,
        listitemeffectiveperm,
        foldereffectiveperm,
        listnounnique,
        sitenounique,
        emptyperm,
        uniqueancestors,
        groupowners,
        limitedaccess,
        usereffectiveperm,
        userbasicperm,
        consolidatedperm
    }

    /// <summary>
    /// The configuration reports, by the internal report names that TempTaskRunner parses and the
    /// task files carry (their display names are in TaskManager, PublishFile and EmailFile).
    /// </summary>
    public enum ConfigurationEnum
    {
        lstgeneralsettings,
        lsttemplates,
        siteworkflowtemp,
        sitecolumns,
        sitecontenttypes,
        sitesettings,
        sitetemplates,
        siteworkflows,
        webparts
    }
}
