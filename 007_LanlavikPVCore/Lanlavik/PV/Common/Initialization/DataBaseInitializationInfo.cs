namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a new domain's database is initialised with: the label of its data set.
    /// </summary>
    public class DataBaseInitializationInfo
    {
        public string DataSetLabel { get; set; }
    }
}
