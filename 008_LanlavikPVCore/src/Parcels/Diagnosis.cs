/*
 * Holds a read-only list of diagnosis items, each pairing a severity level, error code and label,
 * with the level also selecting the icon resource key shown for the item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanlavik.PV.Engine.Diagnosis;

namespace Lanlavik.PV.Core.Parcels
{
	public class Diagnosis
	{
		public IReadOnlyCollection<DiagnosisItem> Items { get; private set; }
		public Diagnosis(IEnumerable<DiagnosisItem> items) {
			// ToList copies the incoming sequence, so later changes to the caller's collection do
			// not show in Items.
			Items = new ReadOnlyCollection<DiagnosisItem>(items.ToList());
		}
	}

  public class DiagnosisItem
  {
    public string IconId
    {
      get
      {
        switch (Level)
        {
          case DiagnosisInfoLevel.Information:
            return "IconeAlerte3";
          case DiagnosisInfoLevel.Precision:
            return "IconeAlerte2";
          case DiagnosisInfoLevel.Error:
            return "IconeErreur";
          case DiagnosisInfoLevel.Warning:
            return "IconeAlerte1_5";
          default:
            // A level outside the four listed throws when IconId is read, so a new level needs its
            // own case here.
            throw new NotSupportedException();
        }
      }
    }
    public string Label { get; private set; }
    public DiagnosisInfoLevel Level { get; set; }
    public int ErrorCode {get; private set;}
    
    public DiagnosisItem(DiagnosisInfoLevel level, int errorCode, string label)
    {
      Level = level;
      Label = label;
      ErrorCode = errorCode;
    }
  }
}
