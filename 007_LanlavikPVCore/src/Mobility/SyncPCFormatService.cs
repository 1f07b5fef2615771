#region using
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.DalTools;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
#endregion
namespace Lanlavik.PV.Core.Mobility
{
	[Guid("D14C076A-D3AA-4242-9EA1-71FECC28C137")]
	public partial class SyncPCFormatService : ISyncPCFormatService
	{
		#region CONSTANTS (PRIVATE)

		private const string _syncDeviceHistoryTable = "PV.SyncDeviceHistory";

		#endregion

		#region FIELDS (PRIVATE)

		private FunctionManager _functionManager;

		private DefaultFilterSettings _defaultFilterSetttings;

		private Dictionary<Guid, string> _geometries;

		private Dictionary<Guid, Guid> _supportPlotIds;

		private List<Dictionary<string, string>> _pcFormatFields;

		private SurfaceKindCollection _surfaceKinds;

		private SupplyKindCollection _supplyKinds;
		/// <summary>
		/// Règles de sérialisation du fichier .xml d'échange avec la tablette
		/// </summary>

		private SyncPCFormatRule _syncPCFormatRule;
		/// <summary>
		/// Noeud du fichier xml id de script en cours
		/// </summary>
		private PCFormatNode _pcFormatNode;

		#region Utilisateurs

		/// <summary>
		/// Utilisateurs par login (clé de stockage)
		/// </summary>
		private Dictionary<string, PVUser> _usersByLogin;

		/// <summary>
		/// Utilisateurs par id (clé de stockage)
		/// </summary>
		private Dictionary<Guid, PVUser> _usersById;

		#endregion

		#region Familles d'attributs folder

		///<summary>
		/// Indique si la cache est pleine
		///</summary>
		private bool _isFolderPropertiesCacheFull;
		/// <summary>
		/// Collection des propriétés de Noeud folder
		/// </summary>
		private Dictionary<PCFormatFolderProperty, Object> _folderProperties;

		#endregion

		#endregion

		#region CONSTRUCTORS

		/// <summary>
		/// Contructeur par défaut.
		/// </summary>
		public SyncPCFormatService()
		{
			_isFolderPropertiesCacheFull = false;
			_folderProperties = new Dictionary<PCFormatFolderProperty, object>();
		}

		#endregion

		#region METHODS (PRIVATE)

		/// <summary>
		/// Builds the column, table and conditions used to query the exchange file for one sync
		/// history and direction, anchored at nodePath.
		/// </summary>
		public static GetQueryParameters PrepareQueryParameters(Guid syncDeviceHistoryId, SyncMobilityDirection syncDirection, PCFormatNode pcFormatNode, string nodePath)
		{
			SyncPCFormatRule syncPCFormatRule = new SyncPCFormatRule();
			GetQueryParameters queryParam = new GetQueryParameters()
			{
				ColumnName = syncPCFormatRule.GetSyncDeviceHistoryColumn(syncDirection),
				TableName = SyncPCFormatRule.GetSyncDeviceHistoryTable(syncDirection),
				MainQueryConditions = SyncPCFormatRule.GetQueryConditions(syncDeviceHistoryId, syncDirection, pcFormatNode),
				NodePath = nodePath,
			};

			return queryParam;
		}
		#endregion

		#region PROPERTIES (PUBLIC)

		/// <summary>
		/// Noeud du fichier xml ou du json id de script en cours
		/// </summary>
		public PCFormatNode PCFormatNode
		{
			get
			{
				return _pcFormatNode;
			}
		}

		/// <summary>
		/// Règles de sérialisation du fichier .xml d'échange avec la tablette
		/// </summary>
		public SyncPCFormatRule SyncPCFormatRule
		{
			// Created lazily on first access. The check is not synchronized, so concurrent first
			// access may create more than one instance.
			get { if (_syncPCFormatRule == null)
				{ _syncPCFormatRule = new SyncPCFormatRule(); }
				return _syncPCFormatRule;
			}
		}

		#region Rights

		/// <summary>
		/// Gestionnaire des droits de l'application
		/// </summary>
		public FunctionManager FunctionManager
		{
			get
			{
				// The rights are loaded once on first access. Any errors collected in the local
				// businessResult are dropped.
				if (_functionManager == null)
				{
					BusinessResult businessResult = new BusinessResult();
					_functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
				}

				return _functionManager;
			}
		}

