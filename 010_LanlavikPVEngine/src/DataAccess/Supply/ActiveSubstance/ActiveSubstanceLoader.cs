/*
 * Reads the distinct SIEX codes of the active substances in one phyto supply and returns them
 * joined by a separator in a one-row, one-column DataTable. For an unlocked supply, the query uses
 * the supply's own composition and prefers the code of the national reference substance. For a
 * locked supply, it uses the composition of the national supply it points to. Connect must be set
 * before the call, and database errors are recorded in BR.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.DataAccess.Supply.ActiveSubstance
{
  public class ActiveSubstanceLoader
  {

    #region Propriétés

    public Lanlavik.Progiciel.Data.Connect Connect { get; set; }
    public BusinessResult BR { get; } = new BusinessResult();
    #endregion

    #region Load
    public DataTable LoadSiexCodes(string separatorField, Guid supplyId)
    {
      // In the unlocked branch, the inner join to ASU_REF keeps only substances that have a
      // national reference row. If that reference row has no code, the domain code is used. Both
      // branches drop null or empty codes.
      var query = @"/* Appro dévérouillé, données domaine */
SELECT DISTINCT ISNULL(ASU_REF.SiexCode, ASU.SiexCode) as SiexCode
FROM PV.Supply S
INNER JOIN PV.PhytoComposition PC ON PC.PhytoId = S.Id AND PC.DomainId = S.DomainId
INNER JOIN PV.ActiveSubstance ASU ON ASU.Id = PC.ActiveSubstanceId AND ASU.DomainId = PC.DomainId
INNER JOIN PV.ActiveSubstance ASU_REF ON (ASU_REF.DomainId = @NationalDomainId AND ASU_REF.Id = ASU.NationalActiveSubstanceId)
WHERE S.DomainId = @DomainId
AND S.Id = @SupplyId
AND ISNULL(ISNULL(ASU_REF.SiexCode, ASU.SiexCode), '') <> ''
AND S.IsLocked = 0
UNION
/* Appro vérouillé, données de l'étalon */
SELECT DISTINCT ASU.SiexCode AS SiexCode
FROM PV.Supply S
INNER JOIN PV.PhytoComposition PC ON PC.PhytoId = S.NationalSupplyId AND PC.DomainId = @NationalDomainId
INNER JOIN PV.ActiveSubstance ASU ON ASU.Id = PC.ActiveSubstanceId AND ASU.DomainId = PC.DomainId
WHERE S.Id = @SupplyId
AND S.DomainId = @DomainId
AND ISNULL(ASU.SiexCode,'') <> ''
AND S.IsLocked = 1";
      
      // The HashSet removes duplicate codes across branches. Its order is not defined, so the
      // order of codes in the joined text is not guaranteed.
      var codesSubtances = new HashSet<string>();
      using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, this.BR))
      {
        using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(query))
        {
          dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          dataAccessCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("NationalDomainId"));
          dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
          using (var result = dataAccessCommand.ExecuteReader())
          {
            while (result.Read())
            {
              codesSubtances.Add(SqlQueryService.GetStringFromDataReader(result, "SiexCode"));
            }
          }
          // The session is completed only when no error was recorded in BR.
          if (this.BR.IsSuccess)
          {
            dataAccessSession.Complete();
          }
        }
      }
       
      var table = new DataTable
      {
        Locale = CultureInfo.CurrentCulture
      };
      table.Columns.Add("PARC_APPRO_LISTE_SUBSTANCES_ACTIVES_CODES_SIEX", typeof(string));
      // When no code is found, the table still has one row, holding an empty string.
      table.Rows.Add(string.Join(separatorField, codesSubtances));
      return table;
    }
    #endregion

  }
}
