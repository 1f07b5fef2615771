namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

using System;

/// <summary>
/// Description a FieldDecisionTool
/// </summary>
public class FieldDecisionTool
{
    /// <summary>
    /// Gets or inits the plotId.
    /// </summary>
    public Guid PlotId { get; set; }

    /// <summary>
    /// Gets or inits the identifier of decision tool.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or inits the name.
    /// </summary>
    public string Name { get; set; }
}
