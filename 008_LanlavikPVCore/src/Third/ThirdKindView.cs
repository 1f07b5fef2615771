using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third;


namespace Lanlavik.PV.Core.Third
{
    /// <summary> Vue sur une entité ThirdKind. </summary>
    public class ThirdKindView : EntityViewBase<ThirdKind> 
    {
        #region Déclaration des propriétés internes

        /// <summary> Instance de la classe ThirdKindView. </summary>
        public static readonly EntityInstanceProperty<ThirdKind, ThirdKindView> ThirdKindViewInstance =
            new EntityInstanceProperty<ThirdKind, ThirdKindView>();

        /// <summary>
        /// Description de la propriété 'IsClient' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsClientProperty = 
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsClient");

        /// <summary>
        /// Description de la propriété 'IsSupplier' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsSupplierProperty = 
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsSupplier");

        /// <summary>
        /// Description de la propriété 'IsWorkProvider' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsWorkProviderProperty = 
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsWorkProvider");

        /// <summary>
        /// Description de la propriété 'IsServiceProvider' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsServiceProviderProperty = 
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsServiceProvider");

        /// <summary>
        /// Description de la propriété 'IsEquipmentSupplier' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsEquipmentSupplierProperty = 
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsEquipmentSupplier");

        /// <summary>
        /// Description de la propriété 'IsLaboratory' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsLaboratoryProperty = 
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsLaboratory");

        /// <summary>
        /// Description de la propriété 'IsOwner' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsOwnerProperty = 
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsOwner");

        /// <summary>
        /// Description de la propriété 'IsEffluentProducerReceiver' de la classe ThirdKindView. 
        /// </summary>
        public static readonly EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean> IsEffluentProducerReceiverProperty =
            new EntityValueProperty<ThirdKind, ThirdKindView, System.Boolean>("IsEffluentProducerReceiver");

        #endregion

        #region Propriétés

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsClient'.
        /// <para>IsClient.</para>
        /// </summary>
        public System.Boolean IsClient
        {
            get { return GetValue<System.Boolean>(IsClientProperty); }
            set { SetValue<System.Boolean>(IsClientProperty, value); }
        }

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsSupplier'.
        /// <para>IsSupplier.</para>
        /// </summary>
        public System.Boolean IsSupplier
        {
            get { return GetValue<System.Boolean>(IsSupplierProperty); }
            set { SetValue<System.Boolean>(IsSupplierProperty, value); }
        }

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsWorkProvider'.
        /// <para>IsWorkProvider.</para>
        /// </summary>
        public System.Boolean IsWorkProvider
        {
            get { return GetValue<System.Boolean>(IsWorkProviderProperty); }
            set { SetValue<System.Boolean>(IsWorkProviderProperty, value); }
        }

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsServiceProvider'.
        /// <para>IsServiceProvider.</para>
        /// </summary>
        public System.Boolean IsServiceProvider
        {
            get { return GetValue<System.Boolean>(IsServiceProviderProperty); }
            set { SetValue<System.Boolean>(IsServiceProviderProperty, value); }
        }

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsEquipmentSupplier'.
        /// <para>IsEquipmentSupplier.</para>
        /// </summary>
        public System.Boolean IsEquipmentSupplier
        {
            get { return GetValue<System.Boolean>(IsEquipmentSupplierProperty); }
            set { SetValue<System.Boolean>(IsEquipmentSupplierProperty, value); }
        }

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsLaboratory'.
        /// <para>IsLaboratory.</para>
        /// </summary>
        public System.Boolean IsLaboratory
        {
            get { return GetValue<System.Boolean>(IsLaboratoryProperty); }
            set { SetValue<System.Boolean>(IsLaboratoryProperty, value); }
        }

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsOwner'.
        /// <para>IsOwner.</para>
        /// </summary>
        public System.Boolean IsOwner
        {
            get { return GetValue<System.Boolean>(IsOwnerProperty); }
            set { SetValue<System.Boolean>(IsOwnerProperty, value); }
        }

        /// <summary>
        /// Retourne ou défini la valeur de la propriété VM 'IsEffluentProducerReceiver'.
        /// <para>IsEffluentProducerReceiver.</para>
        /// </summary>
        public System.Boolean IsEffluentProducerReceiver
        {
            get { return GetValue<System.Boolean>(IsEffluentProducerReceiverProperty); }
            set { SetValue<System.Boolean>(IsEffluentProducerReceiverProperty, value); }
        }


        /// <summary> SelectedThirdKinds. </summary>
        public List<ThirdKinds> SelectedThirdKinds { get; set; }


        #endregion

        #region Event
        internal delegate void ThirdKindsChangedEventHandler(object sender, ThirdKindsChangedEventArgs e);
        internal event ThirdKindsChangedEventHandler ThirdKindsChanged;
        #endregion

