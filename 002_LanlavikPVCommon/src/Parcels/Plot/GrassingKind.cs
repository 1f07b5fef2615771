namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A grassing kind (PV_System.GrassingKind), known by its id; the aspects read it from its id.</summary>
    public class GrassingKind
    {
        public int Id { get; set; }

        /// <summary>The grassing kind of that id.</summary>
        public static explicit operator GrassingKind(int id)
        {
            return new GrassingKind { Id = id };
        }

        /// <summary>The id of the grassing kind.</summary>
        public static explicit operator int(GrassingKind kind)
        {
            return kind.Id;
        }
    }
}
