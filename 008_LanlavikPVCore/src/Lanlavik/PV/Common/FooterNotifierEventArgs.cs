using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Passed between a lookup's footer (its add button...) and the module able to create the entity, through a
    /// UINotifier: the footer asks at a NotifierLevel (may an entity be added, add one...), the module answers
    /// (CanExecute) and gives the id of the entity it added.
    /// </summary>
    public class FooterNotifierEventArgs : EventArgs
    {
        public FooterNotifierLevel NotifierLevel { get; set; }

        /// <summary>Set by the module: whether the footer's command may run.</summary>
        public bool CanExecute { get; set; }

        /// <summary>Set by the module: the id of the entity it added.</summary>
        public Guid AddedEntityId { get; set; }
    }
}
