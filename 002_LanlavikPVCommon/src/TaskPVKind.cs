namespace Lanlavik.PV.Common
{
    /// <summary>Kinds of PV tasks.</summary>
    public enum TaskPVKind
    {
        None = 0,
        Import = 1,
        Export = 2,
        Synchronization = 3,
        SyncReceive = 4,
        AsynReceive = 5,
        /// <summary>A web task (number chosen: 6 is the import tasks' value, which the import DAL's comment gives).</summary>
        Web = 27,
        WebWorkOrder = 7,
        InstallApplication = 8,
        MAJ = 9,
        LocalDatabaseBeforeExport = 10,
        UpdateFullReferentialFromLANLAVIK = 11,
        UpdateScanReferentialCropVariety = 12,
        Mobility = 13,
        Mobile = 14,
        Year = 15,
        Declarative = 16,
        SYNC = Synchronization,
        /// <summary>The task of a printed document (its visibility keys on it); number chosen.</summary>
        Document = 23,
        // The tasks of the supply and fertilizing synchronisations; numbers chosen.
        DeleteSeedAtCenter = 17,
        SynchronizationProFree = 18,
        SynchronizationProTFI = 19,
        SynchronizationReferentialUpdate = 20,
        SynchronizationSuperUserAwayUser = 21,
        SynchronizationUserAway = 22,
        /// <summary>The task of the treatment tools of a device synchronisation; number chosen.</summary>
        TreatmentTools = 24,
        /// <summary>The collaborative platform's names of the export and import tasks.</summary>
        TaskPVExport = Export,
        TaskPVImport = Import,
        /// <summary>The synchronisation of the actions (its code names it); number chosen.</summary>
        Action = 25,
        /// <summary>The domain's synchronisation with the organisms' server (number chosen).</summary>
        AgroServer = 26,
        /// <summary>The import tasks the import DAL creates (its comment gives the value 6).</summary>
        ingestion = 6,
        DataConsultationReferential = 28,
        DataEcophyto = 29,
        DataExtractUserOrganizationCenters = 30,
        DataPCFDataExchange = 31,
        DataPublication = 32,
        DataSmartSync = 33,
        DataUpdateReferential = 34,
        FileSynchro = 35,
        ImportHistory = 36,
        InputUpload = 37,
        OutputDownload = 38,
        Sync = 39,
        PvTask = 40,
        /// <summary>The publication of the referential (the publication and pre-publication tasks); number chosen.</summary>
        Publication = 41
    }
}
