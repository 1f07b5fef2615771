/*
 * Checks the data manipulation helpers: entities are taken in key order, a short list is cycled
 * with copies, and a step asked for no entity is refused before any work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Core.Robot;
using Lanlavik.PV.Core.Robot.Crop;
using Lanlavik.PV.Core.Robot.Log;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The data manipulation robot takes its entities in key order; a short list is cycled with copies; a step asked for
/// no entity at all is refused before the database is reached.
/// </summary>
public class DataManipulatorHelperTests
{
    public class Item
    {
        public Guid Id { get; set; }
    }

    [Fact]
    public void GetEntities_sorts_by_key_then_takes_the_first_ones_or_cycles_copies_of_a_short_list()
    {
        // The two ids differ only in their last digit, so their sort order is known.
        var low = new Item { Id = Guid.Parse("00000000-0000-0000-0000-000000000001") };
        var high = new Item { Id = Guid.Parse("00000000-0000-0000-0000-000000000002") };
        // The list is given in reverse key order, so the sort is tested.
        var source = new List<Item> { high, low };

        var one = DataManipulatorHelper.GetEntities(source, item => item.Id, 1);
        // A request for one entity returns the lowest key, as the very same instance.
        Assert.Same(low, Assert.Single(one));

        var five = DataManipulatorHelper.GetEntities(source, item => item.Id, 5);
        // Five from two cycle in key order: low, high, low, high, low.
        Assert.Equal(new[] { low.Id, high.Id, low.Id, high.Id, low.Id }, five.Select(item => item.Id));
        // None of the five is an original instance, so all of them are copies.
        Assert.DoesNotContain(five, item => ReferenceEquals(item, low) || ReferenceEquals(item, high));
    }

    /// <summary>
    /// Records each message, so the test can see whether anything was logged.
    /// </summary>
    private sealed class RecordingLogger : ILogger
    {
        public List<string> Messages { get; } = new List<string>();

        public void Log(string message) => Messages.Add(message);
    }

    [Fact]
    public void A_manipulation_step_asked_for_no_entity_is_refused_before_any_load()
    {
        var log = new RecordingLogger();
        var manipulator = new CropDataManipulator { BR = new BusinessResult(), Logger = log };

        // Zero and negative counts both throw, for adding, updating and deleting alike.
        Assert.Throws<InvalidOperationException>(() => manipulator.Add(0));
        Assert.Throws<InvalidOperationException>(() => manipulator.Update(-1));
        Assert.Throws<InvalidOperationException>(() => manipulator.Delete(0));

        // Nothing was logged and the result stays successful, so each call was refused before any
        // work began.
        Assert.Empty(log.Messages);
        Assert.True(manipulator.BR.IsSuccess);
    }
}
