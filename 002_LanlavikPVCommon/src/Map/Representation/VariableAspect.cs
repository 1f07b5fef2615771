
namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>The aspect of a value of a theme variable (PV.Variable_Aspect).</summary>
    public class VariableAspect
    {
        public System.Guid VariableId { get; set; }

        /// <summary>How the objects of this value are drawn.</summary>
        public Aspect Aspect { get; set; }
    }
}
