/*
 * Reads and writes the printing settings held in table PV.EquipmentMaintenancePrintingSettings:
 * period kind, start and end dates, and the cost and depreciation display flags. Each row is keyed
 * by domain, document and either one third party or a NULL ThirdId. The public LoadSettings and
 * SaveSettings store the document id in a field and then call the inherited overloads. The
 * overridden LoadDataBaseSettings and SaveDataBaseSettings read that field when they build their
 * queries, so it has to be set before they run. Saving tries an update first and inserts only when
 * no row was touched, and Delete passes the table name to the inherited DeleteSettings.
 */
namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService;

using System;
using System.Collections.Generic;
using System.Data.Common;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

/// <summary>
/// An instance keeps the current document in _documentId between calls, so it works on one document
/// at a time, and each new LoadSettings or SaveSettings call replaces the id that later database
/// calls use.
/// </summary>
public class EquipmentMaintenancePrintingSettingsDalService:SettingsBaseDalService
{
    #region Fields
    /// <summary>
    /// Document whose settings the queries read and write; set by the public LoadSettings and
    /// SaveSettings, and read by LoadDataBaseSettings and SetCommandParams.
    /// </summary>
    private Guid _documentId = Guid.Empty;
    #endregion Fields

    /// <summary>
    /// Charge les parametres d'impression Entretien Outil du niveau donné
    /// </summary>
    /// <param name="level">Niveau à charger</param>
    /// <param name="documentId">Id du document</param>
    /// <param name="connect">Connection du service</param>
    /// <returns></returns>
    public BusinessResult<EquipmentMaintenancePrintingSettings> LoadSettings( PVContextLevel level, Guid documentId, Connect connect)
    {
        BusinessResult<EquipmentMaintenancePrintingSettings> businessResult = new BusinessResult<EquipmentMaintenancePrintingSettings>();
        // Stored before the inherited load runs, because LoadDataBaseSettings takes the document
        // id from this field, not from a parameter.
        _documentId = documentId;

        // Errors come back through innerBusinessResult and are merged into the typed result, so
        // the caller gets them together with the value.
        SettingsBase settingsBase = this.LoadSettings( level, connect, out BusinessResult innerBusinessResult );
        businessResult.Merge( innerBusinessResult );
        // The cast keeps a null result as null, which is what happens when no row matched; a
        // SettingsBase of any other type throws InvalidCastException here.
        businessResult.Value = (EquipmentMaintenancePrintingSettings)settingsBase;

        return businessResult;
    }

    /// <summary>
    /// Enregistre les parametres d'impression Entretien Outil du niveau pato
    /// </summary>
    /// <param name="settings">Parametres à sauver</param>
    /// <param name="level">Niveau auquel, sauver les parametres</param>
    /// <param name="documentId">Id du document</param>
    public BusinessResult SaveSettings( SettingsBase settings, PVContextLevel level, Guid documentId )
    {
        // Same ordering as in LoadSettings: the field must hold this document before the inherited
        // save runs, since SaveDataBaseSettings and SetCommandParams read it.
        _documentId = documentId;
        this.SaveSettings( settings, level, out BusinessResult businessResult );
        return businessResult;
    }

    #region DataBase

