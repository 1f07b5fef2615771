using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Members of RecognitionDalService its parts use and no part defines: the user's kind and farm group the
    /// association searches rest on, and the one-row lookup of the referential recognitions keyed by an int id.
    /// </summary>
    public partial class RecognitionDalService
    {
        /// <summary>The user's third kind, looked up once (Unknown: not looked up yet).</summary>
        private ThirdUserKind _neededThirdUserKind = ThirdUserKind.Unknown;

        private Guid? _userFarmGroupId;

        private bool _userFarmGroupIdLoaded;

        /// <summary>
        /// The farm group the user is attached to (the third of the UserInfos function), whose own associations
        /// a Specific user searches first; null when the user has none. Looked up once.
        /// </summary>
        public Guid? UserFarmGroupId(Connect connect)
        {
            if (!_userFarmGroupIdLoaded)
            {
                var result = new BusinessResult();
                UserInfoFunction userInfoFunction = new FunctionManager().GetFunction("UserInfos") as UserInfoFunction
                    ?? ComputeRightDalService.LoadUserInfoFunction(connect, result);
                _userFarmGroupId = userInfoFunction == null || userInfoFunction.ThirdId == Guid.Empty ? (Guid?)null : userInfoFunction.ThirdId;
                _userFarmGroupIdLoaded = true;
            }
            return _userFarmGroupId;
        }

        /// <summary>
        /// Runs the prepared one-parameter lookup (@LanlavikDomainId, @Name) for one record: a single row makes the
        /// record Unique with its id and a new association id, none leaves it None (id 0), several Multiple (id 0).
        /// The reco given is the scratch instance the caller shares between records; it takes the values found.
        /// </summary>
        private static int UpdateRecoStateInt(RecognitionBase reco, DataAccessCommand command, RecognitionBase data, string name)
        {
            command.Parameters.Clear();
            command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
            command.SetParam("@Name", name);
            int nbResult = 0;
            int businessId = 0;
            using (DataAccessReaderResult reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    nbResult++;
                    if (nbResult > 1)
                    {
                        break;
                    }
                    businessId = reader.GetValue<int>("Id");
                    reco.AssociationId = Guid.NewGuid();
                    reco.State = RecognitionState.Unique;
                }
            }
            if (nbResult == 1)
            {
                data.State = reco.State;
                data.AssociationId = reco.AssociationId;
                return businessId;
            }
            data.State = nbResult == 0 ? RecognitionState.None : RecognitionState.Multiple;
            return 0;
        }
    }
}
