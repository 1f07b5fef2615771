using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView
    {
        /// <summary>
        /// Date de validation de l'ordonnance de validation de fertilisation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? ValidatingDateFull
        {
            get
            {
                return GetValue(ValidatingDateFullProperty);
            }
            set
            {
                SetValue(ValidatingDateFullProperty, value);
            }
        }
    }
}
