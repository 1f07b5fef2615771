using System;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Specifie la version du format de sauvegarde
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PCFormatVersionAttribute : Attribute
    {
        /// <summary>
        /// Version
        /// </summary>
        private Version _value;

        /// <summary>
        /// Contruction
        /// </summary>
        /// <param name="value">version</param>
        public PCFormatVersionAttribute(string value)
        {
            // Parsed once when the attribute is created; a malformed string throws at that point,
            // for example when a converter's attribute is first read.
            _value = new Version(value);
        }

        /// <summary>
        /// Version
        /// </summary>
        public Version Value
        {
            get
            {
                return _value;
            }
        }
    }
}
