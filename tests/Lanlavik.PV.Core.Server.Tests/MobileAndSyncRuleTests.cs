/*
 * Covers rule code used by the mobile and sync jobs. CheckBr turns a business result into its
 * value or an exception. The active substance sync checks linked data, and sync messages are built
 * from resource texts. Harvest finalities are merged into phone actions. Two tests register texts
 * in the shared ApplicationResources instance before building a message, and those registrations
 * stay there after the test.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The mobile services stop on a failed business result; the active substance sync checks the crops of the
/// ceilings only when there are ceilings.
/// </summary>
public class MobileAndSyncRuleTests
{
    [Fact]
    public void CheckBr_hands_back_the_value_of_a_success_and_throws_the_given_message_on_an_error()
    {
        var success = new BusinessResult<int> { Value = 7 };
        success.AddWarning(1, "only a warning");
        // A warning alone is not a failure, so CheckBr returns the value 7.
        Assert.Equal(7, success.CheckBr());

        var failed = new BusinessResult<int> { Value = 7 };
        failed.AddError(1, "database error");
        // An error makes CheckBr throw. The exception carries the message passed in, not the
        // result's error text.
        var exception = Assert.Throws<BusinessResultException>(() => failed.CheckBr("sync stopped"));
        Assert.Equal("sync stopped", exception.Message);
    }

    [Fact]
    public void CheckLinkedData_of_substances_without_ceilings_is_a_success_and_a_missing_collection_is_refused()
    {
        var rules = new SyncActiveSubstanceRuleService();
        var substances = new ActiveSubstanceCollection
        {
            new Common.Supply.ActiveSubstance.ActiveSubstance { Name = "A", Ceilings = null },
            new Common.Supply.ActiveSubstance.ActiveSubstance { Name = "B", Ceilings = new ActiveSubstanceCeilingCollection() },
        };

        // A substance with null Ceilings and one with an empty collection both pass.
        Assert.True(rules.CheckLinkedData(substances).IsSuccess);
        // ThrowsAny also accepts ArgumentNullException.
        Assert.ThrowsAny<System.ArgumentException>(() => rules.CheckLinkedData(null));
    }

    [Fact]
    public void A_supply_batch_number_sync_message_is_its_text_with_the_batch_code_once()
    {
        const string messageId = "Core.List.SupplyBatchNumber.Message.SyncSupplyBatchNumberMessage";
        // The text is registered first, and its {0} placeholder is filled from the batch code.
        Lanlavik.ApplicationResources.Instance.Register(messageId, "The batch number {0} refers to missing data.");

        BusinessResult<string> message = new SyncSupplyBatchNumberRuleService().GetSyncMessage(
            new Common.List.SupplyBatchNumber.SupplyBatchNumber { Id = Guid.NewGuid(), Code = "B-12" },
            new SyncSupplyBatchNumberMessageParameters { MessageId = messageId },
            null);

        Assert.True(message.IsSuccess);
        // "B-12" appears exactly once in the resulting text.
        Assert.Equal("The batch number B-12 refers to missing data.", message.Value);
    }

    [Fact]
    public void A_reference_point_sync_message_for_a_deleted_farm_group_is_its_resource_text()
    {
        // ReferencePointRuleService.CheckLinkedData reports a deleted farm group with this message.
        BusinessResult<string> message = new SyncReferencePointRuleService().GetSyncMessage(
            new Common.Guidance.ReferencePoint { Name = "Well" },
            new SyncReferencePointMessageParameters { MessageId = "Core.Guidance.Message.DeletedPointReferenceFarmGroupSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted },
            null);

        // No text is registered for this id in this test, and the expected value is the id itself.
        Assert.Equal("Core.Guidance.Message.DeletedPointReferenceFarmGroupSyncMessage", message.Value);
    }

    [Fact]
    public void The_Siex_harvest_finalities_reach_the_phone_harvests_and_a_phone_action_without_harvests_is_left_as_is()
    {
        Guid harvestId = Guid.NewGuid();
        var serverAction = new Common.Action.Action
        {
            ActionHarvests = new Common.Action.ActionHarvestCollection { new Common.Action.ActionHarvest { ProdFactId = harvestId, FinalityIds = new List<short> { 3 } } }
        };
        var phoneAction = new Common.Action.Action
        {
            ActionHarvests = new Common.Action.ActionHarvestCollection { new Common.Action.ActionHarvest { ProdFactId = harvestId } }
        };
        var phoneActionWithoutHarvests = new Common.Action.Action { ActionHarvests = null };

        // Harvests are matched by ProdFactId. The phone harvest has the server one's id, so it
        // receives that harvest's finality ids.
        Sync.SyncSmartPhoneMergeService.MergeHarvestSiexInfo(phoneAction, serverAction);
        Sync.SyncSmartPhoneMergeService.MergeHarvestSiexInfo(phoneActionWithoutHarvests, serverAction);

        Assert.Equal(new List<short> { 3 }, phoneAction.ActionHarvests[0].FinalityIds);
        // An action with null harvests keeps null and is not given a new collection.
        Assert.Null(phoneActionWithoutHarvests.ActionHarvests);
    }

    [Fact]
    public void An_external_third_sync_message_of_another_kind_is_its_text_without_arguments()
    {
        const string messageId = "Core.Third.ExternalThird.Message.SyncExternalThirdRenamedMessage";
        Lanlavik.ApplicationResources.Instance.Register(messageId, "A partner was renamed.");

        BusinessResult<string> message = new Third.ExternalThird.SyncExternalThirdRuleService().GetSyncMessage(
            new Common.Third.ExternalThird.ExternalThird(),
            new Third.ExternalThird.SyncExternalThirdMessageParameters { MessageId = messageId, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting },
            null);

        // The text has no placeholder and nothing is filled in, so it is returned as registered.
        Assert.Equal("A partner was renamed.", message.Value);
    }
}
