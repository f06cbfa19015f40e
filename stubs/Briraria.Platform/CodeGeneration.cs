// Stand-in for the platform's code generation: reads the mapping files, writes C# and compiles it with Roslyn.
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Xml.Linq;
using Briraria.Platform.GraphQL.Services.Queries;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.CodeGeneration
{
    /// <summary>One source of an assembly: a mapping file, or another file an extension context brings.</summary>
    public class FileOptions
    {
        public string Path { get; set; }
    }

    public class AssemblyOptions
    {
        public string Path { get; set; }

        public string AssemblyName { get; set; }

        public string GenerationType { get; set; }

        public string ContextName { get; set; }

        public string InputFolder { get; set; }

        public List<FileOptions> Sources { get; set; } = new();

        public List<string> ReferenceTypeNames { get; set; } = new();
    }

    public class GenerationOptions
    {
        public string OutputFolder { get; set; }

        public bool EmitCompilerGeneratedFiles { get; set; }
    }

    /// <summary>A class element of a mapping file: the entity class, its interface and its key.</summary>
    public record MappedClass(string Namespace, string Name, string Interface, string Key)
    {
        public string FullName => $"{Namespace}.{Name}";

        /// <summary>Reads the class elements of the hbm.xml files among the paths; other files are skipped.</summary>
        public static List<MappedClass> Read(IEnumerable<string> paths)
        {
            var result = new List<MappedClass>();
            foreach (var path in paths.Where(p => p.EndsWith(".hbm.xml", StringComparison.OrdinalIgnoreCase)))
            {
                var root = XDocument.Load(path).Root;
                var ns = (string)root.Attribute("namespace");
                foreach (var element in root.Elements().Where(e => e.Name.LocalName == "class"))
                {
                    var id = element.Elements().First(e => e.Name.LocalName == "id");
                    result.Add(new MappedClass(ns, (string)element.Attribute("name"), (string)element.Attribute("interface"), (string)id.Attribute("name")));
                }
            }

            return result;
        }
    }

    /// <summary>What a generator sees: the options, the mapped classes and their CLR types.</summary>
    public class GenerationContext
    {
        public AssemblyOptions Assembly { get; init; }

        public IReadOnlyList<(MappedClass Mapping, Type Entity, Type Interface)> Classes { get; init; }
    }

    public interface IModelGenerator
    {
        /// <summary>Returns the generated files, each as a name and its C# text.</summary>
        IEnumerable<(string Name, string Code)> Generate(GenerationContext context);
    }

    /// <summary>Loads a compiled assembly from its file.</summary>
    public class FileAssemblyProvider
    {
        private readonly ILogger<FileAssemblyProvider> _logger;
        private readonly bool _isolated;
        private readonly bool _collectible;
        private readonly bool _loadSymbols;

        /// <param name="isolated">Load into a load context of its own rather than the default one.</param>
        /// <param name="collectible">Whether that own context may be unloaded.</param>
        /// <param name="loadSymbols">Whether to load the .pdb beside the assembly.</param>
        public FileAssemblyProvider(ILogger<FileAssemblyProvider> logger, bool isolated, bool collectible, bool loadSymbols)
        {
            _logger = logger;
            _isolated = isolated;
            _collectible = collectible;
            _loadSymbols = loadSymbols;
        }

        public Assembly Load(string path)
        {
            _logger.LogInformation("Loading {Path}", path);
            var context = _isolated ? new AssemblyLoadContext(Path.GetFileNameWithoutExtension(path), _collectible) : AssemblyLoadContext.Default;
            var pdb = Path.ChangeExtension(path, ".pdb");
            using var stream = new MemoryStream(File.ReadAllBytes(path));
            using var symbols = _loadSymbols && File.Exists(pdb) ? new MemoryStream(File.ReadAllBytes(pdb)) : null;
            var assembly = context.LoadFromStream(stream, symbols);
            var name = assembly.GetName().Name;
            // Type.GetType("..., AssemblyName") binds by name: point the default context at the loaded one.
            AssemblyLoadContext.Default.Resolving += (_, n) => n.Name == name ? assembly : null;
            return assembly;
        }
    }

    public class SourceGeneratorsRunner
    {
        private readonly ILogger<SourceGeneratorsRunner> _logger;

        public SourceGeneratorsRunner(ILogger<SourceGeneratorsRunner> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Resolves the sources against the input folder, runs the generators over the mapped classes,
        /// compiles their output into the output folder and loads it.
        /// </summary>
        public Assembly RunGeneratorsAndCompileAssembly(IEnumerable<IModelGenerator> generators, IEnumerable<string> references, AssemblyOptions assemblyOptions, GenerationOptions generationOptions, FileAssemblyProvider assemblyProvider)
        {
            foreach (var source in assemblyOptions.Sources)
            {
                source.Path = Path.Combine(assemblyOptions.InputFolder, source.Path);
            }

            var referenceAssemblies = assemblyOptions.ReferenceTypeNames
                .Select(n => Type.GetType(n, true).Assembly)
                .Distinct()
                .ToList();
            var classes = MappedClass.Read(assemblyOptions.Sources.Select(s => s.Path))
                .Select(m =>
                {
                    var entity = referenceAssemblies.Select(a => a.GetType(m.FullName)).FirstOrDefault(t => t != null)
                                 ?? throw new InvalidOperationException($"Class {m.FullName} of the mapping is not in the referenced assemblies.");
                    return (m, entity, entity.GetInterface(m.Interface) ?? throw new InvalidOperationException($"{m.Name} does not implement {m.Interface}."));
                })
                .ToList();

            var context = new GenerationContext { Assembly = assemblyOptions, Classes = classes };
            var files = generators.SelectMany(g => g.Generate(context)).ToList();

            // The framework's own assemblies, those passed in, and those of the reference types.
            var trusted = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator);
            var referencePaths = trusted.Concat(references).Concat(referenceAssemblies.Select(a => a.Location))
                .Where(p => !string.IsNullOrEmpty(p))
                .Distinct(StringComparer.Ordinal)
                .Select(p => MetadataReference.CreateFromFile(p));

            var compilation = CSharpCompilation.Create(
                assemblyOptions.AssemblyName,
                files.Select(f => CSharpSyntaxTree.ParseText(f.Code, path: f.Name, encoding: Encoding.UTF8)),
                referencePaths,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Disable));

            Directory.CreateDirectory(generationOptions.OutputFolder);
            var output = Path.Combine(generationOptions.OutputFolder, assemblyOptions.Path);
            if (generationOptions.EmitCompilerGeneratedFiles)
            {
                var folder = Path.Combine(generationOptions.OutputFolder, assemblyOptions.AssemblyName);
                Directory.CreateDirectory(folder);
                foreach (var file in files)
                {
                    File.WriteAllText(Path.Combine(folder, file.Name), file.Code);
                }
            }

            using var image = new MemoryStream();
            var result = compilation.Emit(image);
            if (!result.Success)
            {
                var errors = string.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error));
                throw new InvalidOperationException($"Compilation of {assemblyOptions.AssemblyName} failed:{Environment.NewLine}{errors}");
            }

            // Written beside and moved over, so that a file another process has loaded is not overwritten in place.
            var temporary = output + "." + Guid.NewGuid().ToString("N");
            File.WriteAllBytes(temporary, image.ToArray());
            File.Move(temporary, output, true);
            _logger.LogInformation("Compiled {Count} generated files into {Output}", files.Count, output);

            return assemblyProvider.Load(output);
        }
    }
}

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    /// <summary>
    /// Writes a resolver class per mapped class (its key, its blob members) and DefaultBusinessBlobApi,
    /// which reads and writes those blobs through the data context.
    /// </summary>
    public class ResolversGenerator : IModelGenerator
    {
        public IEnumerable<(string Name, string Code)> Generate(GenerationContext context)
        {
            var ns = context.Assembly.ContextName[..context.Assembly.ContextName.LastIndexOf('.')];
            var names = new List<string>();
            foreach (var (mapping, entity, iface) in context.Classes)
            {
                var code = new StringBuilder();
                code.AppendLine($"namespace {ns}");
                code.AppendLine("{");
                code.AppendLine($"    public sealed class {mapping.Name}Resolver : global::{typeof(EntityResolver<,>).Namespace}.EntityResolver<global::{iface.FullName}, global::{entity.FullName}>");
                code.AppendLine("    {");
                code.AppendLine($"        public {mapping.Name}Resolver() : base(\"{mapping.Name}\", \"{mapping.Key}\")");
                code.AppendLine("        {");
                foreach (var property in iface.GetProperties())
                {
                    if (property.PropertyType == typeof(byte[]))
                    {
                        code.AppendLine($"            Blob(\"{property.Name}\", null, e => e.{property.Name}, (e, v) => e.{property.Name} = v);");
                    }
                    else
                    {
                        // A child entity that holds the blob: read through the navigation, made on first write.
                        var child = context.Classes.FirstOrDefault(c => c.Interface == property.PropertyType);
                        var blob = child.Interface?.GetProperties().FirstOrDefault(p => p.PropertyType == typeof(byte[]));
                        if (blob != null)
                        {
                            var navigation = entity.GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                            code.AppendLine($"            Blob(\"{property.Name}\", \"{property.Name}\", e => e.{property.Name}?.{blob.Name}, (e, v) => (e.{property.Name} ??= new global::{navigation.PropertyType.FullName}()).{blob.Name} = v);");
                        }
                    }
                }

                code.AppendLine("        }");
                code.AppendLine("    }");
                code.AppendLine("}");
                names.Add($"{mapping.Name}Resolver");
                yield return ($"{mapping.Name}Resolver.g.cs", code.ToString());
            }

            yield return ("DefaultBusinessBlobApi.g.cs", $@"namespace {ns}
{{
    public sealed class DefaultBusinessBlobApi : global::Briraria.Platform.Storage.Blob.BusinessBlobApi
    {{
        public DefaultBusinessBlobApi(global::{context.Assembly.ContextName} context) : base(context, Resolvers)
        {{
        }}

        public static readonly global::Briraria.Platform.GraphQL.Services.Queries.BaseQuery[] Resolvers =
        {{
            {string.Join(",\n            ", names.Select(n => $"new {n}()"))}
        }};
    }}
}}
");
        }
    }
}
