namespace Lanlavik.PV.Core.UIEntityForm
{
    using System;

    /// <summary>
    /// Marks a property of a PV module that the module keeps itself (read and written through one of its view value
    /// properties), as against a property of its entities.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PVModuleValuePropertyAttribute : Attribute
    {
    }
}
