using Lanlavik.Data;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Base des services de synchro dont les entités passent dans un flux (sérialisées) plutôt qu'en collections : chaque
    /// service dit comment charger et écrire son flux. Un service qui ne fait qu'un des deux sens garde l'autre tel quel :
    /// rien à charger (flux vide), rien d'écrit.
    /// </summary>
    public abstract class SyncStreamingServiceBase : SyncServiceBase
    {
        public virtual LoadDataStreamResult LoadData(LoadDataStreamParameters parameters)
        {
            return new LoadDataStreamResult { Br = new BusinessResult(), Stream = new System.IO.MemoryStream(), HasData = false };
        }

        public virtual UpdateDataStreamResult UpdateData(UpdateDataStreamParameters parameters)
        {
            return new UpdateDataStreamResult { Br = new BusinessResult(), Stream = new System.IO.MemoryStream() };
        }
    }
}
