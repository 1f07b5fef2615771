using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView
    {
        /// <summary>
        /// Identifiant
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid> IdProperty = new EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid>("Id");
        
        /// <summary>
        /// Identifiant de la main d'oeuvre
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid> ThirdIdProperty = new EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid>("ThirdId");
        
        /// <summary>
        /// Type d'une ordonnance de validation fertilisation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, OADValidateFertilizingKind> OADValidateFertilizingKindProperty = new EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, OADValidateFertilizingKind>("OADValidateFertilizingKind");
        
        /// <summary>
        /// Identifiant de l'exploitation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid> FarmIdProperty = new EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid>("FarmId");
        
        /// <summary>
        /// Identifiant de l'année de la campagne fertilisation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid> HarvestYearIdProperty = new EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, Guid>("HarvestYearId");
        
        /// <summary>
        /// Date de validation de l'ordonnance de validation de fertilisation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, System.DateTime?> ValidatingDateFullProperty = new EntityValueProperty<Common.Fertilizing.OADValidating, OADValidatingView, System.DateTime?>("ValidatingDateFull");
    }
}
