/*
 * Offers brush patterns as a selectable lookup keyed by pattern Guid. The first call to LoadValues
 * or ValueToText fills _dicPatterns from BrushPatternDataProvider and adds a no-brush entry.
 * LoadValues then maps a fixed list of resource names onto pattern Ids in display order, and
 * ValueToText turns an Id back into its resource name. DicPatterns exposes the same dictionary,
 * for example to IdToImageBrushConverter.
 */
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Lookups.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation.Surface
{
  public class BrushPatternModule: UIValueLookupModule<BrushPatternModule, Guid, LookupParamsEmpty>
  {
   
    /// <summary>
    /// Reading returns the first selected key, or Guid.Empty when nothing is selected. Setting
    /// selects the matching item through SetIsSelectedKey.
    /// </summary>
    public Guid SelectedPattern
    {
      get { return base.SelectedKeys.FirstOrDefault(); }
      set {  SetIsSelectedKey(value, true); }
    }

    /// <summary>
    /// Sets the selection flag on the item whose entity value equals key, then runs
    /// CommitSelectionCommand against the module's current lookup manager.
    /// </summary>
    public void SetIsSelectedKey(Guid key, bool value)
    {
      var manager = ((ILookupModule)this).CurrentManager;
      var item = base.Items.FirstOrDefault(item => item.Entity.Value == key);
      if (item != null)
        item.IsSelected = value;
        CommitSelectionCommand.Execute((ILookupManagerProvider)manager);
    }

    /// <summary>
    /// Maps each pattern Id to its pattern and is built once by InitDicPatterns. It stays null
    /// until the first load.
    /// </summary>
    private Dictionary<Guid, BrushPattern> _dicPatterns;

    public Dictionary<Guid, BrushPattern> DicPatterns
    {
      get { return _dicPatterns; }
    }

    protected override IEnumerable<Guid> LoadValues()
    {
      if (_dicPatterns == null)
        InitDicPatterns();

      // The order of this list sets the order of the offered values. Each name resolves to the Id
      // of the first pattern with that ResourceId, and the resolution runs lazily when the result
      // is enumerated. The trailing null matches a pattern whose ResourceId is null, such as the
      // no-brush entry if its ResourceId stays unset.
      return new List<String>
        {
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_CADRILLAGE_DIAG.png", 
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_CADRILLAGE_DIAG_PETIT.png", 
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_CADRILLAGE_DIAG_EPAIS.png", 
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_CADRILLAGE_DROIT.png", 
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_H.png", 
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_H_EPAIS.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_H_FIN_SERRE.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OD.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OD_EPAIS.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OD_FIN-SERRE.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_POINTS_DIAG.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OG.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OG_EPAIS.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_OG_FIN-SERRE.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_V.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_V_EPAIS.png", 
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HACHURE_V_FIN_SERRE.png", 
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_VAGUES.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_POINTS_PETITS.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_CERCLE.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_CROIX.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_X.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_BETTERAVE.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_HERBES.png",
          "PV.Res.Unlocalized.Map.Representation.I_TEXTURE_EPIS.png",
          null
        }.Select(res=>_dicPatterns.Values.FirstOrDefault(pattern=>pattern.ResourceId == res).Id);
    }

    private void InitDicPatterns()
    {
      // Returns at once once the dictionary is built, so repeated calls from ValueToText cost only
      // this check.
      if (_dicPatterns != null)
        return;
      _dicPatterns = new Dictionary<Guid, BrushPattern>();
      BusinessResult businessResult;
      // Indexer assignment lets a later entity with the same Id replace an earlier one instead of
      // throwing.
      foreach (var item in InstanceFor(BrushPatternDataProvider.Description).GetEntities(new BrushPatternFilter(), out businessResult))
      {
        _dicPatterns[item.Id] = item;
      }
      // Add throws if the provider already returned an entity with IdNoBrush. Violations are
      // checked only after the dictionary is stored, so a later call does not rebuild it.
      _dicPatterns.Add(BrushPattern.IdNoBrush, new BrushPattern() { Id = BrushPattern.IdNoBrush });
      if (businessResult.HasViolations())
         ThrowBusinessResult(businessResult);
    }

    protected override string ValueToText(Guid value)
    {
      InitDicPatterns();
      // Throws KeyNotFoundException for an Id that is not in the dictionary.
      return _dicPatterns[value].ResourceId;
    }
   

  }
}
