using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Text.RegularExpressions;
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
        using var pe = new PEReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Lanlavik.PV.Core.dll")));
        MetadataReader md = pe.GetMetadataReader();
        foreach (MethodDefinitionHandle method in md.MethodDefinitions)
        {
            int rva = md.GetMethodDefinition(method).RelativeVirtualAddress;
            byte[] il = rva == 0 ? [] : pe.GetMethodBody(rva).GetILBytes()!;
            for (int i = 0; i + 10 <= il.Length; i++)
                if (il[i] == 0x72 && il[i + 4] == 0x70 && Called(md, il, i + 5) is "FindResource" or "TryFindResource"
                    || il[i] == 0x72 && il[i + 4] == 0x70 && i >= 5 && Called(md, il, i - 5) == "get_Resources" && Called(md, il, i + 5) == "get_Item")
                    keys.Add(md.GetUserString(MetadataTokens.UserStringHandle(BitConverter.ToInt32(il, i + 1) & 0xFFFFFF)));
        }
        Assert.Contains("IconeTableau", keys);
        // The pages': {StaticResource X} and {DynamicResource X} that the page does not define itself.
        foreach (string page in Directory.EnumerateFiles(Path.Combine(root, "008_LanlavikPVCore/src"), "*.xaml", SearchOption.AllDirectories))
        {
            string xaml = File.ReadAllText(page);
            keys.UnionWith(Keys(xaml, @"\{(?:Static|Dynamic)Resource (\w+)\}").Except(Keys(xaml, "x:Key=\"([^\"]+)\"")));
        }

        Assert.Empty(keys.Except(defined));
    }

    private static HashSet<string> Keys(string text, string pattern) => Regex.Matches(text, pattern).Select(m => m.Groups[1].Value).ToHashSet();

    /// <summary>The name of the method a call or callvirt at the offset calls (null if the IL there is not one).</summary>
    private static string? Called(MetadataReader md, byte[] il, int at)
    {
        if (il[at] != 0x28 && il[at] != 0x6F) return null;
        int token = BitConverter.ToInt32(il, at + 1), row = token & 0xFFFFFF;
        return (token >> 24) switch
        {
            0x0A when row <= md.GetTableRowCount(TableIndex.MemberRef) => md.GetString(md.GetMemberReference(MetadataTokens.MemberReferenceHandle(row)).Name),
            0x06 when row <= md.GetTableRowCount(TableIndex.MethodDef) => md.GetString(md.GetMethodDefinition(MetadataTokens.MethodDefinitionHandle(row)).Name),
            _ => null
        };
    }
}
