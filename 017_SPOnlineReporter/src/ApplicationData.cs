namespace SPOnlineReporter
{
    /// <summary>The caption of the reporter's message boxes.</summary>
    public static class ApplicationData
    {
        public const string Caption = "Pelvera Office 365 Management Suite";
    }
}
