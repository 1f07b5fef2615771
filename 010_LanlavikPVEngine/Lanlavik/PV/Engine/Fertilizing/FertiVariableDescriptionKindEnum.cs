namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>Kinds of the descriptions of a fertilizing variable (PV_System.FertiVariableDescription.FertiVariableDescriptionKindId):
    /// the engine leaves out the organic descriptions when it looks a variable up by its code.</summary>
    public enum FertiVariableDescriptionKindEnum
    {
        Undefined = 0,
        Standard = 1,
        Organic = 2,
    }
}
