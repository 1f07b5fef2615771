using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using PlotEntity = Lanlavik.PV.Common.Parcels.Plot.Plot;
using Xunit;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>Jobs of 007's Parcels, Action, Analysis, Advice, Harvest, RSH, Prophyl and Characteristic folders.</summary>
public class ParcelsActionAnalysisTests
{
    [Fact]
    public void Plot_foreign_key_goes_to_the_field_of_the_plot_or_to_the_result()
    {
        var handler = new SqlDataExceptionHandlerPlot();
        var plot = new PlotEntity { PlotCrop = new PlotCrop(), PlotDescription = new PlotDescription() };
        var crop = new SqlBusinessViolation { ConstraintName = DatabaseConstraint.Plot.FK_Plot_Crop_CropId };

        var onPlot = new BusinessResult();
        handler.ForeignKeyAnalysis(crop, plot, onPlot);
        var cropId = onPlot.EntitiesRef[plot].PropertiesRef["PlotCrop"].EntityChildRef[plot.PlotCrop].PropertiesRef["CropId"];
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(cropId.Violations).ErrorKind);
        Assert.Empty(onPlot.Violations);

        var withoutPlot = new BusinessResult();
        handler.ForeignKeyAnalysis(crop, null, withoutPlot);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutPlot.Violations).ErrorKind);
    }

    [Fact]
    public void Plot_foreign_key_of_the_associated_declaration_is_on_the_result_and_an_unknown_one_adds_nothing()
    {
        var handler = new SqlDataExceptionHandlerPlot();
        var plot = new PlotEntity { PlotCrop = new PlotCrop(), PlotDescription = new PlotDescription() };

        var associated = new BusinessResult();
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = DatabaseConstraint.PlotPAC.FK_PlotPAC_Plot_AssociatedSpecificationPlotPACId }, plot, associated);
        Assert.Single(associated.Violations);

        var unknown = new BusinessResult();
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Unknown" }, plot, unknown);
        Assert.True(unknown.IsSuccess);
        Assert.Empty(unknown.Violations);
    }
}
