using ServiceBase = Lanlavik.ServiceModel.ServiceBase;

namespace Lanlavik.PV.Core.Import
{
    public partial class ImportService : ServiceBase, IImportService
    {
    }
}