		/// <summary>
		/// Les paramètres de filtrage du contexte de travail
		/// </summary>
		private DefaultFilterSettings DefaultFilterSettings
		{
			get
			{
				// The default filter of the context level is loaded once. The businessResult
				// returned by the load is not checked.
				if (_defaultFilterSetttings == null)
				{
					BusinessResult businessResult;
					_defaultFilterSetttings = new SettingsService().LoadDefaultFilter(PVContextLevel.Context, out businessResult);
				}

				return _defaultFilterSetttings;
			}
		}

		#endregion

		#endregion

		#region METHODS (PUBLIC)

		#region Get values

		/// <summary>
		/// Retourne les Variables du contexte de l'utilisateur définies pour la gestion de la synchronisation mobilité
		/// </summary>
		/// <param name="syncDeviceHistoryId">Id de l'historique de synchronisation mobilité</param>
		/// <param name="farmGroupId">Identifiant local de la structure principale du dossier pour la synchronisation mobilité</param>
		/// <param name="synchronization">La configuration des concepts à synchroniser</param>
		/// <param name="connect">Connexion à utiliser(ou null)</param>
		/// <returns>Collection des couples clés-valeurs</returns>
		public BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetUpdatedLastSyncServerVersions(Guid syncDeviceHistoryId, Guid farmGroupId, Synchronization synchronization, Connect connect)
		{
			ParameterHelper.CheckNullParameter(farmGroupId, "farmGroupId");

			BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> result = new BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>>();
			Dictionary<Guid, HashSet<SyncVersions>> lastSyncServerVersions = new Dictionary<Guid, HashSet<SyncVersions>>();
			BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> settingsValuesOut = GetLastSyncServerVersions(syncDeviceHistoryId, farmGroupId, synchronization, SyncMobilityDirection.Out, connect);
			BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> settingsValuesIn = GetLastSyncServerVersions(syncDeviceHistoryId, farmGroupId, synchronization, SyncMobilityDirection.In, connect);

			result.Merge(settingsValuesOut);
			result.Merge(settingsValuesIn);

			// The merged dictionary is only set when both directions succeed. Otherwise Value
			// stays at its default while the violations of both calls are already merged.
			if (settingsValuesOut.IsSuccess && settingsValuesIn.IsSuccess)
			{
				foreach (KeyValuePair<Guid, HashSet<SyncVersions>> settingsValueOut in settingsValuesOut.Value)
				{
					// A concept keeps its Out versions only if at least one of them is above zero;
					// otherwise the In versions for the same task id are taken. This relies on
					// every Out key also being present in the In dictionary, which holds because
					// both calls fill in every task of the same synchronization. Max throws on an
					// empty set, but GetSyncVersions never returns one.
					if (settingsValueOut.Value.Max(syncVersions => syncVersions.LastServerSyncVersion) > 0)
					{
						lastSyncServerVersions.Add(settingsValueOut.Key, settingsValueOut.Value);
					}
					else
					{
						lastSyncServerVersions.Add(settingsValueOut.Key, settingsValuesIn.Value[settingsValueOut.Key]);
					}
				}
				result.Value = lastSyncServerVersions;

			}

			return result;
		}

		/// <summary>
		/// Retourne les Variables du contexte de l'utilisateur définies pour la gestion de la synchronisation mobilité hors droits similaire le temp que le scripte soit corrigé 
		/// </summary>
		/// <param name="syncDeviceHistoryId">Id de l'historique de synchronisation mobilité</param>
		/// <param name="farmGroupId">Identifiant local de la structure principale du dossier pour la synchronisation mobilité</param>
		/// <param name="synchronization">La configuration des concepts à synchroniser</param>
		/// <returns>Collection des couples clés-valeurs</returns>
		public BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSyncServerVersions(Guid syncDeviceHistoryId, Guid farmGroupId, Synchronization synchronization, Connect connect)
		{
			return GetLastSyncServerVersions(syncDeviceHistoryId, farmGroupId, synchronization, SyncMobilityDirection.In, connect);
		}

