using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Karnott;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using EntityInstanceProperty = Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Karnott.KarnottUser, Lanlavik.PV.Core.Karnott.InputKarnottUser.KarnottUserView>;
using EntityValueProperty = Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Karnott.KarnottUser, Lanlavik.PV.Core.Karnott.InputKarnottUser.KarnottUserView, System.Guid>;
using StringEntityValueProperty = Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Karnott.KarnottUser, Lanlavik.PV.Core.Karnott.InputKarnottUser.KarnottUserView, string>;

#pragma warning disable
namespace Lanlavik.PV.Core.Karnott.InputKarnottUser
{

    /// <summary>
    /// View de la classe <see cref="KarnottUser"/>.
    /// </summary>
    public class KarnottUserView : EntityViewBase<KarnottUser>
    {

        #region Déclarations de propriétés
#pragma warning disable IDE1006 // Styles d'affectation de noms

        /// <summary>
        /// Propriété instance de l'entité embarquée.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty KarnottUserViewInstance =
            new EntityInstanceProperty();

        /// <summary>
        /// Propriété de la donnée <see cref="KarnottUser.Id"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty IdProperty =
            new EntityValueProperty(nameof(Id));

        /// <summary>
        /// Propriété de la donnée <see cref="KarnottUser.FarmGroupId"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty FarmGroupIdProperty =
            new EntityValueProperty(nameof(FarmGroupId));

        /// <summary>
        /// Propriété de la donnée <see cref="KarnottUser.Login"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly StringEntityValueProperty LoginProperty =
            new StringEntityValueProperty(nameof(Login));

        /// <summary>
        /// Propriété de la donnée <see cref="KarnottUser.Password"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly StringEntityValueProperty PasswordProperty =
            new StringEntityValueProperty(nameof(Password));

        /// <summary>
        /// Propriété de la donnée <see cref="KarnottUser.Token"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly StringEntityValueProperty TokenProperty =
            new StringEntityValueProperty(nameof(Token));

#pragma warning restore IDE1006 // Styles d'affectation de noms
        #endregion


        #region Propriétés de la class
        /// <summary>
        /// Obtient ou définit la valeur de la propriété <see cref="KarnottUser.Id"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id { get { return GetValue(IdProperty); } set { SetValue(IdProperty, value); } }

        /// <summary>
        /// Obtient ou définit la valeur de la propriété <see cref="KarnottUser.FarmGroupId"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmGroupId { get { return GetValue(FarmGroupIdProperty); } set { SetValue(FarmGroupIdProperty, value); } }

        /// <summary>
        /// Obtient ou définit la valeur de la propriété <see cref="KarnottUser.Login"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Login { get { return GetValue(LoginProperty); } set { SetValue(LoginProperty, value); } }

        /// <summary>
        /// Obtient ou définit la valeur de la propriété <see cref="KarnottUser.Password"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Password { get { return GetValue(PasswordProperty); } set { SetValue(PasswordProperty, value); } }

        /// <summary>
        /// Obtient ou définit la valeur de la propriété <see cref="KarnottUser.Token"/>.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Token { get { return GetValue(TokenProperty); } set { SetValue(TokenProperty, value); } }

        #endregion
    }
}
#pragma warning restore
