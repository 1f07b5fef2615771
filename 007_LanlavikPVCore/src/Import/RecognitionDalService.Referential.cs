using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Recognitions of RecognitionDalService its parts call and no part defines: the nitrogen fertilizer kinds by their
    /// name (spelling) and the botanical species by the referential's keys, read through their lookups; the harvests by
    /// their name; the actions by their id and the action plots by their recognition id. A row matching one item is
    /// Found, none NotFound, several Multiple.
    /// </summary>
    public partial class RecognitionDalService
    {
        /// <summary>Recognises the nitrogen fertilizer kinds by their label, compared with the kinds' names (case ignored).</summary>
        public static BusinessResult<List<NitrogenFertilizerKindRecognition>> NitrogenFertilizerKindRecognitionOrtho(List<NitrogenFertilizerKindRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");
            var result = new BusinessResult<List<NitrogenFertilizerKindRecognition>> { Value = datas };

            BusinessResult<LookupNitrogenFertilizerKindCollection> kinds = new LoadSupplyService().LoadNitrogenFertilizerKinds(
                new LookupNitrogenFertilizerKindFilter { LoadingLevel = LoadingLevel.All });
            result.Merge(kinds);
            if (!result.IsSuccess || kinds.Value == null)
            {
                return result;
            }

            foreach (NitrogenFertilizerKindRecognition data in datas)
            {
                List<LookupNitrogenFertilizerKind> found = kinds.Value
                    .Where(kind => string.Equals(kind.Name?.Trim(), data.AssociationLabel?.Trim(), StringComparison.OrdinalIgnoreCase))
                    .ToList();
                SetRecognitionState(data, found.Count, () => data.Id = found[0].Id, () => data.Id = 0);
            }
            return result;
        }

        /// <summary>
        /// Recognises the botanical species in the referential by the keys of its columns: the EDI code
        /// (VAR_BOTANICALSPECIES_EDICODE, the row's label), the name (VAR_BOTANICALSPECIES_NAME) and the id
        /// (VAR_BOTANICALSPECIES_ID); a species must match every key given.
        /// </summary>
        public BusinessResult<List<BotanicalSpeciesRecognition>> BotanicalSpeciesRecognitionReferential(List<BotanicalSpeciesRecognition> datas, List<string> keyRN)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keyRN, "keyRN");
            var result = new BusinessResult<List<BotanicalSpeciesRecognition>> { Value = datas };

            LookupBotanicalSpeciesCollection species = new LoadListService().LoadBotanicalSpecies(
                new LookupBotanicalSpeciesFilter { LoadingLevel = LoadingLevel.All, DataKinds = DataKinds.Referential }, out BusinessResult loadResult);
            result.Merge(loadResult);
            if (!result.IsSuccess || species == null)
            {
                return result;
            }

            foreach (BotanicalSpeciesRecognition data in datas)
            {
                IEnumerable<LookupBotanicalSpecies> candidates = species;
                foreach (string key in keyRN)
                {
                    switch (key)
                    {
                        case "VAR_BOTANICALSPECIES_EDICODE":
                            candidates = candidates.Where(item => string.Equals(item.EDIBotanicalSpeciesCode?.Trim(), data.AssociationLabel?.Trim(), StringComparison.OrdinalIgnoreCase));
                            break;
                        case "VAR_BOTANICALSPECIES_NAME":
                            candidates = candidates.Where(item => string.Equals(item.Name?.Trim(), data.Name?.Trim(), StringComparison.OrdinalIgnoreCase));
                            break;
                        case "VAR_BOTANICALSPECIES_ID":
                            candidates = candidates.Where(item => item.Id == data.Id);
                            break;
                    }
                }
                List<LookupBotanicalSpecies> found = candidates.ToList();
                SetRecognitionState(data, found.Count, () => data.Id = found[0].Id, () => data.Id = 0);
            }
            return result;
        }

        /// <summary>
        /// Recognises the action plots already saved by their recognition id (PV.ActionSupport.RecognitionId, the
        /// ActionSupportId the import gives each action plot and checks unique in an action): the row's label is that
        /// id. A label that is no id is NotFound.
        /// </summary>
        public BusinessResult<List<ActionPlotRecognition>> ActionPlotsRecognitionOrtho(List<ActionPlotRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            var result = new BusinessResult<List<ActionPlotRecognition>> { Value = datas };
            const string query = @"SELECT DISTINCT PV.ActionSupport.RecognitionId
                                   FROM PV.ActionSupport
                                   WHERE PV.ActionSupport.DomainId = @DomainId
                                     AND PV.ActionSupport.RecognitionId = @RecognitionId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                foreach (ActionPlotRecognition data in datas)
                {
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                    if (!Guid.TryParse(data.AssociationLabel?.Trim(), out Guid recognitionId))
                    {
                        SetRecognitionState(data, 0, null, () => data.BusinessId = null);
                        continue;
                    }

                    command.Parameters.Clear();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@RecognitionId", recognitionId);
                    int matches = 0;
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            matches++;
                        }
                    }
                    SetRecognitionState(data, matches, () => data.BusinessId = recognitionId, () => data.BusinessId = null);
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Recognises the harvests (products) by their label, compared with the names of the domain's harvests and of
        /// the referential's (PV.Harvest.Name).
        /// </summary>
        public BusinessResult<List<HarvestRecognition>> HarvestsRecognitionOrtho(List<HarvestRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            const string query = @"SELECT PV.Harvest.Id AS ItemId
                                   FROM PV.Harvest
                                   WHERE PV.Harvest.DomainId IN (@DomainId, @LanlavikDomainId)
                                     AND PV.Harvest.Name = @Name ";
            return RecognizeByQuery(datas, query + SqlQueryService.GetCollate() + ";",
                data => data.AssociationLabel?.Trim(),
                (command, label) =>
                {
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.SetParam("@Name", label);
                },
                (data, id) => data.BusinessId = id);
        }

        /// <summary>
        /// Recognises the actions already saved by their id (PV.Action.Id), which the row's label gives, as the action
        /// plots are by their recognition id. A label that is no id is NotFound.
        /// </summary>
        public BusinessResult<List<ActionRecognition>> ActionsRecognitionOrtho(List<ActionRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            const string query = @"SELECT PV.Action.Id AS ItemId
                                   FROM PV.Action
                                   WHERE PV.Action.DomainId = @DomainId
                                     AND PV.Action.Id = @Id;";
            return RecognizeByQuery(datas, query,
                data => Guid.TryParse(data.AssociationLabel?.Trim(), out Guid id) ? id.ToString() : null,
                (command, label) => command.SetParam("@Id", Guid.Parse(label)),
                (data, id) => data.BusinessId = id);
        }

        /// <summary>
        /// Runs the query once per row whose key (from the row) is given, with the current domain (@DomainId) and the
        /// row's parameters, and sets the row's state from the ids (ItemId) it reads: one, Found with that id; none or no
        /// key, NotFound; several, Multiple. The reads stop at the first error of the session.
        /// </summary>
        private static BusinessResult<List<T>> RecognizeByQuery<T>(List<T> datas, string query, Func<T, string> key,
            System.Action<DataAccessCommand, string> setParams, System.Action<T, Guid?> setId)
            where T : RecognitionBase
        {
            var result = new BusinessResult<List<T>> { Value = datas };
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                foreach (T data in datas)
                {
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                    string label = key(data);
                    if (string.IsNullOrEmpty(label))
                    {
                        SetRecognitionState(data, 0, null, () => setId(data, null));
                        continue;
                    }

                    command.Parameters.Clear();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    setParams(command, label);
                    var ids = new HashSet<Guid>();
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ids.Add(reader.GetGuidValue("ItemId"));
                        }
                    }
                    SetRecognitionState(data, ids.Count, () => setId(data, ids.First()), () => setId(data, null));
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>One match: Found (a new association id) and the item taken; none: NotFound; several: Multiple.</summary>
        private static void SetRecognitionState(RecognitionBase data, int matches, System.Action takeFound, System.Action clear)
        {
            if (matches == 1)
            {
                takeFound();
                data.AssociationId = Guid.NewGuid();
                data.State = RecognitionState.Found;
            }
            else if (matches == 0)
            {
                clear();
                data.State = RecognitionState.NotFound;
            }
            else
            {
                data.State = RecognitionState.Multiple;
            }
        }
    }
}
