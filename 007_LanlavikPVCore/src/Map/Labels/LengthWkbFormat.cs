using System;
using System.Data;
using System.Globalization;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Core.Map.Labels
{
  /// <summary>
  /// Provides formats a string representing the length of a WKB geometry
  /// given its index in the IDataRecord.
  /// In case of DBNull, Format returns null
  /// </summary>
  public class LengthWkbFormat : Formatter
  {
    #region Public Properties

    ///<summary>
    /// Gets or sets the wkb index.
    ///</summary>
    ///<value>The wkb index.</value>
    public Int32 WkbIndex { get; private set; }

    ///<summary>
    /// Gets or sets the index of the srs id.
    ///</summary>
    ///<value>The index of the srs id.</value>
    public Int32 SrsIdIndex { get; set; }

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
    /// Create an instance of the length formatter
    ///</summary>
    ///<param name="wkbIndex"></param>
    ///<param name="srsIdIndex">if equal to -1, then srs is null</param>
    ///<param name="factor"></param>
    ///<param name="format"></param>
    public LengthWkbFormat(Int32 wkbIndex, Int32 srsIdIndex, Double factor, String format)
    {
      WkbIndex = wkbIndex;
      SrsIdIndex = srsIdIndex;
      Factor = factor;
      FormatString = format;
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// Gets the representation of the record value as string.
    /// </summary>
    /// <param name="record">IDataRecord containing the feature to represent</param>
    /// <returns>The computed length in its formatted string form.</returns>
    public override String Format(IDataRecord record)
    {
      // A null geometry gives a null label rather than a length of zero.
      if (record.IsDBNull(WkbIndex))
      {
        return null;
      }
      Byte[] wkb = (Byte[])record.GetValue(WkbIndex);
      // A null srs column passes a null srs to the geometry.
      String srsId = (SrsIdIndex == -1 || record.IsDBNull(SrsIdIndex)) ? null : record.GetString(SrsIdIndex);
      // The length is in the linear units of the geometry's srs.
      Double length = GeometryBase.FromWKB(wkb, srsId).Length();

      // Factor converts units; for example 1500 metres times 0.001 gives 1.5.
      length *= Factor;

      // Current culture makes the label use the user's decimal separator.
      return String.Format(CultureInfo.CurrentCulture, FormatString, length);
    }

    #endregion
  }
}
