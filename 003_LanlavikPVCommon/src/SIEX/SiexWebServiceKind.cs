namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>The SIEX web services of a community (PV_System.SIEXWebServiceKind, by id).</summary>
    public enum SiexWebServiceKind
    {
        CUE = 1,
        CheckState = 2,
        ImportREA = 3,
        Deposit = 4,
        Notify = 5
    }
}
