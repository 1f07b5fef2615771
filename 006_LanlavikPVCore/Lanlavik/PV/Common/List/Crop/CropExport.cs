using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Exports of a crop: per meadow destination and per residue handling.</summary>
    public class CropExport
    {
        public List<MeadowExport> MeadowExports { get; set; }

        public List<Residues> Residues { get; set; }
    }
}
