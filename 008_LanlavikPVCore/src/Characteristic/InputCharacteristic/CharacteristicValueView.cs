using System;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Characteristic.InputCharacteristic
{
    /// <summary>
    /// Implements a view for the <see cref="CharacteristicValue"/> entity.
    /// </summary>
    public class CharacteristicValueView : EntityViewBase<CharacteristicValue>
    {
        #region Property declarations

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<CharacteristicValue, CharacteristicValueView> CharacteristicValueViewInstance = new EntityInstanceProperty<CharacteristicValue, CharacteristicValueView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CharacteristicValue, CharacteristicValueView, Guid> CharacteristicIdProperty = new EntityValueProperty<CharacteristicValue, CharacteristicValueView, Guid>("CharacteristicId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CharacteristicValue, CharacteristicValueView, int?> BotanicalSpeciesIdProperty = new EntityValueProperty<CharacteristicValue, CharacteristicValueView, int?>("BotanicalSpeciesId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CharacteristicValue, CharacteristicValueView, object> ValueProperty = new EntityValueProperty<CharacteristicValue, CharacteristicValueView, object>("Value");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CharacteristicValue, CharacteristicValueView, Guid> MovementIdProperty = new EntityValueProperty<CharacteristicValue, CharacteristicValueView, Guid>("MovementId");

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the characteristic identifier.
        /// </summary>
        /// <value>Characteristic identifier.</value>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid CharacteristicId
        {
            get
            {
                return GetValue<Guid>(CharacteristicIdProperty);
            }
            set
            {
                SetValue(CharacteristicIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the botanical species identifier.
        /// </summary>
        /// <value>Botanical species identifier.</value>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? BotanicalSpeciesId
        {
            get
            {
                return GetValue<int?>(BotanicalSpeciesIdProperty);
            }
            set
            {
                SetValue(BotanicalSpeciesIdProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        /// <value>Value.</value>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public object Value
        {
            get
            {
                return GetValue<object>(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the movement identifier.
        /// </summary>
        /// <value>Movement identifier.</value>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MovementId
        {
            get
            {
                return GetValue<Guid>(MovementIdProperty);
            }
            set
            {
                SetValue(MovementIdProperty, value);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CharacteristicValueView"/> class.
        /// </summary>
        public CharacteristicValueView()
        {
        }

        #endregion
    }
}
