namespace Lanlavik.PV.Core.Action
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Action data changed notifier event args implementation class.
    /// </summary>
    public class ActionDataChangedNotifierEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets the collection of added actions.
        /// </summary>
        public List<Common.Action.Action> Added { get; private set; }

        /// <summary>
        /// Gets the collection of updated actions.
        /// </summary>
        public List<Common.Action.Action> Updated { get; private set; }

        /// <summary>
        /// Gets the collection of updating actions.
        /// </summary>
        public List<Common.Action.Action> Updating { get; private set; }

        /// <summary>
        /// Gets the collection of deleted actions.
        /// </summary>
        public List<Common.Action.Action> Deleted { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to reload fertilization infos
        /// </summary>
        public bool ReloadFertiInfos { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to reload actions infos
        /// </summary>
        public bool ReloadActionInfos { get; private set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDataChangedNotifierEventArgs"/> class.
        /// </summary>
        /// <param name="added">List of added actions</param>
        /// <param name="updated">List of updated actions</param>
        /// <param name="deleted">List of deleted actions</param>
        /// <param name="updating">List of updating actions</param>
        /// <param name="reloadFertiInfos">whether to reload fertilization infos</param>
        /// <param name="reloadActionInfos">whether to reload actions infos</param>
        public ActionDataChangedNotifierEventArgs(List<Common.Action.Action> added, List<Common.Action.Action> updated, List<Common.Action.Action> deleted, List<Common.Action.Action> updating, bool reloadFertiInfos, bool reloadActionInfos)
        {
            // The lists are stored as given, not copied, so later changes by the sender are
            // visible to handlers, and any of them may be null.
            this.Added = added;
            this.Updated = updated;
            this.Deleted = deleted;
            this.Updating = updating;
            // The two reload flags travel independently of the lists, so a notification can ask
            // for a reload even when all four lists are empty.
            this.ReloadFertiInfos = reloadFertiInfos;
            this.ReloadActionInfos = reloadActionInfos;
        }

        #endregion
    }
}