		public BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> GetLastSyncServerVersions(Guid syncDeviceHistoryId, Guid farmGroupId, Synchronization synchronization, SyncMobilityDirection syncDirection, Connect connect)
		{
			ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
			ParameterHelper.CheckNullParameter(synchronization, "synchronization");
			ParameterHelper.CheckNullParameter(synchronization.Tasks, "synchronization.Tasks");

			BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> result = new BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>>();
			result.Value = new Dictionary<Guid, HashSet<SyncVersions>>();
			BusinessResult<XElement> nodeResult = null;

			nodeResult = GetLastSyncServerVersionsNode(syncDeviceHistoryId, syncDirection, connect);

			result.Merge(nodeResult);
			if (nodeResult.HasViolations())
			{
				return result;
			}

			HashSet<SyncVersions> syncVersions;
			if (nodeResult.Value != null)
			{
				// Descendants() visits every element under the returned node, and each one must
				// carry ConceptId, Value and DomainId attributes. A missing attribute throws on
				// .Value, and a value that is not an integer throws in Convert.ToInt32.
				foreach (XElement lastSyncServerVersionNode in nodeResult.Value.Descendants())
				{
					SyncConcept concept = EnumHelperPV.EnumValueOf<SyncConcept>(lastSyncServerVersionNode.Attribute(XName.Get("ConceptId")).Value);
					int lastSyncServerVersion = Convert.ToInt32(lastSyncServerVersionNode.Attribute(XName.Get("Value")).Value, CultureInfo.InvariantCulture);
					int tableDomainId = Convert.ToInt32(lastSyncServerVersionNode.Attribute(XName.Get("DomainId")).Value, CultureInfo.InvariantCulture);
					// A node counts as shared data only when its DomainId equals the referential
					// domain of the synchronization; every other domain is treated as specific. A
					// node whose concept and kind match no task is ignored.
					DataKinds dataKind = tableDomainId == synchronization.ReferentialDomainId ? DataKinds.Shared : DataKinds.Specific;

					SyncTask syncTask = synchronization.Tasks.Find(item => item.Concept == concept && item.DataKind == dataKind);

					if (syncTask != null)
					{
						syncVersions = GetSyncVersions(syncTask.Concept, lastSyncServerVersion, farmGroupId);
						// Add throws if two nodes resolve to the same task id.
						result.Value.Add(syncTask.Id, syncVersions);
					}
				}
			}

			//Ajout des tâches sans ancienne version et des une tâches non-trouvées dans le fichier vers le serveur
			foreach (SyncTask task in synchronization.Tasks)
			{
				if (!result.Value.ContainsKey(task.Id))
				{
					syncVersions = GetSyncVersions(task.Concept, 0, farmGroupId);
					result.Value.Add(task.Id, syncVersions);
				}
			}

			return result;
		}

		private static HashSet<SyncVersions> GetSyncVersions(SyncConcept concept, long lastServerSyncVersion, Guid farmGroupId)
		{
			HashSet<SyncVersions> syncVersions = new HashSet<SyncVersions>();
			syncVersions.Add(new SyncVersions() { FarmGroupId = farmGroupId, LastServerSyncVersion = lastServerSyncVersion });
			// These concepts also get a second entry with no farm group, carrying the same
			// version, alongside the entry for the given farm group.
			if (concept == SyncConcept.SolutionProduct || concept == SyncConcept.SolutionAmendment || concept == SyncConcept.SolutionPowder || concept == SyncConcept.CropBinderProduct || concept == SyncConcept.CropType)
			{
				syncVersions.Add(new SyncVersions() { FarmGroupId = null, LastServerSyncVersion = lastServerSyncVersion });
			}
			return syncVersions;
		}

		/// <summary>
		/// Met à jour les version des données publiques et spécifiques dans le fichier utilisé pour la synchronisation de la tablette vers le serveur.
		/// </summary>
		/// <param name="syncDeviceHistoryId">L'id de l'historique de synchronisation mobilité</param>
		/// <param name="syncDomainId">TableDomainId (référentiel ou site)</param>
		/// <param name="concept">Concept à sauvegarder</param>
		/// <param name="syncVersions">Les nouvelles versions</param>
		/// <returns>Le résultat d'exécution</returns>
		public static BusinessResult UpdateLastSyncServerVersion(Guid syncDeviceHistoryId, int syncDomainId, SyncConcept concept, HashSet<SyncVersions> syncVersions, Connect connect)
		{
			ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
			ParameterHelper.CheckNullParameter(syncVersions, "syncVersions");

			// Only the first entry of the set is written, so when a set holds both a farm-group
			// entry and a shared entry, the stored value depends on the set's enumeration order.
			// Formatting uses the invariant culture, so the number is written without
			// culture-specific separators.
			string lastSyncServerVersionNode = string.Format(CultureInfo.InvariantCulture, "<LastSyncServerVersion ConceptId=\"{0}\" ConceptName=\"{1}\" DomainId=\"{2}\" Value=\"{3}\"/>",
				EnumHelperPV.StringValueOf(concept), concept.ToString(), syncDomainId, syncVersions.First().LastServerSyncVersion);

			// Passing an empty string as the PCFormatNode argument picks the overload that takes a
			// path string. For Out, that path is not used, and the node is stored through the
			// entity of the LastSyncServerVersions node.
			return AddNode(syncDeviceHistoryId, lastSyncServerVersionNode, string.Empty, SyncMobilityDirection.Out, PCFormatNode.LastSyncServerVersions, connect);
		}

