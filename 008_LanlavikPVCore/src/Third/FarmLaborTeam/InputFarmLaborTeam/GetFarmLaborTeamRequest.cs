using System;
using System.Globalization;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam
{
    /// <summary>
    /// A page of the farm labor teams asked of the teams' web API: the page (counted from 1, as the API's results count
    /// them) and how many teams a page holds.
    /// </summary>
    public class GetFarmLaborTeamRequest
    {
        public int Page { get; set; } = 1;

        public int Limit { get; set; }

        /// <summary>
        /// The page and its size as the query parameters of the request.
        /// </summary>
        public ValueTuple<string, string>[] ToQueryParams()
        {
            return new[]
            {
                ("page", Page.ToString(CultureInfo.InvariantCulture)),
                ("limit", Limit.ToString(CultureInfo.InvariantCulture))
            };
        }
    }
}
