/*
 * Carries the context of an external-third footer notification: a farm group id, lock flags, role
 * flags and a third kind. Every member is plain get/set storage except ThirdKind. ThirdKind is
 * created on first read and has no setter, so callers change the returned instance in place. No
 * code here ties the flags together; their meaning comes from whoever sets and reads them.
 */
using System;

using Lanlavik.PV.Common.Third;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// Prend en charge les informations pour le contexte des tiers externes 
    /// </summary>
    public class ExternalThirdFooterNotifierEventArgs : FooterNotifierEventArgs
    {
        #region Private Membres

        /// <summary>
        /// Guid.Empty until set.
        /// </summary>
        private Guid _farmGroupId;

        /// <summary>
        /// Every bool here defaults to false, so nothing is locked or flagged unless the sender
        /// sets it.
        /// </summary>
        private bool _lockFarmGroup;

        private ThirdKind _thirdKind;
     
        private bool _lockLaboratoryKind;

        private bool _lockWorkProviderKind;

        private bool _lockSupplierKind;

        private bool _lockOwnerKind;

        private bool _lockClientKind;

        private bool _isProducer;

        private bool _lockEffluentProducerReceiverKind;

        private bool _lockServiceProviderKind;

        private bool _lockEquipmentSupplierKind;
        #endregion

        #region Public Properties


        /// <summary>
        /// données variables
        /// </summary>
        public Guid FarmGroupId
        {
            get { return _farmGroupId; }
            set { _farmGroupId = value; }
        }

        /// <summary>
        /// verrouillage variables
        /// </summary>
        public bool LockFarmGroup
        {
            get { return _lockFarmGroup; }
            set { _lockFarmGroup = value; }
        }

        public ThirdKind ThirdKind
        {
            get 
            {
                // The first read creates the instance, so the getter never returns null and later
                // reads return the same object.
                if (_thirdKind == null)
                {
                    _thirdKind = new ThirdKind();
                }
                return _thirdKind; 
            }
        }


        public bool LockLaboratoryKind
        {
            get { return _lockLaboratoryKind; }
            set { _lockLaboratoryKind = value; }
        }

        public bool LockWorkProviderKind
        {
            get { return _lockWorkProviderKind; }
            set { _lockWorkProviderKind = value; }
        }

        public bool LockSupplierKind
        {
            get { return _lockSupplierKind; }
            set { _lockSupplierKind = value; }
        }

        public bool LockOwnerKind
        {
            get { return _lockOwnerKind; }
            set { _lockOwnerKind = value; }
        }

        public bool LockClientKind
        {
            get { return _lockClientKind; }
            set { _lockClientKind = value; }
        }

        /// <summary>
        /// Auto-property, unlike most members here, which use explicit backing fields.
        /// </summary>
        public bool IsOnlyCompanyThird { get; set; }

        public bool IsProducer
        {
            get { return _isProducer; }
            set { _isProducer = value; }
        }

        public bool IsServiceProvider { get; set; }



        public bool LockEffluentProducerReceiverKind
        {
            get { return _lockEffluentProducerReceiverKind; }
            set { _lockEffluentProducerReceiverKind = value; }
        }

        public bool LockServiceProviderKind
        {
            get { return _lockServiceProviderKind; }
            set { _lockServiceProviderKind = value; }
        }

        /// <summary>
        /// The public name spells Equipement while the field spells Equipment; callers must use the
        /// property name as written.
        /// </summary>
        public bool LockEquipementSupplierKind
        {
            get { return _lockEquipmentSupplierKind; }
            set { _lockEquipmentSupplierKind = value; }
        }

        #endregion
    }
}
