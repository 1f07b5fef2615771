using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.Printing.Report
{
    public class ReportCollectionView : EntityViewBase<ReportCollection>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ReportCollection, ReportCollectionView> ReportCollectionViewInstance = new EntityInstanceProperty<ReportCollection, ReportCollectionView>();
    }
}
