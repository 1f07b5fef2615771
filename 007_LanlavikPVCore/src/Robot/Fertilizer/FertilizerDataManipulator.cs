/*
 * Runs fertilizer test operations for a set of farm groups by delegating Add, Update and Delete to
 * a fresh copier, updater or deleter. Each helper shares this instance's BusinessResult and
 * logger. On success, each call records the ids the helper reports so later calls can exclude
 * them: Update skips fertilizers added earlier, and Delete skips both added and updated ones.
 */
namespace Lanlavik.PV.Core.Robot.Fertilizer;

using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Core.Robot.Log;

public sealed class FertilizerDataManipulator : IDataManipulator
{
    public BusinessResult BR { get; set; }
    public List<Guid> FarmGroupIds { get; } = new List<Guid>();

    public ILogger Logger { get; set; }

    /// <summary>
    /// These lists grow over the lifetime of the instance; calling Add and Update before Delete is
    /// what lets Delete leave those fertilizers in place.
    /// </summary>
    private readonly List<Guid> _addedIds = new List<Guid>();
    private readonly List<Guid> _updatedIds = new List<Guid>();
    private readonly List<Guid> _deletedIds = new List<Guid>();

    public void Add(int count)
    {
        var manipulator = new FertilizerTestCopier
        {
                BR = this.BR,
                Count = count,
                Logger = Logger
        };
        manipulator.FarmGroupIds.AddRange(this.FarmGroupIds);
        manipulator.Execute();
        
        if (BR.IsSuccess)
        {
            _addedIds.AddRange(manipulator.CopiedIds);
        }
    }

    public void Delete(int count)
    {
        var manipulator = new FertilizerTestDeleter
        {
                BR = this.BR,
                Count = count,
                Logger = Logger
        };
        manipulator.FarmGroupIds.AddRange(this.FarmGroupIds);
        manipulator.ExcludedIds.AddRange(_addedIds);
        manipulator.ExcludedIds.AddRange(_updatedIds);
        manipulator.Execute();
        
        if (BR.IsSuccess)
        {
            _deletedIds.AddRange(manipulator.DeletedIds);
        }
    }

    public void Update(int count)
    {
        var manipulator = new FertilizerTestUpdater
        {
                BR = this.BR,
                Count = count,
                Logger = Logger
        };
        manipulator.FarmGroupIds.AddRange(this.FarmGroupIds);
        manipulator.ExcludedIds.AddRange(_addedIds);
        manipulator.Execute();
        
        if (BR.IsSuccess)
        {
            _updatedIds.AddRange(manipulator.UpdatedIds);
        }
    }
}
