namespace Lanlavik.PV.Common.Sync
{
    /// <summary>Where the sync server of a synchronisation is deployed: on the local network (a stand-alone or local
    /// installation) or reached online (numbers chosen; the synchronisations the initialisation duplicates are of kind 1).</summary>
    public enum DeploymentKind
    {
        None = 0,
        Online = 1,
        Local = 2
    }
}
