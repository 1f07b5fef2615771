namespace Lanlavik.PV.Core.Karnott
{
    /// <summary>Mode of the Karnott account form: the sign-in of the farm group's account, or the sending or receiving of data.</summary>
    public enum KarnottUserFormMode
    {
        Connection = 0,

        SendData = 1,

        ReceiveData = 2
    }
}
