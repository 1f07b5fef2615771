using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
  using SheetBusinessKind = Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKind;

  /// <summary>
  /// Service métier des types d'actions
  /// </summary>
  public class SheetBusinessKindRuleService
  {
    /// <summary>
    /// Vérifie la cohérence d'un type d'action
    /// </summary>
    /// <param name="sheetBusinessKind" >type d'actions à vérifier</param>
    /// <param name="connect" > La connexion à la base de données</param>
    /// <returns>Un résultat business contenant le résultat de la vérification</returns>
    public BusinessResult CheckSheetBusinessKind(SheetBusinessKind sheetBusinessKind, Connect connect)
    {
      // Only the name uniqueness rule is checked; its errors are merged into a fresh result so the
      // caller gets a single result to inspect.
      ParameterHelper.CheckNullParameter(sheetBusinessKind, "sheetBusinessKind");
      BusinessResult businessResult = new BusinessResult();
      businessResult.Merge(CheckUnicity(sheetBusinessKind, connect));
      return businessResult;
    }


    /// <summary>
    /// Vérifie le libellé du type d'actions à vérifier : s'il est unique
    /// </summary>
    /// <param name="sheetBusinessKind" >type d'actions à vérifier</param>
    /// <param name="connect" > La connexion à la base de données</param>
    /// <returns>un résultat business contenant le résultat de la Vérification</returns>
    private static BusinessResult CheckUnicity(SheetBusinessKind sheetBusinessKind, Connect connect)
    {
      BusinessResult businessResult = new BusinessResult();
      using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> businessSession = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, businessResult))
      {
        // A name clashes if another action type in the current domain has it, or if a Lanlavik
        // domain action type's resource string, localised for the current language and country,
        // equals it. The Id <> @SheetBusinessKindId clause stops a record from clashing with
        // itself when it is updated.
        string query = @"IF EXISTS (SELECT PV.SheetBusinessKind.Id
                                            FROM PV.SheetBusinessKind
                                            WHERE 
                                            (
                                                (PV.SheetBusinessKind.Name = @Name
                                                    AND PV.SheetBusinessKind.DomainId = @DomainId)
                                                OR (IW.GetResourceString(ResourceNameId, @Language, @Country) = @Name
                                                    AND PV.SheetBusinessKind.DomainId = @LanlavikDomainId)
                                            )
                                            AND PV.SheetBusinessKind.Id <> @SheetBusinessKindId)
                                    SELECT 1
                                ELSE
                                    SELECT 0";
        using (DataAccessCommand cmd = businessSession.CreateSqlCommand(query))
        {
          cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
          cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
          cmd.SetParam("@Language", ServiceContext.Current.Language.TwoLetterISOLanguageName);
          cmd.SetParam("@Country", ServiceContext.Current.Country);
          cmd.SetParam("@Name", sheetBusinessKind.Name);
          cmd.SetParam("@SheetBusinessKindId", sheetBusinessKind.Id);
          // The query always returns exactly one row holding 0 or 1, so the null case of the
          // nullable int arises only if the command fails; null > 0 is false, so no unicity error
          // is added then.
          int? commandResultAsInt = cmd.ExecuteScalar().CommandResultAsInt;
          if (commandResultAsInt > 0)
          {
            businessResult.AddError(() => sheetBusinessKind.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Map.Config.SheetBusinessKind.Message.NameUnicityError", sheetBusinessKind.Name);
          }
        }
        // The session is completed only when no error was recorded, including the unicity error,
        // so a failed check never commits.
        if (businessResult.IsSuccess)
        {
          businessSession.Complete();
        }
      }

      return businessResult;
    }

    /// <summary>
    /// Vérifie si ce type d'action est utilisé.
    /// </summary>
    /// <param name="sheetBusinessKindIds">les Ids des type d'action à vérifier.</param>
    /// <returns>Un résultat business contenant le résultat de la requête.</returns>
    public BusinessResult<List<Guid>> CheckUsed(List<Guid> sheetBusinessKindIds, ConnectBase connect)
    {
      BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();

      // Every id returned is still referenced by at least one sheet; each gets a UsingError
      // violation on a stub entity that carries only its Id.
      businessResult.Value = GetUsed(sheetBusinessKindIds, connect, businessResult);
      foreach (Guid sheetBusinessKindId in businessResult.Value)
      {
        SheetBusinessKind SheetBusinessKind = new SheetBusinessKind();
        SheetBusinessKind.Id = sheetBusinessKindId;
        // The stub holds only the Id, so the EntitiesRef entry is keyed by that stub entity.
        businessResult.EntitiesRef[SheetBusinessKind].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
      }

      return businessResult;
    }

    /// <summary>
    /// Renvoi la liste des types d'action utilisés.
    /// </summary>
    /// <param name="sheetBusinessKindIds">les ids des types d'action</param>
    /// <param name="connect">la connection à la base.</param>
    /// <returns>la liste des ids utilisés</returns>
    public static List<Guid> GetUsed(IEnumerable<Guid> sheetBusinessKindIds, ConnectBase connect, BusinessResult br)
    {
      // Sheets of both the current domain and the Lanlavik domain are counted, so an action type
      // used only by shared sheets is still reported as used. DISTINCT returns each id once
      // however many sheets use it.
      string query = @"
SELECT DISTINCT SheetBusinessKindId
FROM PV.Sheet
WHERE DomainId IN (@DomainId, @LanlavikDomainId) AND SheetBusinessKindId IN (SELECT Id FROM @SheetBusinessKindIds);
";
      List<Guid> results = new List<Guid>();
      using (DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>> businessSession = new DataAccessSession<SqlDataExceptionHandler<SheetBusinessKind>>(connect, br))
      {

        using (DataAccessCommand cmd = businessSession.CreateSqlCommand(query))
        {
          cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
          // The ids go in as a table parameter, so any number of ids costs one round trip; an
          // empty list yields an empty result.
          cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetBusinessKindIds", sheetBusinessKindIds));
          using (DataAccessReaderResult dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              results.Add(dr.GetGuid(0));
            }
          }

          // Errors are written to the caller's br, so an earlier failure already in br also
          // prevents this read-only session from completing.
          if (br.IsSuccess)
          {
            businessSession.Complete();
          }
        }
      }

      return results;
    }
  }
}
