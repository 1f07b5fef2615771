using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.SIE.InputSIE
{
    public class SIEFilterView : Lanlavik.PV.Core.BusinessFilter.FilterBaseView<Lanlavik.PV.Common.Map.SIE.SIEFilter>
    {
        #region Instance Properties

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView> SIEFilterViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView>();
        #endregion Instance Properties
        #region Value Properties

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, System.Guid> SheetIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, System.Guid>("SheetId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SheetId
        {
            get
            {
                return GetValue<System.Guid>(SheetIdProperty);
            }
            set
            {
                SetValue<System.Guid>(SheetIdProperty, value);
            }
        }
        #endregion Value Properties
        #region List Properties

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, System.Guid> IsletIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, System.Guid>("IsletIds");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> IsletIds
        {
            get
            {
                return GetValue<System.Collections.Generic.IList<System.Guid>>(IsletIdsProperty);
            }
            set
            {
                SetValue<System.Collections.Generic.IList<System.Guid>>(IsletIdsProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, int> SIEKindIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, int>("SIEKindIds");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<int> SIEKindIds
        {
            get
            {
                return GetValue<System.Collections.Generic.IList<int>>(SIEKindIdsProperty);
            }
            set
            {
                SetValue<System.Collections.Generic.IList<int>>(SIEKindIdsProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, int> IAEKindIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Map.SIE.SIEFilter, SIEFilterView, int>("IAEKindIds");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<int> IAEKindIds
        {
            get
            {
                return GetValue<System.Collections.Generic.IList<int>>(IAEKindIdsProperty);
            }
            set
            {
                SetValue<System.Collections.Generic.IList<int>>(IAEKindIdsProperty, value);
            }
        }
        #endregion List Properties
    }
}
