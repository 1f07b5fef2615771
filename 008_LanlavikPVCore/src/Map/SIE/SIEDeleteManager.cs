/*
 * Deletes SIE records for a list module or for a fixed set of views by putting the ids into an
 * SIEFilter and passing it to the input SIE service's Delete. Both constructors use the same
 * message path, and each record is named by its view's Name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Core.Map.SIE.InputSIE;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.SIE
{
  public class SIEDeleteManager : EntityDeleteManager<Common.Map.SIE.SIE, SIEView, Guid>
  {
    public SIEDeleteManager(UIListModule<Common.Map.SIE.SIE, SIEView> module)
      : base(module)
    {
      DeleteMessagesPath = "Core.Map.SIE";
    }

    public SIEDeleteManager(ReadOnlyCollection<SIEView> views)
      : base(views)
    {
      DeleteMessagesPath = "Core.Map.SIE";
    }

    protected override Lanlavik.Data.BusinessResult DeleteEntities(List<Guid> ids)
    {
      var filter = new SIEFilter();
      // Wrapping the ids in a HashSet collapses any duplicate ids before the service call.
      filter.Ids = new HashSet<Guid>(ids);
      return ServiceProviderHelper<IInputSIEService>.Instance.Delete(filter);
    }

    protected override string GetName(SIEView view)
    {
      return view.Name;
    }
  }
}
