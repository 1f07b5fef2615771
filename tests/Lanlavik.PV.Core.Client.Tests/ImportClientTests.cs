/*
 * Checks that each recognition view works on its own entity. Setting one view's business id to 0
 * turns that row to NotRecognized. The other row keeps its id and its Recognized state, and it
 * does not enter editing.
 */
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ImportClientTests
{
    [Fact]
    public void JuridicalStatusRecognition_ClearingOneRowsStatus_LeavesTheOtherRowsRecognized()
    {
        var cleared = new JuridicalStatusRecognitionView { Entity = new JuridicalStatusRecognition { BusinessId = 3, State = RecognitionState.Recognized } };
        var other = new JuridicalStatusRecognitionView { Entity = new JuridicalStatusRecognition { BusinessId = 5, State = RecognitionState.Recognized } };

        cleared.BusinessId = 0;

        Assert.Equal(RecognitionState.NotRecognized, cleared.State);
        Assert.Equal(RecognitionState.Recognized, other.State);
        Assert.Equal(5, other.BusinessId);
        Assert.False(other.IsEditing);
    }
}
