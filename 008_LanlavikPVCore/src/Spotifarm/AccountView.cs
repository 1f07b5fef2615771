#pragma warning disable CS0436 // Le type 'XX' en conflit avec le type importé 'XX' du fichier de métadonnées 'YY'. Utilisation du type défini dans le code source.
//
// Le code suivant a été généré par une boîte à outils.
// Les modifications apportées peuvent entraîner un comportement incorrect et seront perdues si
// le code est régénéré.

using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System.Windows.Controls.Primitives;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Spotifarm;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Spotifarm
{
    public class AccountView : EntityViewBase<Account>
    {
        #region Generated code

        /// <summary>
        /// Login
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Login
        {
            get
            {
                return GetValue<string>(LoginProperty);
            }

            set
            {
                SetValue<string>(LoginProperty, value);
            }
        }

        /// <summary>
        /// Password
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Password
        {
            get
            {
                return GetValue<string>(PasswordProperty);
            }

            set
            {
                SetValue<string>(PasswordProperty, value);
            }
        }

        /// <summary>
        /// FarmGroupId
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? FarmGroupId
        {
            get
            {
                return GetValue<Guid?>(FarmGroupIdProperty);
            }

            set
            {
                SetValue<Guid?>(FarmGroupIdProperty, value);
            }
        }
        /// <summary>
        /// Valeur metier de l'instance du formulaire d'élément
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Account, AccountView> AccountViewInstance = new EntityInstanceProperty<Account, AccountView>();

        /// <summary>
        /// Definition de la propriété : Login
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Account, AccountView, string> LoginProperty = new EntityValueProperty<Account, AccountView, string>("Login");

        /// <summary>
        /// Definition de la propriété : Password
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Account, AccountView, string> PasswordProperty = new EntityValueProperty<Account, AccountView, string>("Password");

        /// <summary>
        /// Definition de la propriété : FarmGroupId
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Account, AccountView, Guid?> FarmGroupIdProperty = new EntityValueProperty<Account, AccountView, Guid?>("FarmGroupId");
        #endregion
    }
}
