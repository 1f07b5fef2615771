/*
 * Checks that when LoadPrintingConfig answers null, GetPrinterSettingsStream returns an empty
 * stream after exactly one call to the service, leaving the printer choice to the default.
 */
using Lanlavik.PV.Core.Printing;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class PrintingModuleClientTests
{
    [Fact]
    public void PrinterSettingsStream_WhenThePrintingConfigServiceGivesNoResponse_IsEmptySoTheDefaultPrinterIsTaken()
    {
        var (printing, printingFake) = ServiceFake<IInputPrintingService>.Create();
        printingFake.Answer(nameof(IInputPrintingService.LoadPrintingConfig), args => null);
        ServiceProvider.Instance.Register(printing);

        using MemoryStream printerSettings = PrinterSettingsInitializer.GetPrinterSettingsStream();

        Assert.Equal(0, printerSettings.Length);
        Assert.Equal(1, printingFake.Calls[nameof(IInputPrintingService.LoadPrintingConfig)]);
    }
}
