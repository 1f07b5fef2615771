/*
 * Runs fertilization-plan test operations over a set of farms and one harvest year. Add and Update
 * each build a fresh FertiTestCopier or FertiTestUpdater and hand it the shared BusinessResult,
 * logger, harvest year, farm ids and count. They then execute it and record the ids it reports
 * when the shared result is successful. Ids recorded by earlier Add calls are handed to the
 * updater as its ExcludedIds.
 */
namespace Lanlavik.PV.Core.Robot.Ferti;

using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Core.Robot.Log;

public sealed class FertiDataManipulator : IDataManipulator
{
    public BusinessResult BR { get; set; }
    public List<Guid> FarmIds { get; } = new List<Guid>();
    public Guid HarvestYearId { get; set; }

    public ILogger Logger { get; set; }

    /// <summary>
    /// Accumulates across every Add call on this instance, so an Update passes all plots copied so
    /// far as exclusions, not just those of the last Add.
    /// </summary>
    private readonly List<Guid> _addedIds = new List<Guid>();
    private readonly List<Guid> _updatedIds = new List<Guid>();

    public void Add(int count)
    {
        var manipulator = new FertiTestCopier
        {
                BR = this.BR,
                HarvestYearId = HarvestYearId,
                Logger = Logger,
                Count = count
        };
        manipulator.FarmIds.AddRange(this.FarmIds);
        manipulator.Execute();
        
        if (BR.IsSuccess)
        {
            _addedIds.AddRange(manipulator.CopiedIds);
        }
    }

    public void Delete(int count)
    {
        Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Ferti - Delete : {0}/{1}", 0, count));
    }

    public void Update(int count)
    {
        var manipulator = new FertiTestUpdater
        {
                BR = this.BR,
                HarvestYearId = this.HarvestYearId,
                Count = count,
                Logger = Logger
        };
        manipulator.ExcludedIds.AddRange(_addedIds);
        manipulator.FarmIds.AddRange(this.FarmIds);
        
        manipulator.Execute();
        
        if (BR.IsSuccess)
        {
            _updatedIds.AddRange(manipulator.UpdatedIds);
        }
    }
}
