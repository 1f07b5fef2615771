using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ScreenMenuTests
{
    /// <summary>
    /// Each screen of the client (a UIForm of Lanlavik.PV.Core) is opened by something, read from the compiled code: code outside it names it or its proxy (a `new`, a
    /// call, a typeof, the field of a page holding it), the start's menu (ScreenMenu) included, or a screen is built on it.
    /// A screen and its proxy (XFormProxy, beside XForm) are one: what either names of the other opens neither.
    /// </summary>
    [Fact]
    public void EachScreenIsOpenedBySomething()
    {
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(AppContext.BaseDirectory);
        var reading = new ReaderParameters { AssemblyResolver = resolver };
        ModuleDefinition core = ModuleDefinition.ReadModule(Path.Combine(AppContext.BaseDirectory, "Lanlavik.PV.Core.dll"), reading);
        ModuleDefinition start = ModuleDefinition.ReadModule(Path.Combine(AppContext.BaseDirectory, "Lanlavik.PV.Client.dll"), reading);

        var opened = new HashSet<string>();
        foreach (TypeDefinition type in core.GetTypes().Concat(start.GetTypes()))
        {
            if (type.BaseType != null)
                opened.Add(type.BaseType.GetElementType().FullName);
            foreach (Instruction instruction in type.Methods.Where(m => m.HasBody).SelectMany(m => m.Body.Instructions))
            {
                if (instruction.Operand is MemberReference member)
                    Named(member is TypeReference named ? named : member.DeclaringType, Owner(type), opened);
                if (instruction.Operand is GenericInstanceMethod method)
                    method.GenericArguments.ToList().ForEach(argument => Named(argument, Owner(type), opened));
            }
        }

        string[] screens = core.GetTypes()
            .Where(t => IsScreen(t) && !t.IsAbstract)
            .Select(t => t.FullName).ToArray();
        string[] unopened = screens.Where(screen => !opened.Contains(screen)).ToArray();
        Assert.Empty(unopened);
    }

    private static void Named(TypeReference type, string by, HashSet<string> opened)
    {
        if (type is GenericInstanceType generic)
            generic.GenericArguments.ToList().ForEach(argument => Named(argument, by, opened));
        if (type != null && Owner(type.GetElementType()) != by)
            opened.Add(Owner(type.GetElementType()));
    }

    private static string Owner(TypeReference type)
    {
        while (type.DeclaringType != null)
            type = type.DeclaringType;
        return type.FullName.EndsWith("FormProxy") ? type.FullName[..^"Proxy".Length] : type.FullName;
    }

    private static bool IsScreen(TypeDefinition type)
    {
        TypeReference baseType = type.BaseType;
        return baseType != null && (baseType.FullName == "Lanlavik.Progiciel.Windows.UIForm"
            || (!baseType.FullName.StartsWith("System.") && IsScreen(baseType.Resolve())));
    }
}
