// tools/probe_all.py: prints every error of a compilation (declarations and method bodies) from a csc command line.
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
// The arguments are a response file holding a csc command line, the base directory its relative
// paths resolve against, and then optional substrings that restrict which file paths are reported.
var rsp = File.ReadAllText(args[0]);
var baseDir = args[1];
var filters = args.Skip(2).ToArray();
var argv = CSharpCommandLineParser.SplitCommandLineIntoArguments(rsp, false).Skip(1).ToArray();
var cl = CSharpCommandLineParser.Default.Parse(argv, baseDir, "/usr/share/dotnet/sdk/10.0.401/", null);
var trees = cl.SourceFiles.AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f.Path), cl.ParseOptions, f.Path)).ToList();
var refs = cl.MetadataReferences.Select(r => (MetadataReference)MetadataReference.CreateFromFile(r.Reference, r.Properties)).ToList();
var comp = CSharpCompilation.Create("probe", trees, refs, cl.CompilationOptions);
var models = trees.Where(t => filters.Length == 0 || filters.Any(f => t.FilePath.Contains(f))).ToList();
var all = new System.Collections.Concurrent.ConcurrentBag<string>();
foreach (var d in comp.GetDeclarationDiagnostics()) if (d.Severity == DiagnosticSeverity.Error) all.Add(d.ToString());
// Body errors come from one semantic model per selected tree; those diagnostics also repeat the
// tree's declaration errors, which Distinct folds together below.
Parallel.ForEach(models, new ParallelOptions { MaxDegreeOfParallelism = 2 }, t => {
    foreach (var d in comp.GetSemanticModel(t).GetDiagnostics()) if (d.Severity == DiagnosticSeverity.Error) all.Add(d.ToString());
});
// Sorting gives a stable order despite the parallel bag, and filtering the text again drops
// declaration errors of unselected files.
foreach (var s in all.Distinct().OrderBy(x => x)) if (filters.Length == 0 || filters.Any(f => s.Contains(f))) Console.WriteLine(s);
