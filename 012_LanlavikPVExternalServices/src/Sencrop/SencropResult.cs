/*
 * Carries one settable string, Result, with no defaults or checks.
 */
namespace Lanlavik.PV.ExternalServices.Sencrop;

public class SencropResult
{
    public string Result { get; set; }
}
