namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// The kinds of methanation input of a PER farm (PV.PERMethanation.OFAGMethanationKindId): the liquid and solid
    /// digestate phases and three types of input. The ids are not in the first commit; they are numbered here in the
    /// order the PER loader reads them.
    /// </summary>
    public enum OFAGMethanationKindEnum
    {
        methanationPhase1 = 1,
        methanationPhase2 = 2,
        methanationType1 = 3,
        methanationType2 = 4,
        methanationType3 = 5
    }
}