    /// <summary>
    /// Charge les paramètres Base un niveau donné
    /// </summary>
    /// <param name="level">Niveau</param>
    /// <param name="thirdId">Tier</param>
    /// <param name="domainId">Domaine</param>
    /// <param name="connect">Connexion</param>
    /// <param name="businessResult">Liste des erreurs obtenues lors du chargement</param>
    /// <returns>Paramètres chargés</returns>
    public override SettingsBase LoadDataBaseSettings( PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult )
    {
        businessResult = new BusinessResult();
        // Stays null when the query returns no row, and the method then returns null.
        EquipmentMaintenancePrintingSettings settings = null;

        using( DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenancePrintingSettings> session = new( connect, businessResult ) )
        {
            String queryCommand = @"SELECT Id,
                                        PeriodKindId,
                                        StartingDate,
                                        EndingDate,
                                        DisplayCost,
                                        DisplayDepreciation
                                FROM PV.EquipmentMaintenancePrintingSettings
                                WHERE DomainId = @DomainId
                                AND DocumentId = @DocumentId";

            // Only a Third-level load that also has a third id reads that third party's row; every
            // other case reads the row whose ThirdId is NULL. Example: level Third with a null
            // thirdId appends " AND ThirdId IS NULL;".
            if( level == PVContextLevel.Third && thirdId != null )
            {
                queryCommand += " AND ThirdId = @ThirdId;";
            }
            else
            {
                queryCommand += " AND ThirdId IS NULL;";
            }

            using( DataAccessCommand command = session.CreateSqlCommand( queryCommand ) )
            {
                command.SetParam( "@DomainId", domainId );
                command.SetParam( "@DocumentId", _documentId );
                // Same test as the query text above, so @ThirdId is bound exactly when the text
                // references it.
                if( level == PVContextLevel.Third && thirdId != null )
                {
                    command.SetParam( "@ThirdId", thirdId.Value );
                }

                using( DataAccessReaderResult reader = command.ExecuteReader() )
                {
                    // Each row builds a new settings object, so when several rows match, the last
                    // one read is returned.
                    while( reader.Read() )
                    {
                        settings = new();
                        settings.SettingsId = reader.GetGuidValue( "Id" );
                        settings.PeriodKindId = reader.GetValue<int>("PeriodKindId");
                        settings.StartingDate = reader.GetNullableValue<DateTime>("StartingDate");
                        settings.EndingDate = reader.GetNullableValue<DateTime>("EndingDate");
                        settings.DisplayCost = reader.GetValue<bool>("DisplayCost");
                        settings.DisplayDepreciation = reader.GetValue<bool>("DisplayDepreciation");
                        // DocumentId comes from the field, not the row, because the SELECT does
                        // not return it; it matches the value the query filtered on.
                        settings.DocumentId = this._documentId;
                    }
                }
            }


            // Complete is called only when businessResult reports success.
            if( businessResult.IsSuccess )
            {
                session.Complete();
            }
        }
        return settings;
    }

