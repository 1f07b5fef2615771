namespace Lanlavik.PV.Common
{
    /// <summary>
    /// How far a deletion goes: a logical one (entities still in use are only marked as deleted or hidden, the others
    /// deleted; the screens delete so, keeping only the referential infos of used entities) or a physical one (every
    /// given entity deleted entirely, as a synchronisation does); the other members narrow a deletion to ids, to a
    /// supply, to the local or tablet data, or to a preview.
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
        IdOnly = 3,
        IdIfUsedInOtherTablesAndDeleteScopeEqualsId = 4,
        Supply = 5,
        Local = 6,
        Tablet = 7,
        Preview = 8,
        RemoveFromChildChildren = 9
    }
}
