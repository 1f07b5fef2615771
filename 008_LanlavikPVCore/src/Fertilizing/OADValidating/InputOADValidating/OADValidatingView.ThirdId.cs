using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView
    {
        /// <summary>
        /// Identifiant de la main d'oeuvre
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ThirdId
        {
            get
            {
                return GetValue(ThirdIdProperty);
            }
            set
            {
                SetValue(ThirdIdProperty, value);
            }
        }
    }
}
