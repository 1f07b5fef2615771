using System;
using System.Data;
using System.Globalization;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Core.Map.Labels
{
  /// <summary>
  /// Provides formats a string representing the SET of IAE's Kind and IAE's geometry 
  /// Surface or Length depend on Kind of IAE
  /// given their index in the IDataRecord.
  /// </summary>
  public class IAESETFormatter : Formatter
  {
    #region Public Properties

    ///<summary>
    /// Gets or sets the wkb index.
    ///</summary>
    ///<value>The wkb index.</value>
    public Int32 WkbIndex { get; set; }

    ///<summary>
    /// Gets or sets the index of the srs id.
    ///</summary>
    ///<value>The index of the srs id.</value>
    public Int32 SrsIdIndex { get; set; }

    ///<summary>
    /// Gets or sets the IAE's Kind Id index.
    ///</summary>
    ///<value>The index of the IAE's Kind Id.</value>
    public Int32 IAEKindIdIndex { get; set; }

    ///<summary>
    /// Gets or sets the ISK's Coefficient index.
    ///</summary>
    ///<value>The index of the coefficient.</value>
    public Int32 CoefficientIndex { get; private set; }

    ///<summary>
    /// Gets or sets the IAE's SIE Length index.
    ///</summary>
    ///<value>The index of the SIE Length id.</value>
    public Int32 SIELengthIndex { get; private set; }

    ///<summary>
    /// Gets or sets the IAE's SIE Surface index.
    ///</summary>
    ///<value>The index of the SIE Surface id.</value>
    public Int32 SIESurfaceIndex { get; private set; }

    ///<summary>
    /// Gets the factor.
    ///</summary>
    ///<value>The factor.</value>
    public Double Factor { get; private set; }

    ///<summary>
    /// Gets the format string.
    ///</summary>
    ///<value>The format string.</value>
    public String FormatString { get; private set; }

    #endregion
    #region Constructor

    ///<summary>
    /// Create an instance of the IAESET formatter
    ///</summary>
    ///<param name="wkbIndex"></param>
    ///<param name="srsIdIndex">if equal to -1, then srs is null</param>
    ///<param name="iAEKindIdIndex"></param>
    ///<param name="coefficientIndex"></param>
    ///<param name="sIELengthIndex"></param>
    ///<param name="sieSurfaceIndex"></param>
    ///<param name="factor"></param>
    ///<param name="format"></param>
    public IAESETFormatter(Int32 wkbIndex, Int32 srsIdIndex, Int32 iAEKindIdIndex, Int32 coefficientIndex,
      Int32 sIELengthIndex, Int32 sieSurfaceIndex, Double factor, String format)
    {
      WkbIndex = wkbIndex;
      SrsIdIndex = srsIdIndex;
      IAEKindIdIndex = iAEKindIdIndex;
      CoefficientIndex = coefficientIndex;
      SIELengthIndex = sIELengthIndex;
      SIESurfaceIndex = sieSurfaceIndex;
      Factor = factor;
      FormatString = format;
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Gets the representation of the record value as string.
    /// </summary>
    /// <param name="record">IDataRecord containing the feature to represent</param>
    /// <returns>The computed SET in its formatted string form.</returns>
    public override String Format(IDataRecord record)
    {
      Double set;
      // A record with no kind shows 0 instead of null, unlike the other formatters.
      if (record.IsDBNull(IAEKindIdIndex))
      {
        set = 0;
      }
      else
      {
        Int32 iAEKindIdIndex = record.GetInt32(IAEKindIdIndex);
        // The geometry is read for every kind, so a null wkb fails here even when the kind does
        // not use it.
        Byte[] wkb = (Byte[]) record.GetValue(WkbIndex);
        String srsId = SrsIdIndex == -1 || record.IsDBNull(SrsIdIndex) ? null : record.GetString(SrsIdIndex);
        GeometryBase geometry = GeometryBase.FromWKB(wkb, srsId);
        // Decimal values are converted to Double; a null in any of these three columns throws.
        Double coefficient = (Double)record.GetDecimal(CoefficientIndex);
        Double h_length = (Double)record.GetDecimal(SIELengthIndex);
        Double s_surface = (Double)record.GetDecimal(SIESurfaceIndex);
        switch (iAEKindIdIndex)
        {
          case (Int32)AnimalEscapeKind.AreaProtection:
            // This kind shows the coefficient itself, without multiplying by any measure.
            set = coefficient; // Not compute 
            break;
          case (Int32)AnimalEscapeKind.RiparianBuffer:
            // Uses the geometry's measured length rather than the stored length column; for
            // example coefficient 0.5 and length 0.02 give 0.5 * 10000 * 0.02 = 100.
            set = coefficient*10000*geometry.Length();
            break;
          case (Int32)AnimalEscapeKind.FallowLandNotShared:
          case (Int32)AnimalEscapeKind.FallowLandShared:
            // Fallow land, shared or not, weights the stored surface with no 10000 factor.
            set = coefficient * s_surface;
            break;
          default:
            // Every other kind weights the stored length, scaled by 10000 as for the riparian
            // case.
            set = coefficient * 10000 * h_length;
            break;
        }
      }
      // Factor is applied once to the final value whatever the kind.
      return String.Format(CultureInfo.CurrentCulture, FormatString, set*Factor);
    }

    #endregion
  }
}
