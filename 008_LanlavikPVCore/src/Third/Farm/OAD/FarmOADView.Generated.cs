/*
 * Exposes a farm OAD entity as a bindable view. Each property is declared once as a static
 * descriptor, and the instance properties read and write their values by passing that descriptor
 * to the base class's GetValue and SetValue. The three Guid identifiers can be read and written,
 * while the technician information is offered as a list of child views.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third.Farm.OAD;


namespace Lanlavik.PV.Core.Third.Farm.OAD
{
    [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class FarmOADView : EntityViewBase<FarmOAD>
    {
        #region Generated Code by Entity View Code Generator
        public static readonly EntityInstanceProperty<FarmOAD, FarmOADView> FarmOADViewInstance = new EntityInstanceProperty<FarmOAD, FarmOADView>();
        /// <summary>
        /// Each descriptor is static, so every view shares one instance. It is built with its
        /// property's name as a string, and getters and setters pass the descriptor itself, not
        /// that name.
        /// </summary>
        public static readonly EntityValueProperty<FarmOAD, FarmOADView, Guid> IdProperty = new EntityValueProperty<FarmOAD, FarmOADView, Guid>("Id");
        public static readonly EntityValueProperty<FarmOAD, FarmOADView, Guid> HarvestYearIdProperty = new EntityValueProperty<FarmOAD, FarmOADView, Guid>("HarvestYearId");
        public static readonly EntityValueProperty<FarmOAD, FarmOADView, Guid> FarmIdProperty = new EntityValueProperty<FarmOAD, FarmOADView, Guid>("FarmId");
        /// <summary>
        /// Unlike the value descriptors, this one pairs the child entity type with its view type,
        /// so the list holds FarmOADTechnicianInfoView items for FarmOADTechnicianInfo entities.
        /// </summary>
        public static readonly EntityListProperty<FarmOAD, FarmOADView, FarmOADTechnicianInfo, FarmOADTechnicianInfoView> TechnicianInfosProperty = new EntityListProperty<FarmOAD, FarmOADView, FarmOADTechnicianInfo, FarmOADTechnicianInfoView>("TechnicianInfos");

        /// <summary>
        /// Identifiant technique
        /// </summary>
        [FieldPath(true, true)]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
        /// <summary>
        /// Identifiant technique de l'année culture
        /// </summary>
        [FieldPath(true, true)]
        public Guid HarvestYearId
        {
            get { return GetValue<Guid>(HarvestYearIdProperty); }
            set { SetValue(HarvestYearIdProperty, value); }
        }
        /// <summary>
        /// Identifiant technique de l'exploitation
        /// </summary>
        [FieldPath(true, true)]
        public Guid FarmId
        {
            get { return GetValue<Guid>(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }
        /// <summary>
        /// Liste des Technicien Information associées à l'exploitation
        /// </summary>
        [FieldPath(true, true)]
        public ListView<FarmOADTechnicianInfoView> TechnicianInfos
        {
            // There is no setter, so callers change the items of the returned list and cannot
            // replace the list itself.
            get { return GetValue<ListView<FarmOADTechnicianInfoView>>(TechnicianInfosProperty); }
        }
        #endregion
    }
}
