using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
#if NET_V8
using System.Text.Json;
using System.Text.Json.Serialization;
#else
using Newtonsoft.Json;
#endif
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using System.Collections;
using Lanlavik.PV.Common.Action;
using System.Transactions;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Task;
using System.Diagnostics;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Threshold;
using System.Security.Authentication;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Classe de service de synchronisation pour le format PC
	/// </summary>
	public partial class SyncPCFormatService : ISyncPCFormatService
	{
		#region RIGHTS 		

		private string AddSupplyToxicitiesAndRiskPhrases(string addingNode, Lanlavik.PV.Common.Supply.Supply supply)
		{

			// Toxicities
			addingNode += String.Format(CultureInfo.InvariantCulture, "<{0}>", PCFormatNode.SupplyToxicities);

			foreach (Toxicities item in EnumHelperPV.GetAllSelectedItems<Toxicities>(supply.ToxicityDescription.Toxicities))
			{
				if (item != Toxicities.Undefined)
				{
					addingNode += String.Format(CultureInfo.InvariantCulture, "<{0} {1}=\"{2}\"/>", PCFormatNode.SupplyToxicity, PCFormatSupplyToxicityProperty.Toxicity, EnumHelper.GetDataValue(item));
				}
			}
			addingNode += String.Format(CultureInfo.InvariantCulture, "</{0}>", PCFormatNode.SupplyToxicities);
			//Risk phrases
			if (supply.RiskAndSafetyPhrasesDescription.RiskPhrases.Any())
			{
				addingNode += String.Format(CultureInfo.InvariantCulture, "<{0}>", PCFormatNode.SupplyRiskPhrases);

				foreach (RiskPhrase riskPhrase in supply.RiskAndSafetyPhrasesDescription.RiskPhrases)
				{
					addingNode += String.Format(CultureInfo.InvariantCulture, "<{0} {1}=\"{2}\"/>", PCFormatNode.SupplyRiskPhrase, PCFormatSupplyRiskPhraseProperty.Id, riskPhrase.Id);
				}
				addingNode += String.Format(CultureInfo.InvariantCulture, "</{0}>", PCFormatNode.SupplyRiskPhrases);
			}
			return addingNode;
		}


		#endregion

		#region RIGHTS VERSION 2

		private BusinessResult<long> GetNodePosition(Guid syncDeviceHistoryId, PCFormatNode pcFormatNode, XmlCondition xmlCondition, SyncMobilityDirection syncDirection, Connect connect = null)
		{
			GetQueryParameters getQueryParameters = PrepareQueryParameters(syncDeviceHistoryId, syncDirection, pcFormatNode, SyncPCFormatRule.GetNodePath(pcFormatNode, true));
			getQueryParameters.GetRowNumber = true;
			getQueryParameters.XmlConditions = new XmlConditionCollection() { xmlCondition };
			return XmlDalService.GetNodePosition(getQueryParameters, connect);
		}

		private BusinessResult AddRight(Guid syncDeviceHistoryId, PCFormatMobilityRight pcFormatMobilityRight, bool value, SyncMobilityDirection syncDirection, Connect connect)
		{
			BusinessResult<string> businessResult = new BusinessResult<string>();
			string addingNodeRightFunction = string.Format(CultureInfo.InvariantCulture, "<{0} {1}=\"{2}\" {3}=\"{4}\" />", PCFormatNode.Right, PCFormatRightProperty.Right, pcFormatMobilityRight, PCFormatRightProperty.Value, EnumHelper.GetDataValue(XmlHelper.GetPCFormatBooleanValue(value)));
			AddNode(syncDeviceHistoryId, addingNodeRightFunction, SyncPCFormatRule.GetNodePath(PCFormatNode.Right, false), syncDirection, PCFormatNode.Right, connect);
			return businessResult;
		}

		private BusinessResult AddRightNodes(DeviceSyncFilter deviceSyncFilter, FunctionManager functionManager, SyncMobilityDirection syncDirection, Connect connect)
		{
			ParameterHelper.CheckNullParameter(deviceSyncFilter, "deviceSyncFilter");

			BusinessResult businessResult = CreateParentNodes(deviceSyncFilter, PCFormatNode.Right, syncDirection, connect);
			if (functionManager == null)
			{
				functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);//Récupérer les fonctions de forcés et en fonction des utilisateurs associés
			}

			bool value = (functionManager.GetFunction("19") != null) && (functionManager.GetFunction("19").RightType != RightType.NoRight);

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.Activity, value, syncDirection, connect));
			}

			value = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "99");

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.EditActivity, value, syncDirection, connect));
			}

			value = (functionManager.GetFunction("4") != null) && (functionManager.GetFunction("4").RightType >= RightType.Consultation);

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.Plot, value, syncDirection, connect));
			}

			value = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "4");

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.EditPlot, value, syncDirection, connect));
			}

			value = (functionManager.GetFunction("6") != null) && (functionManager.GetFunction("6").RightType >= RightType.Consultation);

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.Supply, value, syncDirection, connect));
			}

			value = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "6");

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.EditSupply, value, syncDirection, connect));
			}

			value = !(functionManager.GetFunction("41") != null
									   && functionManager.GetFunction("41").RightType == RightType.NoRight
									   && functionManager.GetFunction("42") != null
									   && functionManager.GetFunction("42").RightType == RightType.NoRight
									   && functionManager.GetFunction("43") != null
									   && functionManager.GetFunction("43").RightType == RightType.NoRight
									   && functionManager.GetFunction("44") != null
									   && functionManager.GetFunction("44").RightType == RightType.NoRight
									   && functionManager.GetFunction("45") != null
									   && functionManager.GetFunction("45").RightType == RightType.NoRight
									   && functionManager.GetFunction("111") != null
									   && functionManager.GetFunction("111").RightType == RightType.NoRight
									   && functionManager.GetFunction("112") != null
									   && functionManager.GetFunction("112").RightType == RightType.NoRight);

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.ImplementationImprovements, value, syncDirection, connect));
			}
			value = (functionManager.GetFunction("29") != null && functionManager.GetFunction("29").RightType >= RightType.Consultation)
									   || (functionManager.GetFunction("30") != null && functionManager.GetFunction("30").RightType >= RightType.Consultation);

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.ImplementationMarkers, value, syncDirection, connect));
			}
			value = (functionManager.GetFunction("21") != null && functionManager.GetFunction("21").RightType >= RightType.Consultation)
									   || (functionManager.GetFunction("22") != null && functionManager.GetFunction("22").RightType >= RightType.Consultation)
									   || (functionManager.GetFunction("23") != null && functionManager.GetFunction("23").RightType >= RightType.Consultation);

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.ImplementationHarvests, value, syncDirection, connect));
			}

			value = (functionManager.GetFunction("114") != null) && (functionManager.GetFunction("114").RightType >= RightType.Consultation);

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.SupplyOtherSutableEntries, value, syncDirection, connect));
			}
			value = functionManager.GetFunction("125") != null
									   && functionManager.GetFunction("125").RightType != RightType.NoRight;

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.BonCommandFarm, value, syncDirection, connect));
			}
			value = functionManager.GetFunction("255") != null && functionManager.GetFunction("255").RightType != RightType.NoRight;

			if (businessResult.IsSuccess)
			{
				businessResult.Merge(AddRight(deviceSyncFilter.SyncDeviceHistoryId, PCFormatMobilityRight.BonCommandFarmEdit, value, syncDirection, connect));
			}
			return businessResult;
		}

		#endregion

		private void GetActionSupportProdFactAndSupportId<TEntity>(List<Guid> supportIds, ActionSupportProdFactCollection<TEntity> actionSupportProdFact, Guid prodFactId) where TEntity : ActionSupportProdFact
		{
			int i = 0;
			if (actionSupportProdFact.Count > supportIds.Count)
			{
				actionSupportProdFact.RemoveRange(supportIds.Count, actionSupportProdFact.Count - supportIds.Count);
			}
			foreach (var actionSupportProd in actionSupportProdFact)
			{
				actionSupportProd.ProdFactId = prodFactId;
				actionSupportProd.SupportId = supportIds[i];
				i++;
			}
		}

		#region Supply
		internal BusinessResult GetJsonSupplies(DeviceSyncFilter deviceSyncFilter, JsonFolderDataExchange smartphoneFolderDataExchange, SyncMobilityDirection syncDirection, Connect connect = null)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult<List<JsonSupply>> businessResultJsonSupplies;
			List<JsonSupply> lstJsonPhytoSupplies = null;
			List<JsonSupply> lstJsonSupplies = null;

			businessResultJsonSupplies = GetJsonEntitiesFromPCFormat(deviceSyncFilter, lstJsonSupplies, PCFormatNode.Supplies, item => Guid.Parse(item.Id), syncDirection, PCFormatSupplyProperty.Id, connect);

			lstJsonSupplies = businessResultJsonSupplies.Value.Distinct(new JsonSupplyComparer()).ToList();
			businessResult.Merge(businessResultJsonSupplies);

			if (businessResult.IsSuccess && lstJsonSupplies != null)
			{
				businessResultJsonSupplies = GetJsonEntitiesFromPCFormat(deviceSyncFilter, lstJsonPhytoSupplies, PCFormatNode.PhytoIds, item => Guid.Parse(item.Id), syncDirection, PCFormatPhytoProperty.Id, connect);

				lstJsonPhytoSupplies = businessResultJsonSupplies.Value.Distinct(new JsonSupplyComparer()).ToList();
				businessResult.Merge(businessResultJsonSupplies);

				if (businessResult.IsSuccess && lstJsonPhytoSupplies != null)
				{
					//Fusion des intrants issus des Ressources et des Phytos
					SyncPCFormatRule.MergeEntities(lstJsonSupplies, lstJsonPhytoSupplies, (supply, phyto) => supply.Id == phyto.Id, EntityKind.Update, PCFormatNode.PhytoIds);
				}
			}

			smartphoneFolderDataExchange.Supplies = lstJsonSupplies;

			return businessResult;
		}

		#endregion

		#region Intervention

		internal BusinessResult GetJsonInterventions(DeviceSyncFilter deviceSyncFilter, JsonFolderDataExchange smartphoneFolderDataExchange, SyncMobilityDirection syncDirection, Connect connect = null)
		{
			BusinessResult businessResult;
			IEnumerable interventionAdd, interventionUpdate, interventionDeleted, interventionJsonDeleted;
			List<Common.Action.Action> lstInterventions = new List<Common.Action.Action>();

			smartphoneFolderDataExchange.Interventions = new List<JsonIntervention>();
			smartphoneFolderDataExchange.InterventionDocuments = new List<JsonInterventionDocument>();
			smartphoneFolderDataExchange.InterventionPlots = new List<JsonInterventionPlot>();
			smartphoneFolderDataExchange.InterventionSupplies = new List<JsonInterventionSupply>();
			smartphoneFolderDataExchange.InterventionHarvests = new List<JsonInterventionHarvest>();
			smartphoneFolderDataExchange.InterventionLabours = new List<JsonInterventionLabour>();
			smartphoneFolderDataExchange.InterventionEquipments = new List<JsonInterventionEquipment>();
			smartphoneFolderDataExchange.InterventionPlotSupplies = new List<JsonInterventionPlotSupply>();
			smartphoneFolderDataExchange.InterventionPlotHarvests = new List<JsonInterventionPlotHarvest>();
			smartphoneFolderDataExchange.InterventionPlotEquipments = new List<JsonInterventionPlotEquipment>();
			smartphoneFolderDataExchange.InterventionPlotLabours = new List<JsonInterventionPlotLabour>();

			businessResult = GetEntitiesFromPCFormat<Common.Action.Action, Guid>(EntityKind.Action, deviceSyncFilter, null, PCFormatNode.Actions, ThresholdConcept.Undefined,
																(item) => { return item.Id; }, syncDirection, PCFormatActionProperty.Id, null, out interventionDeleted,
																out interventionAdd, out interventionUpdate, out interventionJsonDeleted, connect);

			if (businessResult.IsSuccess)
			{
				if (interventionAdd != null)
				{
					lstInterventions.AddRange(interventionAdd as IEnumerable<Common.Action.Action>);
				}
				if (interventionUpdate != null)
				{
					lstInterventions.AddRange(interventionUpdate as IEnumerable<Common.Action.Action>);
				}

				//branchement pour les interventions pour export JSON.
				ConvertActionsInJsonEntities(smartphoneFolderDataExchange, interventionAdd, SyncStatus.Add);
				ConvertActionsInJsonEntities(smartphoneFolderDataExchange, interventionUpdate, SyncStatus.UpdateIsAvailable);

				//branchement pour supprimer une intervention pour mobilité
				if (interventionJsonDeleted != null)
				{
					foreach (Guid id in interventionJsonDeleted)
					{
						smartphoneFolderDataExchange.Interventions.Add(new JsonIntervention()
						{
							Id = SyncPCFormatRule.GetFormatedGuid(id),
							SyncStatus = EnumHelper.GetDataValue(SyncStatus.Delete)
						});
					}
				}
			}
			return businessResult;
		}
		#endregion

	}
}
