using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Printing.Document;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Initialization
{
    public class InitializationRule
    {
        #region Methods Public

        /// <summary>
        /// Initialiser un tiers avec les valeurs par défaut
        /// </summary>
        /// <typeparam name="TThird">Type de tiers</typeparam>
        /// <param name="third">Tiers</param>
        /// <param name="user">User</param>
        /// <param name="countryCodeISO">Code du pays sélectionné</param>
        /// <param name="businessResult">Résultat du ruleBusiness</param>
        public void InitializeThirdDefaultData<TThird>( out TThird third, Progiciel.Data.Domain.User user, string countryCodeISO, BusinessResult businessResult ) where TThird : PV.Common.Third.Third, new()
        {
            // The out parameter is always assigned, even when user is null.
            third = new TThird();
            third.Id = System.Guid.NewGuid();
            third.ThirdDescription = new ThirdDescription();
            if( user != null )
            {
                third.AttachedUser = new PVUser();
                third.AttachedUser.Email = user.Email;
                third.AttachedUser.FirstName = user.FirstName;
                third.AttachedUser.LastName = user.LastName;
                third.AttachedUser.Id = user.Id;
                third.AttachedUser.IsRoot = user.IsRoot;
                third.AttachedUser.Login = user.Login;
                // The user's password is copied into the attached user along with the identity
                // fields.
                third.AttachedUser.Password = user.Password;
                third.AttachedUser.Domain = user.Domain;
            }
            // The postal address is initialized whether or not a user was supplied.
            PostalAddressRule.InitializeDefaultValues( third.ThirdDescription.PostalAddress, countryCodeISO );
        }

        /// <summary>
        /// Initialise les données du tiers par rapport à l'utilisateur connecté.
        /// </summary>
        /// <param name="thirdDescription">Description</param>
        /// <param name="user">User</param>
        /// <param name="businessResult">Résultat du ruleBusiness</param>
        public void InitializeThirdDescriptionByUser( ThirdDescription thirdDescription, Progiciel.Data.Domain.User user, BusinessResult businessResult )
        {
            // The user must not be null; unlike InitializeThirdDefaultData, there is no null guard
            // here.
            thirdDescription.Name = user.LastName;
            thirdDescription.FirstName = user.FirstName;
            thirdDescription.Email = user.Email;
        }

        /// <summary>
        /// Recupere le nom de la bdd PV_Geo
        /// </summary>
        /// <param name="dataBaseName"> nom de la bdd</param>
        /// <returns>Nom de la base geo</returns>
        public string GetDbGeoName( string dataBaseName )
        {
            string dbName = null;
            // The "PV-" check runs second and overrides the result when both patterns occur; a
            // name with neither yields null.
            if( dataBaseName.Contains( "PV_" ) )
            {
                // Replace acts on every occurrence, e.g. "PV_Farm" becomes "PV_Geo_Farm".
                dbName = dataBaseName.Replace( "PV_", "PV_Geo_" );
            }
            if( dataBaseName.Contains( "PV-" ) )
            {
                dbName = dataBaseName.Replace( "PV-", "PV-Geo_" );
            }
            return dbName;
        }

        #endregion
    }
}
