namespace IxneVio {
    /// <summary>
    /// Action to take when an export target already exists. The values 0 and 1 may be stored, so
    /// they should stay fixed.
    /// </summary>
    public enum OverwriteCondition {
        
        overwrite = 0,
        
        rename = 1,

        // the name the audit runner (AuditTaskRunner) gives every choice but overwrite
        none = rename,
    }
    
    public delegate void ExternalShareRowChangedDlgt(ExternalShareTable sender, ExternalShareRowChangedEventArgs args);
    
    public interface IActions {
        
        void CloseTab(System.Windows.Controls.TabItem tabItem);
    }
}
