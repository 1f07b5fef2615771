namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// How a transport of an import/export cuts its flow. The transport settings' view shows it; no file names its values.
    /// </summary>
    public enum FlowCutKind
    {
    }
}
