using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Characteristic.InputCharacteristic
{
    /// <summary>
    /// Implements a view for the <see cref="BotaSpe"/> entity.
    /// </summary>
    public class BotaSpeView : EntityViewBase<BotaSpe>
    {
        #region Property declarations

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<BotaSpe, BotaSpeView> BotaSpeViewInstance = new EntityInstanceProperty<BotaSpe, BotaSpeView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<BotaSpe, BotaSpeView, int?> IdProperty = new EntityValueProperty<BotaSpe, BotaSpeView, int?>("Id");

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Id
        {
            get
            {
                return GetValue<int?>(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BotaSpeView"/> class.
        /// </summary>
        public BotaSpeView()
        {
        }

        #endregion
    }
}
