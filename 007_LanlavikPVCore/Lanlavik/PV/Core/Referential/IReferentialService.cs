using Lanlavik.Data;

namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Contrat du service du référentiel : chargement et publication
    /// </summary>
    public interface IReferentialService
    {
        BusinessResult<Common.Referential.Referential> LoadReferential();

        void UpdateReferential(Common.Referential.Referential referential, out BusinessResult businessResult);
    }
}
