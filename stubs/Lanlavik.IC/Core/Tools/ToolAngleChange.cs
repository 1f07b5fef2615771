// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolAngleChange: the angles the map is viewed under, in
// degrees: the tilt (AngleX, kept at 0 while tilting is not allowed) and the rotation around the vertical (AngleZ).
namespace Lanlavik.IC.Core.Tools
{
    public class ToolAngleChange : Tool
    {
        private int _angleX;
        private bool _allowInclinaison = true;

        public int AngleX
        {
            get => _angleX;
            set => _angleX = _allowInclinaison ? value : 0;
        }

        public int AngleZ { get; set; }

        /// <summary>Whether the map may be tilted; forbidding it puts the tilt back to 0.</summary>
        public bool AllowInclinaison
        {
            get => _allowInclinaison;
            set
            {
                _allowInclinaison = value;
                if (!value)
                    _angleX = 0;
            }
        }
    }
}
