using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Lookup View pour le lookup LookupThirdUser
    /// </summary> 
    public class LookupThirdUserView : LookupEntityView<LookupThirdUser>
    {
        #region LookupThirdUserViewInstance
        /// <summary>
        /// Instance ThirdId
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupThirdUser, LookupThirdUserView> LookupThirdUserViewInstance = new EntityInstanceProperty<LookupThirdUser, LookupThirdUserView>();
        #endregion

        #region ThirdIdProperty
        /// <summary>
        /// Clé ThirdId
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThirdUser, LookupThirdUserView, Guid> ThirdIdProperty = new EntityValueProperty<LookupThirdUser, LookupThirdUserView, Guid>("ThirdId");
        /// <summary>
        /// Get or set the ThirdId
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ThirdId
        {
            get { return GetValue(ThirdIdProperty); }
            set { SetValue(ThirdIdProperty, value); }
        }
        #endregion

        #region FirstNameProperty
        /// <summary>
        /// Clé FirstName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThirdUser, LookupThirdUserView, String> FirstNameProperty = new EntityValueProperty<LookupThirdUser, LookupThirdUserView, String>("FirstName");
        /// <summary>
        /// Get or set the FirstName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String FirstName
        {
            get { return GetValue(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }
        #endregion

        #region LastNameProperty
        /// <summary>
        /// Clé LastName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThirdUser, LookupThirdUserView, String> LastNameProperty = new EntityValueProperty<LookupThirdUser, LookupThirdUserView, String>("LastName");
        /// <summary>
        /// Get or set the LastName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String LastName
        {
            get { return GetValue(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }
        #endregion

        #region LoginProperty
        /// <summary>
        /// Clé Login
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThirdUser, LookupThirdUserView, String> LoginProperty = new EntityValueProperty<LookupThirdUser, LookupThirdUserView, String>("Login");
        /// <summary>
        /// Get or set the Login
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String Login
        {
            get { return GetValue(LoginProperty); }
            set { SetValue(LoginProperty, value); }
        }
        #endregion

        #region CompanyNameProperty
        /// <summary>
        /// Clé CompanyName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThirdUser, LookupThirdUserView, String> CompanyNameProperty = new EntityValueProperty<LookupThirdUser, LookupThirdUserView, String>("CompanyName");
        /// <summary>
        /// Get or set the CompanyName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String CompanyName
        {
            get { return GetValue(CompanyNameProperty); }
            set { SetValue(CompanyNameProperty, value); }
        }
        #endregion

        #region FarmGroupNameProperty
        /// <summary>
        /// Clé FarmGroupName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupThirdUser, LookupThirdUserView, String> FarmGroupNameProperty = new EntityValueProperty<LookupThirdUser, LookupThirdUserView, String>("FarmGroupName");
        /// <summary>
        /// Get or set the FarmGroupName
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String FarmGroupName
        {
            get { return GetValue(FarmGroupNameProperty); }
            set { SetValue(FarmGroupNameProperty, value); }
        }
        #endregion

        

        public LookupThirdUserView()
        {

        }
    }
}
