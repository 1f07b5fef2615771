namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// The import columns (variable codes, as <see cref="RecognitionBase.COLUMN_CROP_CODEOFAG"/>) that switch the
    /// recognition to another way of matching: the OFAG crop code (the crops are recognised by the OFAG code service)
    /// and the map object (the plots are matched by their geometry). A key is compared by its name.
    /// </summary>
    public enum RecognitionColumnKeyBE
    {
        VAR_CROP_CODEOFAG = 1,
        VAR_MAPOBJECT = 2
    }
}
