using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Engine.Contracts
{
    /// <summary>The back-office service of the fertilizing engine's formulas (BOFertiService): compiling them and
    /// reading what the methods rest on.</summary>
    public interface IBOFertiService
    {
        BusinessResult CompileFormulaText(string formulaText);

        void CompileFormulas(out BusinessResult businessResult, out int formulaCount, out int compiledFormulaCount);

        void CheckCompile(string methodCode, out int formulaCount, out int compiledFormulaCount, out List<string> tableNodes, out List<string> variableNodes);

        BusinessResult<List<string>> GetFertiCropWithoutMethod();

        BusinessResult<List<KeyValuePair<string, int>>[]> GetInjectedDataNumber();

        BusinessResult<List<string>[]> GetInjectedData(string methodCode);
    }
}
