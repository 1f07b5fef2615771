namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>A producer organism the Mileos service knows, as its organisms list gives it.</summary>
    public class MileosOrganism
    {
        /// <summary>The organism's name: what a farm's OAD phyto validation chooses and a plot is sent with.</summary>
        public string Name { get; set; }
    }
}
