namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>PC-format concepts a synchronisation exchanges with a device (each, through <see cref="SyncPCFormatDescriptionAttribute"/>, the sync concept it stands for and the node it is written in); the members the code names.</summary>
    public enum SyncPCFormatConcept
    {
        Undefined,
        BookmarkMapEntityToSync,
        BookmarkMapFilterEntityToSync,
        FarmingUnitId,
        FarmingUnitPlan,
        FcConsValuesForStage,
        InformationItem,
        ParameterDecisionThresholdPictureEntityToSync,
        ParameterDecisionThresholdValueSetEntityToSync,
        ParameterDecisionThresholdValueSetPictureEntityToSync,
        ParameterDecisionThresholdValueSetThresholdValueEntityToSync,
        ParameterDecisionThresholdValueSetThresholdValueSituationEntityToSync,
        ParameterReferenceDataValueEntityToSync,
        ParameterReferenceDataValueEvolutionParameterEntityToSync,
        ParameterReferenceDataValueEvolutionSettingEntityToSync,
        ParameterReferenceDataValueEvolutionThresholdEntityToSync,
        ParameterReferenceDataValueEvolutionThresholdSituationEntityToSync,
        ParameterReferenceDataValueMeasureSettingEntityToSync,
        ParameterReferenceDataValueMeasureThresholdEntityToSync,
        PlotPlan,
        ScriptActions,
        SectorId,
        SpecificClimateChart,
        StandardClimateChart,
        SupportBarCode,
        WeatherDictionaryDetailsEntityToSync,
        WeatherRainSettingsEntityToSync,
        WindSectorId
    }
}
