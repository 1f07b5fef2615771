namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Keys of the client's texts (read through ApplicationResources; the resource files are not in the first commit): each
    /// constant is its key with its dots written as underscores.
    /// </summary>
    public static class ApplicationResourcesPV
    {
        public const string Core_List_Crop_InputCropForm_DateError = "Core.List.Crop.InputCropForm.DateError";

        public const string Core_List_Crop_InputCropForm_VineCuttingsManagement = "Core.List.Crop.InputCropForm.VineCuttingsManagement";

        public const string Core_List_Crop_InputCropForm_Residues = "Core.List.Crop.InputCropForm.Residues";
    }
}
