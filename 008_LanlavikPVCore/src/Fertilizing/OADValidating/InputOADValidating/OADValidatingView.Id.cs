using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating
{
    public partial class OADValidatingView
    {
        /// <summary>
        /// Identifiant
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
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
    }
}
