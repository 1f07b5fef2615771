/*
 * Caches, per ferti method code, the list of user data names that method uses. The cache is loaded
 * from IFertiService and reused until invalidated. MethodDataIdentifier resolves the current
 * plot's result and looks up its method code in that cache.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public static class FertiUserDataMethods
    {
        private static Dictionary<string, List<string>> Cache { get; set; }

        public static List<string> Get(string fertiMethodCode )
        {
            // An empty cache, as left by InvalidateCache or a failed load, triggers a reload, so a
            // failed service call is retried on the next Get.
            if (Cache.IsNullOrEmpty())
            {
                InitCache();
            }

            if (string.IsNullOrEmpty(fertiMethodCode) || Cache == null || !Cache.ContainsKey(fertiMethodCode))
            {
                return new List<string>();
            }

            // Returns the cached list itself, not a copy.
            return Cache[fertiMethodCode];
        }


        private static  void InitCache()
        {
            BusinessResult<Dictionary<string, List<string>>> result =
                ServiceProviderHelper<IFertiService>.Instance.LoadFertiUserDataMethods();
            if (result.IsSuccess)
            {
                Cache = result.Value;
            }
        }
        
        /// <summary>
        /// Invalid the cache
        /// </summary>
        public static  void InvalidateCache()
        {
            // Clears rather than nulls the dictionary; Get treats an empty cache as unloaded and
            // reloads it.
            if (Cache != null)
            {
                Cache.Clear();
            }
        }
    }
    
    public class MethodDataIdentifier
    {
        public FertiElements CurrentFertiElement { get; set; }
        public FertiPlotDescription CurrentFertiPlotDescription { get; set; }

        public List<string> DataUsedInCurrentMethod
        {
            get
            {
                FertiPlotResult currentFertiPlotResult = FertilizingRule.GetFertiPlotResult(
                    CurrentFertiElement,
                    CurrentFertiPlotDescription
                );
                // When no plot result exists for the element and description, the caller gets an
                // empty list.
                if (currentFertiPlotResult == null)
                {
                    return new List<string>();
                }
                return FertiUserDataMethods.Get(currentFertiPlotResult.MethodCode);
            }
        }
    }
}