    /// <summary>
    /// Sauvegarde les paramètres Base pour un niveau et un tier donné
    /// </summary>
    /// <param name="level">Niveau</param>
    /// <param name="thirdId">Tier</param>
    /// <param name="domainId">Domaine</param>
    /// <param name="settings">Paramètres à sauvegarder</param>
    /// <param name="businessResult">businessResult</param>
    public override void SaveDataBaseSettings( PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult )
    {
        businessResult = new BusinessResult();
        // A direct cast, so settings of any other type throw InvalidCastException before any SQL
        // runs.
        EquipmentMaintenancePrintingSettings equipmentMaintenancePrintingSettings = (EquipmentMaintenancePrintingSettings)settings;

        using( DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenancePrintingSettings> session = new( connect, businessResult ) )
        {
            String queryCommand = @"UPDATE PV.EquipmentMaintenancePrintingSettings
                                    SET PeriodKindId = @PeriodKindId
                                        ,StartingDate = @StartingDate
                                        ,EndingDate = @EndingDate
                                        ,DisplayCost = @DisplayCost
                                        ,DisplayDepreciation = @DisplayDepreciation
                                    WHERE DomainId = @DomainId
                                    AND DocumentId = @DocumentId";
            // The target row depends on thirdId alone; unlike the load, level is not checked, so a
            // non-empty thirdId always aims at that third party's row.
            if( thirdId.IsNullOrEmpty() )
            {
                queryCommand += " AND ThirdId IS NULL;";
            }
            else
            {
                queryCommand += " AND ThirdId = @ThirdId;";
            }


            using( DataAccessCommand updateCommand = session.CreateSqlCommand( queryCommand ) )
            {
                this.SetCommandParams( updateCommand, equipmentMaintenancePrintingSettings, thirdId, domainId );

                // Update-then-insert: a CommandResult of zero means no row exists yet for this
                // domain, document and third party, so one is inserted with the settings' own
                // SettingsId as Id. Example: the first save for a document inserts, and a second
                // save with the same keys updates and skips the insert.
                if( updateCommand.ExecuteNonQuery().CommandResult == 0 )
                {
                    // When there is no third party, the literal NULL goes into the text instead of
                    // a parameter, which matches SetCommandParams leaving @ThirdId unset in that
                    // case.
                    queryCommand = @"INSERT INTO PV.EquipmentMaintenancePrintingSettings(Id, DomainId, ThirdId, PeriodKindId, DocumentId, StartingDate, EndingDate, DisplayCost, DisplayDepreciation)
                                    VALUES (@Id, @DomainId, " + ( thirdId.IsNullOrEmpty() ? "NULL" : "@ThirdId" ) + @", @PeriodKindId, @DocumentId, @StartingDate, @EndingDate, @DisplayCost, @DisplayDepreciation);";

                    using( DataAccessCommand createCommand = session.CreateSqlCommand( queryCommand ) )
                    {
                        // The parameters are rebuilt on the new command, because the insert also
                        // needs @Id and, for a third party, @ThirdId. When thirdId is null or
                        // empty, @ThirdId is never set here.
                        this.SetCommandParams( createCommand, equipmentMaintenancePrintingSettings, thirdId, domainId );

                        createCommand.ExecuteNonQuery();
                    }
                }
            }

            // Same completion rule as in the load: only a successful businessResult completes the
            // session.
            if( businessResult.IsSuccess )
            {
                session.Complete();
            }
        }
    }

    private void SetCommandParams( DataAccessCommand command, EquipmentMaintenancePrintingSettings equipmentMaintenancePrintingSettings, Guid? thirdId, int domainId )
    {
        command.SetParam( "@DomainId", domainId );
        command.SetParam( "@DocumentId", _documentId );
        command.SetParam( "@StartingDate", equipmentMaintenancePrintingSettings.StartingDate );
        command.SetParam( "@EndingDate", equipmentMaintenancePrintingSettings.EndingDate );
        command.SetParam( "@PeriodKindId", equipmentMaintenancePrintingSettings.PeriodKindId );
        command.SetParam( "@DisplayCost", equipmentMaintenancePrintingSettings.DisplayCost );
        command.SetParam( "@DisplayDepreciation", equipmentMaintenancePrintingSettings.DisplayDepreciation );
        command.SetParam( "@Id", equipmentMaintenancePrintingSettings.SettingsId );
        // Uses the same IsNullOrEmpty test that both statements use to decide whether their text
        // contains @ThirdId.
        if( !thirdId.IsNullOrEmpty() )
        {
            command.SetParam( "@ThirdId", thirdId.Value );
        }
    }


    /// <summary>
    /// Supprime l'ensemble des paramètres chargés en base pour les tiers donnés
    /// </summary>
    /// <param name="thirdIds">Idenfitiants des tiers dont on doit supprimer les paramètres</param>
    /// <param name="connect">Connexion</param>
    /// <param name="businessResult">Liste des éventuels erreurs</param>
    public override void Delete( List<Guid> thirdIds, Connect connect, BusinessResult businessResult )
    {
        // Deleting by third party is left to the inherited DeleteSettings, given this settings
        // type, its exception handler type and the table name.
        base.DeleteSettings<EquipmentMaintenancePrintingSettings, SqlDataExceptionHandlerEquipmentMaintenancePrintingSettings>( thirdIds, "PV.EquipmentMaintenancePrintingSettings", connect, businessResult );
    }

    #endregion DataBase
}
