namespace Lanlavik.PV.Common.Import
{
    /// <summary>Parameters of an import/export run.</summary>
    public abstract class IEParametersBase
    {
        public IESettings IESettings { get; set; } = new IESettings();

        /// <summary>True when the run starts by itself (from a task) instead of through the wizard.</summary>
        public bool IsAutoLaunch { get; set; }
    }
}
