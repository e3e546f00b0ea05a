namespace SPOnlineReporter
{
    /// <summary>
    /// What PublishFile.ExporttoLocal does with the report file: copy it to the local path (export) or
    /// upload it to the document library (publish).
    /// </summary>
    public enum PublishCondition
    {
        export,
        publish
    }
}
