namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    /// <summary>The code of a fodder kind (read by name from the fodder kind's code).</summary>
    public enum FodderKindCode
    {
        Fodder,
        FodderPermanentMeadow,
        PermanentMeadow,
        TemporaryMeadow,
        DairyFodder,
        PoorNutrientFodder,
        PersonalFodder,
        PaysageFodder,
        SaleFodder,
        FertilizerBook,
        Soil,
        Firewood
    }
}
