/*
 * Wraps a LookupDvpKind for data binding. Its four properties are linked to the entity members by
 * name through static property descriptors. Label builds display text from the distance and a
 * localized meter symbol. LookupDvpKindModule uses that text for each lookup entry.
 */
#pragma warning disable 1591
namespace Lanlavik.PV.Core.Supply.Phyto
{
  using Lanlavik.Data;
  using Lanlavik.PV.Common.Supply.Phyto;
  using Lanlavik.Windows.Data;
  using Lanlavik.Windows.Data.PropertyDescription;
  using System.Globalization;

  public class LookupDvpKindView : EntityViewBase<LookupDvpKind>
  {
    public static readonly
      EntityInstanceProperty<LookupDvpKind, LookupDvpKindView>
      LookupDvpKindViewInstance = new EntityInstanceProperty<LookupDvpKind, LookupDvpKindView>();
    /// <summary>
    /// Each descriptor is tied to its entity member through nameof, so renaming a member of
    /// LookupDvpKind keeps the link.
    /// </summary>
    public static readonly
        EntityValueProperty<LookupDvpKind, LookupDvpKindView, EntityKey>
        IdProperty = new EntityValueProperty<LookupDvpKind, LookupDvpKindView, EntityKey>(nameof(LookupDvpKind.Id));
    public static readonly
        EntityValueProperty<LookupDvpKind, LookupDvpKindView, int>
        DistanceProperty = new EntityValueProperty<LookupDvpKind, LookupDvpKindView, int>(nameof(LookupDvpKind.Distance));
    public static readonly
        EntityValueProperty<LookupDvpKind, LookupDvpKindView, string>
        CodeProperty = new EntityValueProperty<LookupDvpKind, LookupDvpKindView, string>(nameof(LookupDvpKind.Code));
    public static readonly
        EntityValueProperty<LookupDvpKind, LookupDvpKindView, string>
        NameProperty = new EntityValueProperty<LookupDvpKind, LookupDvpKindView, string>(nameof(LookupDvpKind.Name));

    public EntityKey Id
    {
      get => GetValue(IdProperty);
      set => SetValue(IdProperty, value);
    }

    public int Distance
    {
      get => GetValue(DistanceProperty);
      set => SetValue(DistanceProperty, value);
    }

    public string Code
    {
      get => GetValue(CodeProperty);
      set => SetValue(CodeProperty, value);
    }

    public string Name
    {
      get => GetValue(NameProperty);
      set => SetValue(NameProperty, value);
    }

    /// <summary>
    /// Uses invariant culture so the number does not vary with the user's culture; a Distance of 50
    /// becomes "50" followed directly by the resource's meter symbol, with no space.
    /// </summary>
    public string Label => string.Format(CultureInfo.InvariantCulture, "{0}{1}", Distance, Lanlavik.ApplicationResources.Instance.GetString("ReferenceResources.PV.Unit.MeterSymbol"));
  }
}
