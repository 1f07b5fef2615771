using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.OAD;
using Lanlavik.PV.Engine.Entities;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>
/// The two Mileos diagnoses checked in code rather than by a stored procedure: an unknown weather station blocks the
/// plot's sending, an unknown variety only warns.
/// </summary>
public class MileosDiagnosisTests
{
    [Fact]
    public void The_station_check_blocks_and_the_variety_check_warns()
    {
        var diagnoses = MileosDiagnosisManagerService.GetSpecificDiagnosis();

        Assert.Equal(["MILEO7", "MILEO10"], diagnoses.Select(d => d.Code));
        Assert.Equal(DiagnosisInfoLevel.Blocking, diagnoses[0].DiagnosisInfoLevel);
        Assert.Equal("PlotMileos.StationConstructorCode", diagnoses[0].WarningEntityProperty);
        Assert.Equal(DiagnosisInfoLevel.NonBlocking, diagnoses[1].DiagnosisInfoLevel);
        Assert.Equal("Plot.PlotCrop.VarietyId", diagnoses[1].WarningEntityProperty);
    }
}
