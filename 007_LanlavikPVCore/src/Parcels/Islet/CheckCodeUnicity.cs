/*
 * Checks that islet codes are unique among islets that share a harvest year, farm and islet kind.
 * Run splits the input into those groups. For each group, the stored islets are loaded, the islets
 * being checked are laid over them by Id, and the result is sorted by code. Each checked islet
 * whose code occurs more than once gets an Error violation in the BusinessResult. _useAnCode is
 * set at the start of RunSameFarmHarvestKind and then read by every later step, so it decides both
 * which code is compared and how the message is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Unicité sur le code ilôt (la valeur est soit le code, soit l'AN code)
    /// </summary>
    public class CheckCodeUnicity
    {
        /// <summary>
        /// Merge sorts with this comparer and FindDuplicates passes the same comparer to
        /// Std.EqualRange, so both steps see one ordering of ANCode.
        /// </summary>
        private readonly IComparer<Common.Parcels.Islet.Islet> _anCodeComparer;

        /// <summary>
        /// Set from the right on function "239" before each group is checked. When true the ANCode
        /// is compared; otherwise the Code is compared as text.
        /// </summary>
        private bool _useAnCode;

        /// <summary>
        /// Connexion
        /// </summary>
        public ConnectBase Conn { get; set; }

        /// <summary>
        /// Manager des droits
        /// </summary>
        public FunctionManagerBase Fcts { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public CheckCodeUnicity()
        {
            // The ordinal comparison is case-sensitive and ignores culture, so "a1" and "A1" count
            // as different codes. A null code sorts before any text, and two null codes compare
            // equal.
            _anCodeComparer = new LambdaComparer<Common.Parcels.Islet.Islet>((a, b) => string.CompareOrdinal(a.ANCode, b.ANCode));
        }

        /// <summary>
        /// Unicité sur le code ilôt (la valeur est soit le code, soit l'AN code)
        /// </summary>
        /// <param name="islets">Ilôts</param>
        /// <param name="conn">Connexion</param>
        /// <param name="br">Résultat des contrôles</param>
        /// <param name="fcts">Gestionnaire des droits</param>
        public static void Run(IList<Common.Parcels.Islet.Islet> islets, ConnectBase conn, BusinessResult br, FunctionManagerBase fcts)
        {
            // Static entry point that builds an instance with the given connection and rights,
            // then runs the check once.
            var checkCodeUnicity = new CheckCodeUnicity { Conn = conn, Fcts = fcts };
            checkCodeUnicity.Run(islets, br);
        }

        /// <summary>
        /// Unicité sur le code ilôt (la valeur est soit le code, soit l'AN code) 
        /// </summary>
        /// <param name="islets">Ilôts</param>
        /// <param name="br">Résultat des contrôles</param>
        public void Run(IList<Common.Parcels.Islet.Islet> islets, BusinessResult br)
        {
            // Contrôle par exploitation d'une année donnée
            var gpByFarmHarvestKind = islets.GroupBy(item => Tuple.Create(item.HarvestYearId, item.FarmId, item.PVIsletKind));
            // Tuple equality is structural, so islets with the same year, farm and kind fall into
            // one group. An empty input makes no groups and queries nothing.
            foreach (var item in gpByFarmHarvestKind)
            {
                // Each group opens its own data session and reloads its own stored islets.
                RunSameFarmHarvestKind(item.ToList(), br);
            }
        }

        /// <summary>
        /// Unicité sur le code ilôt pour une même exploitation, campagne et type
        /// </summary>
        /// <param name="islets">Ilôts</param>
        /// <param name="br">Résultat des contrôles</param>
        public void RunSameFarmHarvestKind(IList<Common.Parcels.Islet.Islet> islets, BusinessResult br)
        {
            // The right is read again for each group, so every step of this group sees the same
            // value.
            _useAnCode = Fcts.GetFunction("239").RightType != RightType.NoAccess;
            using (var session = new DataAccessSession<SqlDataExceptionHandlerIslet>(Conn, br))
            {
                // Charge les ilôts enregistres et écrase les enregistrés avec les valeurs actuelles.
                var farmHarvestKind = islets.First();
                // The first islet supplies the group key. A direct caller must pass a non-empty
                // list whose islets all share one year, farm and kind, because First throws on an
                // empty list.
                var all = LoadExisting(session, farmHarvestKind.HarvestYearId, farmHarvestKind.FarmId, farmHarvestKind.PVIsletKind);
                // Without this overlay, an islet whose code is being changed would still be
                // compared with its own old stored code.
                Merge(all, islets);

                // Recherche des doublons
                var errors = FindDuplicates(all, islets);
                if (errors.Count != 0)
                {
                    PopulateBr(session.Connection as Connect, br, errors);
                }

                // Complete is reached only when no exception was thrown before it.
                session.Complete();
            }
        }

        /// <summary>
        /// The query returns the Id and one text column aliased Code. With AN codes this is ANCode;
        /// otherwise it is the integer Code cast to NVARCHAR(40). Either value is stored in ANCode,
        /// so every later comparison reads a single field.
        /// </summary>
        private List<Common.Parcels.Islet.Islet> LoadExisting(DataAccessSession<SqlDataExceptionHandlerIslet> session, Guid harvestYearId, Guid farmId, PVIsletKinds kind)
        {
            var queryBuilder = new IsletQueryBuilder();
            queryBuilder.Fields.Add("PV.Islet.Id");
            queryBuilder.Fields.Add(_useAnCode ? "PV.Islet.ANCode AS Code" : "CAST(PV.Islet.Code AS NVARCHAR(40)) AS Code");
            queryBuilder.HarvestYearIds = harvestYearId.Yield().ToList();
            queryBuilder.FarmIds = farmId.Yield().ToList();
            queryBuilder.Kinds = kind;
            queryBuilder.Build();

            var all = new List<Common.Parcels.Islet.Islet>();
            using (var cmd = session.CreateSqlCommand(queryBuilder.Query))
            {
                queryBuilder.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var islet = new Common.Parcels.Islet.Islet();
                        islet.Id = reader.GetValue<Guid>("Id");
                        islet.ANCode = SqlQueryService.GetStringFromDataReader(reader, "Code");
                        all.Add(islet);
                    }
                }
            }

            return all;
        }

        /// <summary>
        /// Stored islets are keyed by Id. ToDictionary throws if the query returns the same Id
        /// twice. Example: stored Id1 "12" and Id2 "13"; checking Id2 with code "12" leaves Id1
        /// "12" and Id2 "12", which sort next to each other.
        /// </summary>
        private void Merge(List<Common.Parcels.Islet.Islet> all, IList<Common.Parcels.Islet.Islet> toCheck)
        {
            var dico = all.ToDictionary(item => item.Id);
            foreach (var current in toCheck)
            {
                // Remove followed by Add lets a checked islet replace its stored copy. If toCheck
                // holds the same Id twice, the later entry wins.
                dico.Remove(current.Id);
                var newOne = current.Clone();
                // The unified code is written to the clone, so the comparer, which reads ANCode,
                // compares the value the rules use.
                newOne.ANCode = IsletRule.GetUnifiedCode(newOne, _useAnCode);
                dico.Add(current.Id, newOne);
            }

            all.Clear();
            all.AddRange(dico.Values);
            // The dictionary order is discarded; the list is re-sorted by code for the range
            // search.
            all.Sort(_anCodeComparer);
        }

        private List<Common.Parcels.Islet.Islet> FindDuplicates(List<Common.Parcels.Islet.Islet> all, IList<Common.Parcels.Islet.Islet> toCheck)
        {
            var errors = new List<Common.Parcels.Islet.Islet>();
            foreach (var item in toCheck)
            {
                var islet = new Common.Parcels.Islet.Islet();
                // The probe islet carries only the code, because the comparer reads nothing else.
                islet.ANCode = IsletRule.GetUnifiedCode(item, _useAnCode);

                // The checked islet is itself in the list, so a count of 1 means its code is
                // unique and 2 or more means a duplicate. If the clashing islet is only stored,
                // only the checked islet is reported; if both are being checked, both are
                // reported.
                if (Std.EqualRange(all, islet, 0, all.Count, _anCodeComparer).Count > 1)
                {
                    errors.Add(item);
                }
            }

            return errors;
        }

        /// <summary>
        /// Every error comes from one group, so the kind and farm of the first error stand for all
        /// of them.
        /// </summary>
        private void PopulateBr(Connect connect, BusinessResult br, List<Common.Parcels.Islet.Islet> errors)
        {
            var isTrace = errors.First().PVIsletKind == PVIsletKinds.Trace;
            // The farm name is included only when no synchronisation is running and the user has
            // some access to function "10229".
            var withFarmName = !new SyncIsletRuleService().IsSynchronizing && Fcts.GetFunction("10229").RightType != RightType.NoAccess;

            // Example: an islet of a non-Trace kind, with no farm name and with AN codes, gives
            // the key "Core.Parcels.Islet.Message.IsletUnicityWithoutFarmNameUK".
            var msgCode = string.Format(
                CultureInfo.InvariantCulture,
                "Core.Parcels.Islet.Message.{0}Unicity{1}{2}",
                isTrace ? "Trace" : "Islet",
                withFarmName ? string.Empty : "WithoutFarmName",
                _useAnCode ? "UK" : string.Empty);

            string farmName = string.Empty;
            if (withFarmName)
            {
                farmName = FarmDalService.GetName(errors.First().FarmId, connect, br);
            }

            // The violation is attached to the property that holds the compared code.
            var propErrorName = _useAnCode ? "ANCode" : "Code";
            // args[0] holds the duplicated code, which is filled per error. args[1] holds the farm
            // name and exists only when the name is shown.
            var args = new string[withFarmName ? 2 : 1];
            if (withFarmName)
            {
                args[1] = farmName;
            }

            foreach (var error in errors)
            {
                args[0] = IsletRule.GetUnifiedCode(error, _useAnCode);
                br.EntitiesRef[error].PropertiesRef[propErrorName].Violations.Add(
                    BusinessErrorKindsPV.EntityRef.Unicity,
                    BusinessViolationLevel.Error,
                    msgCode,
                    args);
            }
        }
    }
}
