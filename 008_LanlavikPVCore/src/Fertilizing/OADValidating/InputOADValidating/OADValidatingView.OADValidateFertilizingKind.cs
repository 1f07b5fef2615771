using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView
    {
        /// <summary>
        /// Type d'une ordonnance de validation fertilisation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OADValidateFertilizingKind OADValidateFertilizingKind
        {
            get
            {
                return GetValue(OADValidateFertilizingKindProperty);
            }
            set
            {
                SetValue(OADValidateFertilizingKindProperty, value);
            }
        }
    }
}