        #region Constructor

        /// <summary> Constructeur statique. </summary>
        static ThirdKindView()
        {

            // The handlers are attached once to the static property descriptors; each acts on the
            // view found in e.EntityView.
            IsClientProperty.Changed += ThirdKinds_Changed;
            IsEquipmentSupplierProperty.Changed += ThirdKinds_Changed;
            IsLaboratoryProperty.Changed += ThirdKinds_Changed;
            IsOwnerProperty.Changed += ThirdKinds_Changed;
            IsServiceProviderProperty.Changed += ThirdKinds_Changed;
            IsSupplierProperty.Changed += ThirdKinds_Changed;
            IsWorkProviderProperty.Changed += ThirdKinds_Changed;
            IsEffluentProducerReceiverProperty.Changed += ThirdKinds_Changed;

            // This handler is also subscribed once on the static instance descriptor.
            ThirdKindViewInstance.Initialized += ThirdKindViewInstance_Initialized; // Initialisation de la propriete SelectedThirdKinds

        }

        /// <summary>
        /// Rebuilds SelectedThirdKinds from the eight flags each time an instance is initialized,
        /// so the list starts consistent with the current values.
        /// </summary>
        private static void ThirdKindViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<ThirdKind, ThirdKindView> e)
        {
            // On a clone the list is left as it is, so the clone keeps whatever SelectedThirdKinds
            // it already had.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Clone)
            {
                // Ne rien faire
                return;
            }
            // A new list replaces any previous one, so references held to the old list no longer
            // follow changes.
            e.EntityView.SelectedThirdKinds = new List<ThirdKinds>();
            // The order here fixes the initial order of the list: for example IsClient and
            // IsSupplier both true give [Client, Supplier]. Roles switched on later are appended
            // at the end.
            if (e.EntityView.IsClient) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.Client);
            if (e.EntityView.IsEquipmentSupplier) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.EquipmentSupplier);
            if (e.EntityView.IsLaboratory) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.Laboratory);
            if (e.EntityView.IsOwner) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.Owner);
            if (e.EntityView.IsServiceProvider) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.ServiceProvider);
            if (e.EntityView.IsSupplier) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.Supplier);
            if (e.EntityView.IsWorkProvider) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.WorkProvider);
            if (e.EntityView.IsEffluentProducerReceiver) e.EntityView.SelectedThirdKinds.Add(ThirdKinds.EffluentProducerReceiver);
        }

        /// <summary>
        /// Maps the changed property to its role and adds or removes it in SelectedThirdKinds, then
        /// raises ThirdKindsChanged. SelectedThirdKinds must already be set, which happens in
        /// ThirdKindViewInstance_Initialized outside cloning.
        /// </summary>
        private static void ThirdKinds_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdKind, ThirdKindView, bool> e)
        {
            // Starts at the enum's default value; a property not matched below would add or remove
            // that default role.
            ThirdKinds thirdKinds = new ThirdKinds();

            if (e.Property == IsClientProperty) thirdKinds = ThirdKinds.Client;
            if (e.Property == IsEquipmentSupplierProperty) thirdKinds = ThirdKinds.EquipmentSupplier;
            if (e.Property == IsLaboratoryProperty) thirdKinds = ThirdKinds.Laboratory;
            if (e.Property == IsOwnerProperty) thirdKinds = ThirdKinds.Owner;
            if (e.Property == IsServiceProviderProperty) thirdKinds = ThirdKinds.ServiceProvider;
            if (e.Property == IsSupplierProperty) thirdKinds = ThirdKinds.Supplier;
            if (e.Property == IsWorkProviderProperty) thirdKinds = ThirdKinds.WorkProvider;
            if (e.Property == IsEffluentProducerReceiverProperty) thirdKinds = ThirdKinds.EffluentProducerReceiver;

            // Add does not check for duplicates; Remove drops only one occurrence.
            if (e.CurrentValue)
            {
                e.EntityView.SelectedThirdKinds.Add(thirdKinds);
            }
            else
            {
                e.EntityView.SelectedThirdKinds.Remove(thirdKinds);
            }
            // The view whose property changed is passed as sender, and the event args carry the
            // same view.
            e.EntityView.OnThirdKindsChanged(e.EntityView);

        }

        private void OnThirdKindsChanged(Object sender)
        {
            // Copies nothing before the null check, so a handler removed between the check and the
            // call is not guarded against.
            if (ThirdKindsChanged != null) ThirdKindsChanged(sender, new ThirdKindsChangedEventArgs() { EntityView = this });
        }
        #endregion
    }

    internal class ThirdKindsChangedEventArgs : EventArgs
    {
        public ThirdKindView EntityView { get; set; }
    }
}
