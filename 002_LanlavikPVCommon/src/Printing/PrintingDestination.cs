namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Where the documents of a group printing go (PV.GroupPrintingSettings.PrintingDestinationId; the ids are chosen).</summary>
    public enum PrintingDestination
    {
        Local = 1,

        SFTP = 2,

        FileSystem = 3,

        ModalPreview = 4
    }
}
