using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// Rule service for Phyto sync
	/// </summary>
	public class SyncPhytoRuleService : Lanlavik.PV.Core.Supply.SyncSupplyRuleService<Lanlavik.PV.Common.Supply.Phyto.Phyto, SyncPhytoMessageParameters>
	{
		#region Sync

		/// <summary>
		/// Compute the message for the sync
		/// </summary>
		/// <param name="entity">The entity to sync</param>
		/// <param name="syncMessageParameters">The sync parameters</param>
		/// <returns>The message</returns>
		protected override string GetSyncMessage(Lanlavik.PV.Common.Supply.Phyto.Phyto entity, SyncPhytoMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
		{
			// Both arguments are checked first because entity and parameters are read below
			// without further null checks.
			ParameterHelper.CheckNullParameter(entity, "entity");
			ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");

			object[] myParameters = null;

			// A message built by the base class wins; this override only fills in cases the base
			// leaves empty.
			string message = base.GetSyncMessage(entity, syncMessageParameters, connect, businessResult);
			if (!String.IsNullOrEmpty(message))
			{
				return message;
			}

			// A renamed-existing message takes the old name and the current name, in that order,
			// as format arguments; every other kind uses the resource text as is.
			if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
			{
				// SupplyDescription is read without a null check, so this kind needs a phyto that
				// has a description.
				myParameters = new object[] { syncMessageParameters.OldValue, entity.SupplyDescription.Name };
			}

			if (myParameters != null)
			{
				message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId, myParameters);
			}
			else
			{
				message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
			}

			return message;
		}
		#endregion

		#region Override SaveService based on renaming for locked phytos

		/// <summary>
		/// Rename Phytos if a locked phyto is already named the same.
		/// </summary>
		/// <param name="phytosRef">List of imported phytos.</param>
		/// <param name="phytoFilter">Phyto filter.</param>
		/// <returns>Save result.</returns>
		public static BusinessResult RenameLockedPhytos(PhytoCollection phytosRef, PhytoFilter phytoFilter)
		{
			// Resource key for the suffix; the suffix text itself comes from the current
			// resources.
			const string PHYTO_OLD_SUFFIX = "Core.Supply.Phyto.InputPhytoForm.PhytoOldSuffix";

			BusinessResult final = new BusinessResult();
			BusinessResult tmpBusinessResult;

			PhytoDalService dalService = new PhytoDalService();
			PhytoRuleService phytoRuleService = new PhytoRuleService();
			BusinessResult<PhytoCollection> retreivedPhytos;

			PhytoCollection phytosToRename = new PhytoCollection();

			// Load errors are merged into the final result, but the loop still runs on whatever
			// Value holds.
			retreivedPhytos = dalService.LoadNoSync(phytoFilter);
			final.Merge(retreivedPhytos);

			string oldSuffixPhyto = ApplicationResources.Instance.GetString(PHYTO_OLD_SUFFIX);

			foreach (Lanlavik.PV.Common.Supply.Phyto.Phyto phyto in retreivedPhytos.Value)
			{
				if (phyto.SupplyDescription != null)
				{
					if (phyto.SupplyDescription.ReferentialSupplyId.HasValue)
					{
						Lanlavik.PV.Common.Supply.Phyto.Phyto phytoOrigin = phytosRef.FirstOrDefault(p => p.Id == phyto.SupplyDescription.ReferentialSupplyId.Value);

						if (phytoOrigin != null)
						{
							// Names are compared trimmed and upper-cased, so case and surrounding
							// spaces never cause a rename.
							string originName = phytoOrigin.SupplyDescription.Name.Trim().ToUpperInvariant();
							string savedName = phyto.SupplyDescription.Name.Trim().ToUpperInvariant();

							//Cas : De JWEETING vers JWEETING OLD mais comptage d'id décalé avec une de perdue (cas à ne pas faire)
							//De CORUM - x vers CORUM OLD --> On modifie pas
							//directement JWEETING OLD ou TEST OLD ou TEST TESTER OLD --> On modifie pas
							//JWEETING vers JWEETING - on modifie
							if ((savedName != originName) & (!savedName.Contains(oldSuffixPhyto.ToUpperInvariant()) & originName.Contains(oldSuffixPhyto.ToUpperInvariant())))
							{
                                // The original casing is kept; only the trimmed name plus a space
                                // and the suffix is stored.
                                phyto.SupplyDescription.Name = phyto.SupplyDescription.Name.Trim() + " " + oldSuffixPhyto;
								phytosToRename.Add(phyto);
							}
						}
					}
				}
			}   

			if (phytosToRename.Count() > 0)
			{
				// Renames that would clash with an existing name are dropped rather than saved.
				tmpBusinessResult = phytoRuleService.CheckPhytoNamesUnicity(phytosToRename);
				if (tmpBusinessResult != null && tmpBusinessResult.HasViolations())
				{
					foreach (EntityRef entity in tmpBusinessResult.EntitiesRef)
					{
						if (entity.HasViolations(BusinessViolationLevel.Warning))
						{
							// Only entities carrying warnings are removed from the rename list;
							// other violation levels do not block the rename.
							phytosToRename.Remove(phytosToRename.First(p => (Guid)entity.IdEntity["Id"] == p.Id));	
						}
					}
					// The uniqueness violations are cleared and never merged, so a skipped rename
					// does not show up as an error to the caller.
					tmpBusinessResult.AllViolations().Clear();
				}

				// The list is counted again because every planned rename may have been dropped
				// above.
				if (phytosToRename.Count() > 0)
				{
					tmpBusinessResult = dalService.UpdatePhytos(phytosToRename, phytoFilter);
					final.Merge(tmpBusinessResult);
				}
			}
			return final;
		}

		#endregion
	}
}
