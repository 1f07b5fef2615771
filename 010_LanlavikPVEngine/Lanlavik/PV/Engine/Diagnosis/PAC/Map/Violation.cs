namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    /// <summary>
    /// A geometry rule broken by one plot or one islet, as found by the <see cref="Diagnostician"/>. A violation hands
    /// itself to the islet or the plot visitor of the dispatcher (double dispatch).
    /// </summary>
    public abstract class Violation
    {
        public abstract void Accept(ViolationDispatcher dispatcher);
    }
}