		/// <summary>
		/// Retourne l'id du contexte de travail d'un syncDeviceHistoryId
		/// </summary>
		/// <param name="syncDeviceHistoryId">L'id d'un script de uChoose</param>
		/// <param name="connect">connexion active</param>
		/// <returns>Le contexte de travail du script courant</returns>
		public BusinessResult<Guid> GetContextId(Guid syncDeviceHistoryId, Connect connect)
		{
			ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");

			BusinessResult<Guid> result = new BusinessResult<Guid>();
			BusinessResult<string> singleSyncResult = null;

			singleSyncResult = GetFolderAttribute(syncDeviceHistoryId, "ContextId", SyncMobilityDirection.In, connect);

			result.Merge(singleSyncResult);

			if (result.IsSuccess)
			{
				// A missing or empty ContextId attribute gives Guid.Empty instead of an error. A
				// value that is not a valid Guid throws.
				if (!String.IsNullOrEmpty(singleSyncResult.Value))
				{
					result.Value = new Guid(singleSyncResult.Value);
				}
				else
				{
					result.Value = Guid.Empty;
				}
			}

			return result;
		}

		/// <summary>
		/// Vérifie que les types d'enregistrement des concepts du fichier xml contiennent des enregistrements
		/// </summary>
		/// <param name="syncDeviceHistoryId">Id de l'historique de la synchronisation mobilité</param>
		/// <param name="syncPCFormatConcepts">Collection des concepts pour lesquels il faut vérifier la présence des enregistrements associés</param>
		/// <param name="connect">Connexion active</param>
		/// <returns>Collection des concepts avec indication de la présence des enregistrements</returns>
		public BusinessResult<Dictionary<SyncPCFormatConcept, bool>> GetSyncPCFormatTablesState(Guid syncDeviceHistoryId, List<SyncPCFormatConcept> syncPCFormatConcepts, Connect connect)
		{
			ParameterHelper.CheckNullParameter(syncPCFormatConcepts, "syncPCFormatConcepts");

			XmlCondition pcFormatCondition;
			BusinessResult<Dictionary<SyncPCFormatConcept, bool>> result = new BusinessResult<Dictionary<SyncPCFormatConcept, bool>>();
			result.Value = new Dictionary<SyncPCFormatConcept, bool>();

			foreach (SyncPCFormatConcept concept in syncPCFormatConcepts)
			{
				// Tous les concepts dont l'existence de l'enregistrement principal n'a pas compatible avec le noeud champ formdefs du fichier
				if (concept is SyncPCFormatConcept.StandardClimateChart or SyncPCFormatConcept.SpecificClimateChart or SyncPCFormatConcept.FcConsValuesForStage)
				{
					result.Value.Add(concept, true);
					continue;
				}

				// ScriptActions is skipped completely, so it never appears in the returned
				// dictionary.
				if (concept != SyncPCFormatConcept.ScriptActions)
				{
					PCFormatNode pcFormatNodeMainParent = SyncPCFormatDescriptionAttribute.GetNodeValue(concept);
					string nodePath = this.SyncPCFormatRule.GetNodePath(pcFormatNodeMainParent, true);
					pcFormatCondition = new XmlCondition() { NodeType = nodePath };
					BusinessResult<bool> isNodeExistingResult = IsNodeExisting(syncDeviceHistoryId, pcFormatCondition, SyncMobilityDirection.In, pcFormatNodeMainParent, connect);

					result.Merge(isNodeExistingResult);
					// On the first violation, the partial dictionary is dropped and null is
					// returned.
					if (result.HasViolations())
					{
						result.Value = null;
						return result;
					}

					if (!isNodeExistingResult.Value)
					{
						result.Value.Add(concept, false);
					}
					else
					{
						List<string> queryConditions;
						BusinessResult<int> nodeCountResult;
						List<PCFormatNode> pcFormatNodeChilds = this.SyncPCFormatRule.ChildEnumValuesOf(pcFormatNodeMainParent);
						// Record presence is judged by the first child node of the main parent
						// only. The count is always read from the Download column, whatever the
						// direction.
						queryConditions = SyncPCFormatRule.GetQueryConditions(syncDeviceHistoryId, SyncMobilityDirection.In, pcFormatNodeChilds[0]);
						nodePath = this.SyncPCFormatRule.GetNodePath(pcFormatNodeChilds[0], true);
						nodeCountResult = XmlDalService.GetNodeCount(nodePath, _syncDeviceHistoryTable, SyncDeviceHistoryColumn.Download.ToString(), queryConditions, null, connect);
						result.Merge(nodeCountResult);

						// A failed count still leads to an entry, because nodeCountResult.Value is
						// read after its violations have been merged.
						if (nodeCountResult.Value == 0)
						{
							result.Value.Add(concept, false);
						}
						else
						{
							result.Value.Add(concept, true);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Retourne les informations associée aux Folder d'un noeud Script
		/// </summary>
		/// <param name="syncDeviceHistoryId">l'id d'un tel noeud</param>
		/// <param name="syncDirection">Direction de la synchronisation</param>
		/// <param name="connect">Connexion à la base</param>
		/// <returns>Le résultat des informations associée ex name,version...</returns>
		public BusinessResult<Dictionary<PCFormatFolderProperty, object>> GetFolderAttributes(Guid syncDeviceHistoryId, SyncMobilityDirection syncDirection, Connect connect = null)
		{
			Dictionary<PCFormatFolderProperty, object> folderAttributes;
			BusinessResult<Dictionary<PCFormatFolderProperty, object>> result = new BusinessResult<Dictionary<PCFormatFolderProperty, object>>();
			folderAttributes = new Dictionary<PCFormatFolderProperty, object>();

			BusinessResult<string> getQueryResult = XmlDalService.GetSelectQuery(PrepareQueryParameters(syncDeviceHistoryId, syncDirection, PCFormatNode.Script, "/" + PCFormatNode.Script.ToString()));
			result.Merge(getQueryResult);

			if (result.IsSuccess)
			{

				getQueryResult = this.GetNodes(connect, getQueryResult.Value);
				result.Merge(getQueryResult);
				if (result.IsSuccess && getQueryResult.Value != null)
				{
					// Only the attributes of the first root element are read. Enum.Parse throws on
					// an attribute name that is not a PCFormatFolderProperty member, so the null
					// check never filters anything out.
					foreach (XAttribute folderAttribute in XDocument.Parse(getQueryResult.Value).Elements().First().Attributes())
					{
						object objValue = Enum.Parse(typeof(PCFormatFolderProperty), folderAttribute.Name.ToString());
						if (objValue != null)
							folderAttributes.Add((PCFormatFolderProperty)objValue, folderAttribute.Value);
					}
				}

			}

			// The dictionary is returned, possibly empty, even when the query failed, along with
			// the merged violations.
			result.Value = folderAttributes;

			return result;
		}


		#endregion

		#region Add, Update, Delete

		private BusinessResult AddNode(Guid syncDeviceHistoryId, string node, PCFormatNode referenceNode, SyncMobilityDirection syncDirection, PCFormatNode pcFormatNode, Connect connect)
		{
			return AddNode(syncDeviceHistoryId, node, this.SyncPCFormatRule.GetNodePath(referenceNode, false), syncDirection, pcFormatNode, connect);
		}

		private BusinessResult AddNodes(Guid syncDeviceHistoryId, List<string> nodes, PCFormatNode referenceNode, SyncMobilityDirection syncDirection, Connect connect)
		{
			int count = 0;
			BusinessResult result = new BusinessResult();
			List<string> nodesToSave = new List<string>();
			// The flush threshold is a character count: 3000 for In and 24000 for Out. Any other
			// direction leaves it at 0, so every node is written on its own.
			if (syncDirection == SyncMobilityDirection.In)
			{
				count = 3000;
			}
			else if (syncDirection == SyncMobilityDirection.Out)
			{
				count = 24000;

			}
			foreach (string item in nodes)
			{

				nodesToSave.Add(item);
				// The running size is summed again over the whole pending batch for every added
				// node, so its cost grows with the batch size.
				var size = nodesToSave.Sum(item => item.Length);
				// After the first failed write, nodes are still collected but never written again,
				// and the merged result keeps that failure.
				if (result.IsSuccess)
				{
					// A batch is flushed once its accumulated length exceeds the limit, so a
					// flushed batch can overshoot the limit by up to one node. The last node
					// always forces a flush. Because the check uses equality against nodes.Last(),
					// a node whose text equals the final node also triggers an early flush.
					// Example: with the In limit of 3000, nodes of 1200 characters flush after the
					// third node, at 3600 characters.
					if (size > count || item == nodes.Last())
					{
						string nodeToSave = string.Concat(nodesToSave);

						result.Merge(AddNode(syncDeviceHistoryId, nodeToSave, this.SyncPCFormatRule.GetNodePath(referenceNode, false), syncDirection, referenceNode, connect));
						nodesToSave.Clear();

					}


				}
			}

			return result;
		}

		/// <summary>
		/// Ajoute un noeud au fichier xml d'échange avec les tablettes
		/// </summary>
		/// <param name="syncDeviceHistoryId">Id du script</param>
		/// <param name="node">le contenu xml à ajouter</param>
		/// <param name="parentNodePath">le chemin du noeud où l'on souhaite ajouter le node</param>		
		/// <param name="syncDirection">Sens d'échange avec la tablette, entrée ou sortie</param>
		/// <param name="connect">Connexion à la bdd</param>
		/// <returns>Résultat de l'éxécution </returns>
		public static BusinessResult AddNode(Guid syncDeviceHistoryId, string node, string parentNodePath, SyncMobilityDirection syncDirection, PCFormatNode pcFormatNode, Connect connect)
		{
			ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
			ParameterHelper.CheckNullParameter(syncDirection, "syncDirection");
			ParameterHelper.CheckNullParameter(node, "node");

			BusinessResult result = null;

			// A direction other than In or Out leaves the result null.
			if (syncDirection == SyncMobilityDirection.In)
			{
				// In writes the node under the given parent path in the XML. Out stores it as an
				// entity keyed by pcFormatNode and does not use the path.
				result = XmlDalService.AddNodeForXMLIn(syncDeviceHistoryId, node, parentNodePath, connect);
			}
			else if (syncDirection == SyncMobilityDirection.Out)
			{
				result = AddSyncDevicePCFormatEntity(syncDeviceHistoryId, pcFormatNode, node, connect);
			}

			return result;
		}

		#endregion

		#region Is Exist

		private BusinessResult<bool> IsNodeExisting(Guid syncDeviceHistoryId, XmlCondition pcFormatCondition, SyncMobilityDirection syncDirection, PCFormatNode pcFormatNode, Connect connect)
		{
			ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
			ParameterHelper.CheckNullParameter(pcFormatCondition, "pcFormatCondition");

			List<string> queryConditions = SyncPCFormatRule.GetQueryConditions(syncDeviceHistoryId, syncDirection, pcFormatNode);
			List<SqlParameter> queryParameters = new List<SqlParameter>()
			{
				SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId)
			};

			return XmlDalService.IsNodeExisting(_syncDeviceHistoryTable, this.SyncPCFormatRule.GetSyncDeviceHistoryColumn(syncDirection), queryConditions, queryParameters, pcFormatCondition, connect);
		}

		#endregion

		#region Others
		/// <summary>
		/// Ajoute un element PCFormat à un PCFormatNode
		/// </summary>
		/// <typeparam name="TEntity">Le type de l'enregistrement d'où proviennent les informations Plot, Farm...</typeparam>
		/// <param name="param">Les parameters de descriptions du noeud page</param>
		/// <param name="entity">L'enregistrement d'où est extraite les informations</param>        
		/// <param name="connect">Connexion à base de donnée (obligatoire pour l'ajout de l'enregistrement)</param>
		/// <param name="checkParentNode">Faut-il verifier l'existance des parent nodes?</param>
		/// <returns>Le contenu sous forme d'attribut du pcFormat généré</returns>		
		/// <param name="isRecordingNeeded">Faut-il enregistrer le noeud dans le fichier d'échange mobilité</param>		
		public BusinessResult<string> AddPCFormatFromEntity<TEntity>(PCFormatFromEntityParameters param, TEntity entity, bool checkParentNode, bool isRecordingNeeded, Connect connect) where TEntity : class
		{
			ParameterHelper.CheckNullParameter(param, "deviceHistory");
			string contentToSave = string.Empty;

			BusinessResult<string> result = new BusinessResult<string>() { Value = string.Empty };

			if (checkParentNode)
			{
				result.Merge(this.CreateParentNodes(param.DeviceSyncFilter, param.PCFormatNode, param.SyncDirection, connect));
				if (!result.IsSuccess)
				{
					return result;
				}
			}

			BusinessResult<string> recordNodeResult = this.GetEntityPCFormatProperties<TEntity>(param.EntityKind, param.DeviceSyncFilter.SyncDeviceHistoryId, entity, param.PCFormatNode, param.SyncDirection);
			result.Merge(recordNodeResult);
			if (!result.IsSuccess)
			{
				return result;
			}

			List<PCFormatNode> childs = this.SyncPCFormatRule.ChildEnumValuesOf(param.PCFormatNode);
			string syncStatus = string.Empty;
			if (param.IsSyncStatusNeeded)
			{
				syncStatus = String.Format(CultureInfo.InvariantCulture, "{0}=\"{1}\"", PCFormatFolderProperty.SyncStatus, EnumHelper.GetDataValue<SyncStatus>(param.SyncStatus));
			}
			// The opening tag is written even when no sync status is needed, so it may contain
			// extra blank space, which XML allows inside a tag.
			contentToSave += String.Format(CultureInfo.InvariantCulture, "<{0} {1} {2} >", param.PCFormatNode, recordNodeResult.Value, syncStatus);

			// Script nodes get no child elements here; their content comes from the folder node
			// added further down.
			if (param.PCFormatNode != PCFormatNode.Script)
			{
				foreach (PCFormatNode child in childs)
				{

					this.WriteElements<TEntity, TEntity>(child, ref contentToSave, param, entity, entity);

				}
			}

			contentToSave = AddPCFormatEntitySpecific(param, entity, connect, contentToSave, result);

			// The closing tag is only added when there is content, and content can be emptied by
			// the entity-specific step.
			if (!string.IsNullOrEmpty(contentToSave))
			{
				contentToSave += String.Format(CultureInfo.InvariantCulture, "</{0}>", param.PCFormatNode);
			}

			result.Value = contentToSave;

			// Without recording, the method only builds and returns the XML text.
			if (!result.IsSuccess || !isRecordingNeeded)
			{
				return result;
			}

			if (param.PCFormatNode == PCFormatNode.Script)
			{
				Dictionary<PCFormatFolderProperty, Object> folderProperties = null;
				// Folder properties are only filled for a JsonWorkFile. For any other entity, null
				// is passed to AddFolderNode. The "PV_" prefix is stripped before the id is parsed
				// as a Guid, and a malformed id throws.
				if (entity is JsonWorkFile jsonWorkFile)
				{
					folderProperties = new Dictionary<PCFormatFolderProperty, Object>();
					folderProperties.Add(PCFormatFolderProperty.Version, ConfigurationDeployment.ApplicationInformations.Version);
					folderProperties.Add(PCFormatFolderProperty.Year, InformationHelper.GetYear());
					folderProperties.Add(PCFormatFolderProperty.WorkFileId, new Guid(jsonWorkFile.Id.Replace("PV_", String.Empty)));
					folderProperties.Add(PCFormatFolderProperty.WorkFileName, jsonWorkFile.Name);
					folderProperties.Add(PCFormatFolderProperty.CountryCode, jsonWorkFile.CountryCode);
					folderProperties.Add(PCFormatFolderProperty.SurfaceUnitId, jsonWorkFile.SurfaceUnitId);
					folderProperties.Add(PCFormatFolderProperty.WorkFileManagamentType, null);
					folderProperties.Add(PCFormatFolderProperty.ContextId, jsonWorkFile.ContextId);
					folderProperties.Add(PCFormatFolderProperty.DataSetLabel, jsonWorkFile.DataSetLabel);
					folderProperties.Add(PCFormatFolderProperty.ProjectionSystemId, jsonWorkFile.ProjectionSystemId);
				}

				result.Merge(AddFolderNode(param.DeviceSyncFilter, param.SyncDirection, folderProperties, connect));
			}
			else
			{
				result.Merge(this.AddNode(param.DeviceSyncFilter.SyncDeviceHistoryId, contentToSave, param.PCFormatNode, param.SyncDirection, param.PCFormatNode, connect));
			}

			return result;
		}

		#endregion

		#endregion
	}
}
