// tools/probe_deps.py: with every pending file in, the errors of each pending file and the pending files it uses (the
// declarations of the symbols it names; for a type, the part that holds its base list).
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
var rsp = File.ReadAllText(args[0]);
var baseDir = args[1];
// The pending list is made absolute so it compares equal with the tree paths, which are made
// absolute in the same way.
var pending = new HashSet<string>(File.ReadAllLines(args[2]).Select(p => Path.GetFullPath(Path.Combine(baseDir, p))));
var outDir = args[3];
var argv = CSharpCommandLineParser.SplitCommandLineIntoArguments(rsp, false).Skip(1).ToArray();
var cl = CSharpCommandLineParser.Default.Parse(argv, baseDir, "/usr/share/dotnet/sdk/10.0.401/", null);
var trees = cl.SourceFiles.AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f.Path), cl.ParseOptions, Path.GetFullPath(f.Path))).ToList();
var refs = cl.MetadataReferences.Select(r => (MetadataReference)MetadataReference.CreateFromFile(r.Reference, r.Properties)).ToList();
var comp = CSharpCompilation.Create("probe", trees, refs, cl.CompilationOptions);
var errs = new System.Collections.Concurrent.ConcurrentDictionary<string, List<string>>();
var deps = new System.Collections.Concurrent.ConcurrentDictionary<string, HashSet<string>>();
// Declaration errors with no source tree have no file to be keyed under, so they are skipped.
foreach (var d in comp.GetDeclarationDiagnostics()) if (d.Severity == DiagnosticSeverity.Error && d.Location.SourceTree != null)
    errs.GetOrAdd(d.Location.SourceTree.FilePath, _ => new()).Add(d.ToString());
var ptrees = trees.Where(t => pending.Contains(t.FilePath)).ToList();
// Adds to set the pending files, other than self, that declare s; locals, parameters, type
// parameters and namespaces never count.
void AddSym(HashSet<string> set, ISymbol s, string self) {
    if (s == null || s is INamespaceSymbol || s is ILocalSymbol || s is IParameterSymbol || s is ITypeParameterSymbol) return;
    // An extension method called in reduced form is traced to its static declaration.
    if (s is IMethodSymbol m && m.ReducedFrom != null) s = m.ReducedFrom;
    // OriginalDefinition turns a constructed generic such as List<T> into its definition, so the
    // declaring file is found.
    s = s.OriginalDefinition;
    IEnumerable<SyntaxReference> r = s.DeclaringSyntaxReferences;
    if (s is INamedTypeSymbol nt) {
        // a type counts on the part(s) that give it its base list / a first declaration
        bool anyNonPending = r.Any(x => !pending.Contains(x.SyntaxTree.FilePath));
        // A type with any part outside the pending set adds no dependency at all.
        if (anyNonPending) return;
        var withBase = r.Where(x => x.GetSyntax() is TypeDeclarationSyntax td && td.BaseList != null).ToList();
        if (withBase.Count == 0) withBase = r.Take(1).ToList();
        foreach (var x in withBase) if (x.SyntaxTree.FilePath != self) set.Add(x.SyntaxTree.FilePath);
        return;
    }
    // Members count once for every pending file that declares a part of them.
    foreach (var x in r) if (x.SyntaxTree.FilePath != self && pending.Contains(x.SyntaxTree.FilePath)) set.Add(x.SyntaxTree.FilePath);
}
Parallel.ForEach(ptrees, new ParallelOptions { MaxDegreeOfParallelism = 3 }, t => {
    var model = comp.GetSemanticModel(t);
    foreach (var d in model.GetDiagnostics()) if (d.Severity == DiagnosticSeverity.Error)
        errs.GetOrAdd(t.FilePath, _ => new()).Add(d.ToString());
    var set = new HashSet<string>();
    foreach (var n in t.GetRoot().DescendantNodes()) {
        // Candidate symbols keep a name that failed to bind, as ambiguous or inaccessible, still
        // tied to its possible declarations.
        if (n is SimpleNameSyntax || n is ObjectCreationExpressionSyntax || n is ImplicitObjectCreationExpressionSyntax) {
            var si = model.GetSymbolInfo(n);
            AddSym(set, si.Symbol, t.FilePath);
            foreach (var c in si.CandidateSymbols) AddSym(set, c, t.FilePath);
        }
        // A declared type also depends on its base type, on its interfaces and on another pending
        // part that holds its base list.
        if (n is BaseTypeDeclarationSyntax td) {
            var ds = model.GetDeclaredSymbol(td) as INamedTypeSymbol;
            if (ds != null) {
                // the parts of a partial type hold each other's members up: depend on the part with the base list
                foreach (var x in ds.DeclaringSyntaxReferences) {
                    var p = x.GetSyntax() as TypeDeclarationSyntax;
                    if (p != null && p.BaseList != null && x.SyntaxTree.FilePath != t.FilePath && pending.Contains(x.SyntaxTree.FilePath)) set.Add(x.SyntaxTree.FilePath);
                }
                if (ds.BaseType != null) AddSym(set, ds.BaseType, t.FilePath);
                foreach (var i in ds.Interfaces) AddSym(set, i, t.FilePath);
            }
        }
    }
    // A file never lists itself, even if a symbol reached it through a path that was not filtered.
    set.Remove(t.FilePath);
    deps[t.FilePath] = set;
});
Directory.CreateDirectory(outDir);
// Each line is a pending file, a tab, and one file it uses.
using (var w = new StreamWriter(Path.Combine(outDir, "deps.tsv")))
    foreach (var kv in deps) foreach (var d in kv.Value) w.WriteLine(kv.Key + "\t" + d);
// Errors are deduplicated per file, since semantic-model diagnostics repeat the declaration errors
// gathered above.
using (var w = new StreamWriter(Path.Combine(outDir, "errors.tsv")))
    foreach (var kv in errs) foreach (var e in kv.Value.Distinct()) w.WriteLine(kv.Key + "\t" + e);
