using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView
    {
        /// <summary>
        /// Identifiant de l'année de la campagne fertilisation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestYearId
        {
            get
            {
                return GetValue(HarvestYearIdProperty);
            }
            set
            {
                SetValue(HarvestYearIdProperty, value);
            }
        }
    }
}
