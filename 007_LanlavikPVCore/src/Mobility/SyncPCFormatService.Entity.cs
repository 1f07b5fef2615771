using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Part of the PC-format service for a single entity: the long conversion adds one (a workfile), the reading of the
	/// nodes of a synchronisation state builds one from its node.
	/// </summary>
	public partial class SyncPCFormatService
	{
		/// <summary>
		/// Ajoute un element PCFormat à un PCFormatNode, ses noeuds parents créés au besoin et le noeud enregistré dans le
		/// fichier d'échange mobilité (sur sa propre connexion).
		/// </summary>
		public BusinessResult<string> AddPCFormatFromEntity<TEntity>(PCFormatFromEntityParameters param, TEntity entity) where TEntity : class
		{
			return AddPCFormatFromEntity(param, entity, true, true, null);
		}

		/// <summary>
		/// Construit l'entité décrite par un noeud PCFormat : ses attributs (selon l'en-tête du noeud) puis ses listes
		/// enfants. Le noeud doit avoir pcFormatNode pour racine, sinon le résultat est en erreur.
		/// </summary>
		private BusinessResult<TEntity> GetEntityFromPCFormat<TEntity>(EntityKind entityKind, string node, PCFormatNode pcFormatNode, DeviceSyncFilter deviceSyncFilter,
			SyncMobilityDirection syncDirection, Connect connect) where TEntity : class, new()
		{
			BusinessResult<TEntity> result = GetMainEntityFromPCFormat(deviceSyncFilter, entityKind, new TEntity(), pcFormatNode,
				SyncPCFormatRule.CreatePCFormatConceptProperyInstance(pcFormatNode), node);
			if (result.Value == null)
			{
				result.AddError(BusinessErrorKinds.Empty, "The node is no " + pcFormatNode + " node.");
				return result;
			}
			if (result.IsSuccess)
			{
				result.Merge(AddEntitySubList(entityKind, result.Value, pcFormatNode, node));
			}
			return result;
		}
	}
}
