/*
 * Deletes characteristics selected in a list module through the base delete manager, which calls
 * back here for the delete itself, the name shown for each view and the update of a view after
 * deletion. The concept given to the constructor decides both the path of the delete messages and
 * the concept sent to the service with the ids.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Manage delete an Entity by interrogating user
    /// </summary>
    public sealed class CharacteristicDeleteManager : EntityDeleteManager<Common.Characteristic.Characteristic, CharacteristicView, Guid>
    {
        #region Fields
        /// <summary>
        /// Service used to delete
        /// </summary>
        private readonly IInputCharacteristicService _characService = null;

        /// <summary>
        /// Set once by the constructor, and passed with every delete request.
        /// </summary>
        private readonly Concept _concept;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="module"></param>
        /// <param name="characService">The service Characteristic is mandatory</param>
        public CharacteristicDeleteManager(UIListModule<Common.Characteristic.Characteristic, CharacteristicView> module,
            IInputCharacteristicService characService, Concept concept)
            : base(module)
        {
            _characService = characService;
            _concept = concept;
            SetDeleteMessagesPath();
        }
        #endregion Constructor

        private void SetDeleteMessagesPath()
        {
            // Only Concept.Characteristic uses the base message path; every other concept uses the
            // Supplement path.
            if (_concept == Concept.Characteristic)
                DeleteMessagesPath = "Core.Characteristic";
            else
                DeleteMessagesPath = "Core.Characteristic.Supplement";
        }

        #region Protected methods
        protected override void DeleteEntities(List<Guid> ids, out Lanlavik.Data.BusinessResult businessResult)
        {
            // A null service given to the constructor only shows up here, at the first delete, not
            // when the manager is built.
            if (_characService == null)
            {
                throw new InvalidOperationException("_characService should be set !");
            }

            businessResult = _characService.Delete(_concept, ids);


        }

        protected override string GetName(CharacteristicView view)
        {
            return view.Name;
        }

        protected override void UpdateEntityView(CharacteristicView view)
        {
            // A visible entity is hidden both in the list and in master; the property change is
            // raised either way so bound views refresh.
            if (view.Entity.IsVisible)
            {
                view.Entity.IsVisible = false;
                view.Entity.IsVisibleInMaster = false;
            }
            CharacteristicView.IsVisibleProperty.RaiseProperty(view);
        }
        #endregion Protected methods
    }
}
