namespace SPOnlineReporter
{
    /// <summary>
    /// What PublishFile does with a report: write it to a local file, or upload it to a document
    /// library.
    /// </summary>
    public enum PublishCondition
    {
        export,
        publish
    }
}
