using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Right;
using System.Security.Principal;

namespace Lanlavik.PV.Common
{
    /// <summary> Classe contenant les différentes fonctions pour standardiser les nullables</summary>
    public static class ServiceExtensions
    {
        /// <summary> Retourne la valeur expurgeable indiquée, ou false si la valeur indiquée est null et que le pays constructeur est le pays courant</summary>
        public static bool? GetNullableBoolValue(this bool? value, string countryCode)
        {
            // A null value becomes false only when countryCode matches the solution country
            // exactly. Any other country keeps null.
            if (value == null)
            {
                string solcode = FunctionManagerServerHelper.GetSolutionCountryCode();
                if (string.Equals(countryCode, solcode))
                    return false;
            }
            return value;
        }

        /// <summary>Retourne la donnée expurgeable précisée  ou null si absence</summary>
        public static bool? GetNullableBoolValue(this DataAccessReaderResult reader, string propertyName, string countryCode)
        {
            return reader.GetNullableValue<bool>(propertyName).GetNullableBoolValue(countryCode);
        }
    }
}
