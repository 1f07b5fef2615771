// Stand-in for the maker's framework attribute Lanlavik.Windows.ModuleAttachmentAttribute (assembly IW.Windows): attaches
// a module class to the entity type it opens for, in a scope, with the name of the parameter it is opened with.
using System;

namespace Lanlavik.Windows
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ModuleAttachmentAttribute : Attribute
    {
        public ModuleAttachmentAttribute(ModuleScope scope, Type entityType)
        {
            Scope = scope;
            EntityType = entityType;
        }

        /// <summary>The scope the module is attached in.</summary>
        public ModuleScope Scope { get; }

        /// <summary>The entity type the module opens for.</summary>
        public Type EntityType { get; }

        /// <summary>The name of the parameter the module is opened with.</summary>
        public string AttachementParameterName { get; set; }

        /// <summary>Whether the module cannot be opened without its parameter.</summary>
        public bool ParameterRequired { get; set; }

        /// <summary>The parameter the module is opened with when none is given.</summary>
        public object DefaultParameter { get; set; }
    }
}
