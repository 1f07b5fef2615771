using Lanlavik.Data;
using Lanlavik.PV.Engine.Diagnosis;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto;

/// <summary>
/// Factory pour créer les générateurs de diagnostic de ravageurs
/// </summary>
public static class PhytoDiagnosisBusinessResultGeneratorFactory
{
    /// <summary>
    /// Crée un générateur de diagnostic de ravageur en fonction du contexte
    /// </summary>
    /// <param name="context">Contexte de diagnostic</param>
    /// <param name="br">Business result du diagnostic de ravageur</param>
    /// <returns>Générateur de ravageur</returns>
    public static PhytoDiagnosisBusinessResultGeneratorBase Create(DiagnosisContext context, BusinessResult br)
    {
        // Each call returns a new generator wrapping the given business result. Any context other
        // than Input, PrintingDiagnosis or MethodsSummary returns null rather than throwing, so
        // callers must check for null before using the generator.
        return context switch
        {
            DiagnosisContext.Input => new InputPhytoDiagnosisBusinessResultGenerator(br),
            DiagnosisContext.PrintingDiagnosis => new PrintingDiagnosisPhytoBusinessResultGenerator(br),
            DiagnosisContext.MethodsSummary => new DiagnosisPhytoDiagnosisBusinessResultGenerator(br),
            _ => null
        };
    }
}
