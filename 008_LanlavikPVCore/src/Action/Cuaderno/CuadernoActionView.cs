namespace Lanlavik.PV.Core.Action.Cuaderno
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Action.Cuaderno;
    using Lanlavik.PV.Common.DataProvider;
    using Lanlavik.Windows.Data;
    
    
    /// <summary>
    /// This class manages the <see cref="CuadernoAction">CuadernoAction</see> entity.
    /// </summary>
    public class CuadernoActionView : EntityViewBase<CuadernoAction>
    {
        /// <summary>
        /// Definition of the <see cref="CuadernoActionView">CuadernoActionView</see> instance property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView> CuadernoActionViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView>();
        
        /// <summary>
        /// Definition of the <see cref="GoodPracticeIds">GoodPracticeIds</see> primitive list property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, short> GoodPracticeIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, short>("GoodPracticeIds");
        
        /// <summary>
        /// Definition of the <see cref="ValidationDate">ValidationDate</see> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<System.DateTime>> ValidationDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<System.DateTime>>("ValidationDate");
        
        /// <summary>
        /// Definition of the <see cref="ValidationComment">ValidationComment</see> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, string> ValidationCommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, string>("ValidationComment");
        
        /// <summary>
        /// Definition of the <see cref="ContractValidation">ContractValidation</see> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<bool>> ContractValidationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<bool>>("ContractValidation");
        
        /// <summary>
        /// Definition of the <see cref="ValidationConfirmation">ValidationConfirmation</see> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<bool>> ValidationConfirmationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<bool>>("ValidationConfirmation");
        
        /// <summary>
        /// Definition of the <see cref="Validation">Validation</see> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<bool>> ValidationProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<bool>>("Validation");
        
        /// <summary>
        /// Definition of the <see cref="DryingDate">DryingDate</see> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<System.DateTime>> DryingDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<System.DateTime>>("DryingDate");
        
        /// <summary>
        /// Definition of the <see cref="FloodingDate">FloodingDate</see> property.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<System.DateTime>> FloodingDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction, CuadernoActionView, System.Nullable<System.DateTime>>("FloodingDate");
        
        /// <summary>
        /// List of GoodPracticeIds property (primitives)
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<short> GoodPracticeIds
        {
            get
            {
                return this.GetValue<System.Collections.Generic.IList<short>>(GoodPracticeIdsProperty);
            }
            set
            {
                this.SetValue<System.Collections.Generic.IList<short>>(GoodPracticeIdsProperty, value);
            }
        }
        
        /// <summary>
        /// Property ValidationDate
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> ValidationDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(ValidationDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(ValidationDateProperty, value);
            }
        }
        
        /// <summary>
        /// Property ValidationComment
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ValidationComment
        {
            get
            {
                return this.GetValue<string>(ValidationCommentProperty);
            }
            set
            {
                this.SetValue<string>(ValidationCommentProperty, value);
            }
        }
        
        /// <summary>
        /// Property ContractValidation
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> ContractValidation
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(ContractValidationProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(ContractValidationProperty, value);
            }
        }
        
        /// <summary>
        /// Property ValidationConfirmation
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> ValidationConfirmation
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(ValidationConfirmationProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(ValidationConfirmationProperty, value);
            }
        }
        
        /// <summary>
        /// Property Validation
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> Validation
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(ValidationProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(ValidationProperty, value);
            }
        }
        
        /// <summary>
        /// Property DryingDate
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> DryingDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(DryingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(DryingDateProperty, value);
            }
        }
        
        /// <summary>
        /// Property FloodingDate
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> FloodingDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(FloodingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(FloodingDateProperty, value);
            }
        }
    }
}
