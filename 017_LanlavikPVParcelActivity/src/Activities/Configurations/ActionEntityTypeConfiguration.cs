/*
 * Maps the action entity to the PV.Action table for Entity Framework Core. It sets the key, the
 * named single-column and composite indexes, string lengths, decimal and date precision, and a
 * value conversion for the status. The primary key is nonclustered, and a composite unique index
 * is the clustered one instead.
 */
using System;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

internal sealed class ActionEntityTypeConfiguration :
	IEntityTypeConfiguration<ActionEntity>
{
	public ActionEntityTypeConfiguration()
    {
    }

	public void Configure(EntityTypeBuilder<ActionEntity> entity)
	{
		// The key is nonclustered here so that the composite index below can hold the clustered
		// slot. A table can have only one clustered index.
		entity.HasKey(e => e.Id)
			.IsClustered(false);
		entity.ToTable("Action", "PV");
		entity.HasIndex(e => e.ActionOriginId, "FK_Action_ActionOriginId");
		entity.HasIndex(e => e.AgronomistThirdId, "FK_Action_AgronomistThirdId");
		entity.HasIndex(e => e.LastUserModificationUserId, "FK_Action_LastUserModificationUserId");
		entity.HasIndex(e => e.AdviceId, "Fk_Action_AdviceId");
		entity.HasIndex(e => e.BurryingDelayId, "Fk_Action_BurryingDelayId");
		entity.HasIndex(e => e.BurryingModeId, "Fk_Action_BurryingModeId");
		entity.HasIndex(e => e.FarmGroupId, "Fk_Action_FarmGroupId");
		entity.HasIndex(e => e.HarvestYearId, "Fk_Action_HarvestYearId");
		entity.HasIndex(e => e.MotivationId, "Fk_Action_MotivationId");
		entity.HasIndex(e => e.OperationId, "Fk_Action_OperationId");
		// Rows are physically ordered by domain, then harvest year, then farm group, then Id.
		// Including Id makes the combination unique even when the first three values repeat.
		entity.HasIndex(e => new { e.DomainId, e.HarvestYearId, e.FarmGroupId, e.Id }, "IX_Action_CU")
			.IsUnique()
			.IsClustered();
		entity.HasIndex(e => new { e.DomainId, e.ActionStatusId, e.HarvestYearId }, "IX_Action_DomainId_ActionStatusId_HarvestYearId");
		entity.HasIndex(e => new { e.DomainId, e.ActionStatusId, e.Id }, "IX_Action_DomainId_ActionStatusId_Id");
		entity.HasIndex(e => new { e.DomainId, e.EfficiencyId, e.Id }, "IX_Action_DomainId_EfficiencyId_Id");
		entity.HasIndex(e => new { e.DomainId, e.FarmGroupId, e.HarvestYearId, e.OperationId, e.Id }, "IX_Action_DomainId_FarmGroupId_HarvestYearId_OperationId_Id");
		// Id is never generated by the database, so the caller must set it before inserting.
		entity.Property(e => e.Id)
			.ValueGeneratedNever();
		// ActionOrder is filled by the database on insert, and the value sent from the entity is
		// not used.
		entity.Property(e => e.ActionOrder)
			.ValueGeneratedOnAdd();
		entity.Property(e => e.AgronomicJustification)
			.HasMaxLength(200);
		entity.Property(e => e.Comment)
			.HasMaxLength(2000);
		entity.Property(e => e.DrenchVolume)
			.HasColumnType("decimal(18, 7)");
		// Precision 2 keeps two fractional-second digits for these date columns.
		entity.Property(e => e.EndingDate)
			.HasPrecision(2);
		entity.Property(e => e.LastModificationUTCDate)
			.HasPrecision(2);
		entity.Property(e => e.LastUserModificationUTCDate)
			.HasPrecision(2);
		entity.Property(e => e.MotivationComment)
			.HasMaxLength(2000);
		entity.Property(e => e.StartingDate)
			.HasPrecision(2);
		// The enum is stored as its int value. On read, an int that is not defined in
		// ActionStatuses becomes the enum's default instead of an undefined enum value. For
		// example, a stored value with no matching member reads back as default(ActionStatuses).
		entity.Property(a => a.ActionStatusId)
			.HasConversion(
				toDbValue => (int)toDbValue,
				fromDbValue => Enum.IsDefined(typeof(ActionStatuses), fromDbValue)
					? (ActionStatuses)fromDbValue
					: default
			);
	}
}
