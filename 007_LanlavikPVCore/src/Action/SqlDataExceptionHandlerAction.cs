/*
 * Turns SQL foreign-key violations raised while saving an Action into business violations.
 * ForeignKeyAnalysis compares the violated constraint name against five foreign keys of the action
 * table. On a match it adds an FKViolation error, with a resource message key, to the matching
 * property of the entity's ActionDescription child. When no entity is supplied, the error goes to
 * the result's own list instead. A constraint name matching none of the five leaves businessResult
 * untouched.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using ActionConstraint = Lanlavik.PV.Common.DatabaseConstraint.Action;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Permet de communiquer les erreurs SQL liées à l'application
	/// </summary>
	/// <remarks>
	/// creation : 28/02/2013
	/// </remarks>
	public class SqlDataExceptionHandlerAction : SqlDataExceptionHandler<Common.Action.Action>
	{
		/// <summary>
		/// Ajout les violations concernants les clés étrangères de l'objet DO pour la vue desktop
		/// </summary>
		/// <param name="err">Erreur SQL</param>
		/// <param name="entity">DO de l'entité</param>
		/// <param name="businessResult">Ensemble des informations extraites à propos de l'erreur SQL</param>
		/// <remarks>
		/// creation : 28/02/2013
		/// </remarks>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Action.Action entity, BusinessResult businessResult)
		{
			// These are separate ifs rather than else-ifs, but a violation carries one constraint
			// name, so at most one block runs.
			if (err.ConstraintName == ActionConstraint.FK_Action_Motivation_MotivationId)
			{
				if (entity != null)
				{
					// The error is reached through the entity's node, then its ActionDescription
					// property, then the child node keyed by entity.ActionDescription, then the
					// MotivationId column. This places the message on the field that caused it
					// rather than on the whole entity.
					businessResult.EntitiesRef[entity].PropertiesRef["ActionDescription"].EntityChildRef[entity.ActionDescription].PropertiesRef["MotivationId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKMotivation");
				}
				else
				{
					// With no entity there is no node to attach to, so the same kind, level and
					// message key go to the top-level violations.
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKMotivation");
				}
			}

			// Same pattern, targeting the OperationId property of the description.
			if (err.ConstraintName == ActionConstraint.FK_Action_Operation_OperationId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["ActionDescription"].EntityChildRef[entity.ActionDescription].PropertiesRef["OperationId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKOperation");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKOperation");
				}
			}

			// Same pattern for BurryingModeId.
			if (err.ConstraintName == ActionConstraint.FK_Action_BurryingMode_BurryingModeId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["ActionDescription"].EntityChildRef[entity.ActionDescription].PropertiesRef["BurryingModeId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKBurryingModeId");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKBurryingModeId");
				}
			}

			// Same pattern for BurryingDelayId.
			if (err.ConstraintName == ActionConstraint.FK_Action_BurryingDelay_BurryingDelayId)
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["ActionDescription"].EntityChildRef[entity.ActionDescription].PropertiesRef["BurryingDelayId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKBurryingDelayId");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKBurryingDelayId");
				}
			}

			// This is the last constraint handled; any other foreign key name produces no
			// violation here.
			if (err.ConstraintName == ActionConstraint.FK_Action_FarmGroup_FarmGroupId) 
			{
				if (entity != null)
				{
					businessResult.EntitiesRef[entity].PropertiesRef["ActionDescription"].EntityChildRef[entity.ActionDescription].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKFarmGroupId");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, "Core.Action.Message.ActionFKFarmGroupId");
				}
			}
		}
	}
}
