using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView
    {
        /// <summary>
        /// Identifiant de l'exploitation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmId
        {
            get
            {
                return GetValue(FarmIdProperty);
            }
            set
            {
                SetValue(FarmIdProperty, value);
            }
        }
    }
}
