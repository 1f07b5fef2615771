using System.Diagnostics.CodeAnalysis;

using Lanlavik.PV.Common.Supply;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Lookup;
using System;

namespace Lanlavik.PV.Core.Supply
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public partial class LookupSafetyPhraseView : LookupEntityView<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase>
	{
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView> LookupSafetyPhraseViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView>();
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, global::System.Nullable<int>> IdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, global::System.Nullable<int>>("Id");
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, string> CodeProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, string>("Code");
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, string> PhraseProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, string>("Phrase");
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, global::System.Nullable<RiskAndSecurityPhraseVersions>> VersionProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Supply.LookupSafetyPhrase, LookupSafetyPhraseView, System.Nullable<RiskAndSecurityPhraseVersions>>("Version");
	}
	
	public partial class LookupSafetyPhraseView
    {	
        /// <summary>
        /// Identifiant
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Id
        {
		    get
			{
				return GetValue(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}
		
        /// <summary>
        /// Code
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
		    get
			{
				return GetValue(CodeProperty);
			}
			set
			{
				SetValue(CodeProperty, value);
			}
		}
		
        /// <summary>
        /// Phrase de sécurité
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Phrase
        {
		    get
			{
				return GetValue(PhraseProperty);
			}
			set
			{
				SetValue(PhraseProperty, value);
			}
		}
		
        /// <summary>
        /// Version de la phrase
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<RiskAndSecurityPhraseVersions> Version
        {
		    get
			{
				return GetValue(VersionProperty);
			}
			set
			{
				SetValue(VersionProperty, value);
			}
		}	
    }
}
