/*
 * Hosts the characteristic input module in an entity form whose concept arrives as a parameter.
 * The constructor creates the module and subscribes to PrepareParamChanged. When the parameter
 * comes, the handler sets the module's concept, then takes from it the title, the form name, the
 * saved-state id and the rights function. LoadData and the filter form both use the module, which
 * reads the concept set by that handler.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Rules;
using System;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Characteristic.Filter;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Interaction logic for InputCharacteristicForm
    /// </summary>
    public partial class InputCharacteristicForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {
        #region Public methods


        public InputCharacteristicForm()
        {
            InitializeComponent();
              
            Module = UIModuleFactory.CreateModule<InputCharacteristicModule>();
            base.PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(InputCharacteristicForm_PrepareParamChanged);     
        }

        private void InputCharacteristicForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        { 
            // The parameter must be a Concept, since the cast throws on any other type.
            Module.CurrentConcept = (Lanlavik.PV.Common.Concept)e.Param;
            this.Title = Module.Title;
            // The name includes the concept, so the state id and the rights function set next can
            // differ for each concept.
            this.Name = string.Format("xInput{0}CharacteristicForm", Module.CurrentConcept);

            UIFormatStateManager.SetId(this, this.Name);
            FunctionManager.SetFunction(this, Module.GetRightTypeId());
        }

        #endregion Public methods

        #region Public properties


        /// <summary>
        /// Get or Set the module
        /// </summary>
        public InputCharacteristicModule Module
        {
            get
            {
                return (InputCharacteristicModule)this.InternalModule;
            }
            set    
            {
                // Both module references are set so that base-class code using either one sees the
                // same module.
                InternalPVModule = value;
                InternalModule = (Lanlavik.Windows.Data.Internal.IUIModule)value;
            }
        }        
        #endregion Public properties


        #region Overriden protected functions

        /// <summary>
        /// Declenche le chargement des donnees du Formulaire
        /// </summary>
        protected override bool LoadData()
        {            
            return Module.Load();
        }

        protected override Core.BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
        {
            return new CharacteristicFilterForm(Module.BusinessFilterModule);
        }
        #endregion Overriden protected functions
     
       
    }
}
