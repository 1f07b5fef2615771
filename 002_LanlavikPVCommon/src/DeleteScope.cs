namespace Lanlavik.PV.Common
{
    /// <summary>
    /// How far a deletion goes: a logical one (entities still in use are only marked as deleted or hidden and reported
    /// as in use, the others deleted; the screens and the labour and partner syncs delete so, keeping only the
    /// referential infos of used entities) or a physical one (every given entity deleted entirely); the farm labour
    /// and partner DALs read them under their own names. Supply and tablet deletes take no usage check.
    /// </summary>
    public enum DeleteScope
    {
        Logical = 1,
        MarkedAsDeleted = Logical,
        ReferentialInfosOnly = Logical,
        Physical = 2,
        EntireDeletion = Physical,
        Entirety = Physical,
        Complete = Physical,
        All = Physical,
        IdOnly = Physical,
        IdIfUsedInOtherTablesAndDeleteScopeEqualsId = Logical,
        Supply = 5,
        Local = Logical,
        Tablet = 7,
        Preview = Logical,
        RemoveFromChildChildren = Logical
    }
}
