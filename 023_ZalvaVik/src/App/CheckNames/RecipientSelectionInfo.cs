namespace App.CheckNames
{
    /// <summary>A recipient picked in the RecipientPickerDialog: its name and distinguished name.</summary>
    internal class RecipientSelectionInfo
    {
        public string Name { get; set; }
        public string ObjectPath { get; set; }
    }
}
