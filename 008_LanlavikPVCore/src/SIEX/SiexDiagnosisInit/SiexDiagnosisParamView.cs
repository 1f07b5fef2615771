/*
 * Exposes the editable fields of a SIEX diagnosis request (farm ids, a start and end date, a
 * period kind and an edit flag) as view properties over a SiexDiagnosisParam entity. Each CLR
 * property reads and writes through a static descriptor declared at the bottom of the class. The
 * string in each descriptor names the matching entity member, so the base view can track values
 * and validation per field. SimulateModification lets a caller put the view into an edited state
 * without changing any real parameter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.SIEX;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.ComponentModel;
using System.Collections;

namespace Lanlavik.PV.Core.SIEX.SiexDiagnosisInit {
  public class SiexDiagnosisParamView : Lanlavik.Windows.Data.EntityViewBase<SiexDiagnosisParam> {

    

    /// <summary>
    /// Opens an edit with BeginEdit, then flips SimulateEditing so that one field differs from its
    /// loaded value. The negation is lifted on the nullable type: true becomes false and false
    /// becomes true, but null stays null.
    /// </summary>
    public void SimulateModification() {
      BeginEdit();
      SimulateEditing = !SimulateEditing;
    }

  

    public IList<System.Guid> FarmIds
    {
      get
      {
        return GetValue<IList<System.Guid>>(FarmIdsProperty);
      }
      set
      {
        SetValue<IList<System.Guid>>(FarmIdsProperty, value);
      }
    }

    public System.Nullable<System.DateTime> StartingDate
    {
      get
      {
        return GetValue<System.Nullable<System.DateTime>>(StartingDateProperty);
      }
      set
      {
        SetValue<System.Nullable<System.DateTime>>(StartingDateProperty, value);
      }
    }

    
    public System.Nullable<System.DateTime> EndingDate
    {
      get
      {
        return GetValue<System.Nullable<System.DateTime>>(EndingDateProperty);
      }
      set
      {
        SetValue<System.Nullable<System.DateTime>>(EndingDateProperty, value);
      }
    }

    public System.Nullable<int> PeriodKindId
    {
      get
      {
        return GetValue<System.Nullable<int>>(PeriodKindIdProperty);
      }
      set
      {
        SetValue<System.Nullable<int>>(PeriodKindIdProperty, value);
      }
    }



    public System.Nullable<System.Boolean> SimulateEditing
    {
      get
      {
        return GetValue<System.Nullable<System.Boolean>>(SimulateEditingProperty);
      }
      set
      {
        SetValue<System.Nullable<System.Boolean>>(SimulateEditingProperty, value);
      }
    }

    /// <summary>
    /// Instance-level descriptor for the whole parameter set; SiexDiagnosisInitModule subscribes to
    /// its Validating and Validated events to check the parameters and act on them.
    /// </summary>
    public static readonly EntityInstanceProperty<SiexDiagnosisParam, SiexDiagnosisParamView> SiexDiagnosisParamViewInstance =
      new EntityInstanceProperty<SiexDiagnosisParam, SiexDiagnosisParamView>();
  
    /// <summary>
    /// List descriptor for the farm Guid collection, unlike the single-value descriptors that
    /// follow.
    /// </summary>
    public static readonly EntityListPrimitiveProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Guid> FarmIdsProperty =
				new EntityListPrimitiveProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Guid>("FarmIds");

    public static readonly EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<System.DateTime>> StartingDateProperty =
				new EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<System.DateTime>>("StartingDate");
  
    public static readonly EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<System.DateTime>> EndingDateProperty =
				new EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<System.DateTime>>("EndingDate");

    public static readonly EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<int>> PeriodKindIdProperty =
				new EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<int>>("PeriodKindId");

    public static readonly EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<System.Boolean>> SimulateEditingProperty =
				new EntityValueProperty<SiexDiagnosisParam, SiexDiagnosisParamView, System.Nullable<System.Boolean>>("SimulateEditing");

  }
}
