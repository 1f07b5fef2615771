namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Parameters of a print task: the document parameters the print is made from (the fertilizing method
    /// rule raises its once-per-document flags in their <see cref="DocumentParametersBase.UniqueFieldsParameters"/>).</summary>
    public class PrintingTaskPVParameters
    {
        public DocumentParametersBase DocumentParameters { get; set; }
    }
}
