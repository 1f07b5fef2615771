using System;
using System.Runtime.CompilerServices;
using Lanlavik.Data;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Characteristic.InputCharacteristic
{
    /// <summary>
    /// Implements a view for the <see cref="ItemListVariable"/> entity.
    /// </summary>
    public class ItemListVariableView : EntityViewBase<ItemListVariable>
    {
        /// <summary>
        /// Name maximum length.
        /// </summary>
        private const int NameMaxLength = 20;

        #region Property declarations
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ItemListVariable, ItemListVariableView> ItemListVariableViewInstance = new EntityInstanceProperty<ItemListVariable, ItemListVariableView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemListVariable, ItemListVariableView, System.Guid> IdProperty = new EntityValueProperty<ItemListVariable, ItemListVariableView, System.Guid>("Id");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ItemListVariable, ItemListVariableView, string> NameProperty = new EntityValueProperty<ItemListVariable, ItemListVariableView, string>("Name");
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets Id
        /// </summary>
        /// <value>The Id.</value>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue<System.Guid>(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets Name
        /// </summary>
        /// <value>The Name.</value>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue<string>(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="ItemListVariableView" /> class.
        /// </summary>
        static ItemListVariableView()
        {
            NameProperty.MaxLength = NameMaxLength;
            ItemListVariableViewInstance.SetDefaultValues += ItemListVariableViewInstanceSetDefaultValues;
            NameProperty.Changing += NamePropertyChanging;
        }

        #endregion

        #region Event handler
        /// <summary>
        /// Sets the default values.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs{Lanlavik.PV.Common.Characteristic.ItemListVariable,Lanlavik.PV.Core.Characteristic.InputCharacteristic.ItemListVariableView}" /> instance containing the event data.</param>
        private static void ItemListVariableViewInstanceSetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ItemListVariable, ItemListVariableView> e)
        {
            new ItemListVariableInitializer { ItemListVariable = e.NewEntity }.Execute();
        }

        /// <summary>
        /// Perfoms the actions required before the value of <see cref="NameProperty"/> changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="UpdatablePropertyChangingEventArgs{ItemListVariable, ItemListVariableView, System.String}"/> instance containing the event data.</param>
        private static void NamePropertyChanging(object sender, UpdatablePropertyChangingEventArgs<ItemListVariable, ItemListVariableView, string> e)
        {
            var checker = new ItemListVariableChecker();
            checker.BR = e.BusinessResult;

            var entityCopy = CloneableManager.DeepCopy(e.EntityView.UpdatingEntity);
            entityCopy.Name = e.ProposedValue;
            checker.CheckRequiredFields(entityCopy);
            if (!e.BusinessResult.IsSuccess)
            {
                return;
            }
            var characteristicView = (CharacteristicView)(object)e.EntityView.ParentView;
            checker.CheckUnicity(entityCopy, characteristicView.UpdatingEntity.ItemLists);
        }

        #endregion
    }
}
