/*
 * Checks that every resource key the client asks for is defined in PVResources.xaml. The keys used
 * in code come from the IL of Lanlavik.PV.Core.dll, read with Mono.Cecil: string literals passed
 * to FindResource, TryFindResource or Application.Resources[...]. The keys used in pages come from
 * StaticResource and DynamicResource references in the XAML files that the page does not define
 * itself.
 */
using System.Text.RegularExpressions;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ClientResourcesTests
{
    [Fact]
    public void EveryKeyTheClientLooksUp_IsInTheDictionaryTheStartLoads()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Lanlavik.PV.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        var defined = Keys(File.ReadAllText(Path.Combine(root, "008_LanlavikPVCore/src/Themes/PVResources.xaml")), "x:Key=\"([^\"]+)\"");

        // The code's: the string loaded right before FindResource, TryFindResource or Application.Resources[...].
        var keys = new HashSet<string>();
        ModuleDefinition core = ModuleDefinition.ReadModule(Path.Combine(AppContext.BaseDirectory, "Lanlavik.PV.Core.dll"));
        // Every ldstr in every method body is tested against its neighbouring instructions. Only a
        // literal directly next to the call is found. A key built at runtime or held in a variable
        // is missed.
        foreach (Instruction ldstr in core.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody)
                     .SelectMany(m => m.Body.Instructions).Where(i => i.OpCode == OpCodes.Ldstr))
            if (Called(ldstr.Next) is "FindResource" or "TryFindResource"
                || Called(ldstr.Previous) == "get_Resources" && Called(ldstr.Next) == "get_Item")
                keys.Add((string)ldstr.Operand);
        // One known key must be found. Without it a scan that matched nothing would make the final
        // check pass with nothing checked.
        Assert.Contains("IconeTableau", keys);
        // The pages': {StaticResource X} and {DynamicResource X} that the page does not define itself.
        foreach (string page in Directory.EnumerateFiles(Path.Combine(root, "008_LanlavikPVCore/src"), "*.xaml", SearchOption.AllDirectories))
        {
            string xaml = File.ReadAllText(page);
            // Keys defined in the page's own x:Key are removed. The pattern \w+ only catches keys
            // made of word characters.
            keys.UnionWith(Keys(xaml, @"\{(?:Static|Dynamic)Resource (\w+)\}").Except(Keys(xaml, "x:Key=\"([^\"]+)\"")));
        }

        // The failure lists each key used but not defined in the dictionary.
        Assert.Empty(keys.Except(defined));
    }

    private static HashSet<string> Keys(string text, string pattern) => Regex.Matches(text, pattern).Select(m => m.Groups[1].Value).ToHashSet();

    /// <summary>The name of the method the instruction calls (null if it is not a call).</summary>
    private static string? Called(Instruction? instruction) =>
        instruction?.OpCode == OpCodes.Call || instruction?.OpCode == OpCodes.Callvirt ? ((MethodReference)instruction.Operand).Name : null;
}
