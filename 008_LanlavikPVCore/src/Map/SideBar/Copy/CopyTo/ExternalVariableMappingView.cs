/*
 * Adds a read-only display label for a mapping, looked up in application resources by its
 * InternalVarCode.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.SideBar.Copy.CopyTo;

public partial class ExternalVariableMappingView
{
    /// <summary>
    /// A null InternalVarCode concatenates as an empty string, so the lookup key then ends in
    /// "InternalVar_".
    /// </summary>
    [DependOn(nameof(InternalVarCode))]
    public string InternalVarLabel => ApplicationResources.Instance.GetString("Core.Map.SideBar.Copy.CopyToForm.InternalVar_" + InternalVarCode);
}
