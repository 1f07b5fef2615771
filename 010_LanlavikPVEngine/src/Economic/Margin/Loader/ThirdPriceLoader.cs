/*
 * Loads every price interval stored for the given thirds in one query and groups them into a
 * ThirdPrices container, one ThirdPrice per ThirdId. A null or empty id set returns an empty
 * container without opening a session. The session is completed only while the shared
 * BusinessResult reports success.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ThirdPriceLoader
    {
        private readonly ConnectBase _connect;
        private readonly BusinessResult _businessResult;

        public ThirdPriceLoader(BusinessResult businessResult, ConnectBase connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        public ThirdPrices Load(HashSet<Guid> thirdIds)
        {
            ThirdPrices container = new ThirdPrices();
            if (thirdIds == null || thirdIds.IsEmpty())
            {
                return container;
            }
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                string sqlCommand =
@" SELECT 
    PV.ThirdPrice.StartingDate, 
    PV.ThirdPrice.EndingDate, 
    PV.ThirdPrice.Price, 
    PV.ThirdPrice.ThirdId
FROM PV.ThirdPrice 
WHERE PV.ThirdPrice.DomainId = @DomainId
    AND PV.ThirdPrice.ThirdId IN (SELECT Id From @ThirdIds);";
                using (var command = session.CreateSqlCommand(sqlCommand))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid thirdId = reader.GetGuidValue("ThirdId");
                            // Rows for one third may come in any order and mixed with other
                            // thirds' rows. The first row for a ThirdId creates its entry, and
                            // later rows add intervals to it. ThirdPrice sorts the intervals
                            // itself when queried.
                            ThirdPrice third = container.Get(thirdId);
                            if (third == null)
                            {
                                third = new Loader.ThirdPrice();
                                third.ThirdId = thirdId;
                                container.Add(third);
                            }
                            ThirdPriceInterval priceInterval = new ThirdPriceInterval();
                            // Either date may be null, and ThirdPrice.Get treats a missing ending
                            // date as open-ended.
                            priceInterval.EndingDate = reader.GetNullableValue<DateTime>("EndingDate");
                            priceInterval.StartingDate = reader.GetNullableValue<DateTime>("StartingDate");
                            priceInterval.Price = reader.GetValue("Price", 0m);
                            third.Add(priceInterval);
                        }
                    }
                }
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return container;
        }
    }
}
