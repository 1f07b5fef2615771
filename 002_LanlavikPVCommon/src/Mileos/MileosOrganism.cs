namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>An organism (disease) the Mileos service models, as its organisms list gives it.</summary>
    public class MileosOrganism
    {
    }
}
