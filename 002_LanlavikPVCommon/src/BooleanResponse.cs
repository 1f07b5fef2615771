namespace Lanlavik.PV.Common
{
    /// <summary>A yes/no answer stored as a number (0 no, 1 yes), as the plot's water point inclusion is; no answer is a
    /// null value.</summary>
    public enum BooleanResponse
    {
        No = 0,
        Yes = 1,
    }
}
