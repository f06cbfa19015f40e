/*
 * Generates and compiles the GraphQL resolvers assembly at runtime from XML mapping sources.
 * GenerateGraphQL builds one source list from four inputs: a fixed set of mapping files,
 * caller-supplied external mappings, an optional file in the dynamic metadata folder and the
 * sources of each extension database context. Along the way it collects assembly-qualified
 * reference type names. It then hands the single assembly description to the source generator
 * runner, which runs the resolvers generator and compiles into the output folder against a fixed
 * list of referenced assembly locations. The returned options carry the assembly name and full
 * source list that the caller uses for later registration.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Module;
using Briraria.Delo.Platform.Storage.Module.Helpers;
using Briraria.Platform.CodeGeneration;
using Briraria.Platform.CodeGeneration.GraphQL;
using Briraria.Platform.Storage;
using GraphQL.DataLoader;
using Microsoft.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briraria.Platform.Storage.Blob.Web;
using Briraria.Platform.Common;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briraria.Delo.Platform.Storage;
using Oracle.ManagedDataAccess.Types;
using System.Security.Claims;
using NpgsqlTypes;
using FileOptions = Briraria.Platform.CodeGeneration.FileOptions;

namespace Briraria.Delo.GraphQL.Module.Helpers;

public static class CodeGenerationHelper
{
    /// <summary>
    /// metaInfo may be null and externalTypeMappings may be null or empty; moduleDir supplies the
    /// metadata input folder, dynamicAssemblyPath the output folder.
    /// </summary>
    public static AssemblyOptions GenerateGraphQL(Dictionary<string, ExtensionDbContextInfo>? metaInfo, string moduleDir, string dynamicAssemblyPath, string dynamicMetadataPath, bool emitCompilerGeneratedFiles, ILoggerFactory loggerFactory, IEnumerable<string>? externalTypeMappings = null)
    {
        // The built-in mapping files come first in the source list, ahead of anything appended
        // below.
        var sources = new List<FileOptions>()
        {
            new FileOptions() { Path = "CustomApiObjects.hbm.xml"},
            new FileOptions() { Path = "Document.hbm.xml"},
            new FileOptions() { Path = "Enums.hbm.xml"},
            new FileOptions() { Path = "GeneralObjects.hbm.xml"},
            new FileOptions() { Path = "Mrevt.hbm.xml"},
            new FileOptions() { Path = "Project.hbm.xml"},
            new FileOptions() { Path = "Resolution.hbm.xml"},
            new FileOptions() { Path = "User.hbm.xml"},
            new FileOptions() { Path = "Views.hbm.xml"},
            new FileOptions() { Path = "Dossier.hbm.xml"},
        };

        if (externalTypeMappings != null && externalTypeMappings.Any())
        {
            foreach (var externalTypeMapping in externalTypeMappings)
            {
                // Blank or whitespace entries are skipped, so a configured list of "" and
                // "Extra.hbm.xml" adds only Extra.hbm.xml, with its path kept as given.
                if (!string.IsNullOrWhiteSpace(externalTypeMapping))
                {
                    sources.Add(new FileOptions() { Path = externalTypeMapping });
                }
            }
        }
        // The additional mapping is optional and is added with its full path under the dynamic
        // metadata folder only when the file exists.
        var additionalXmlPath = Path.Combine(dynamicMetadataPath, "ArValuesAdd.hbm.xml");
        if (File.Exists(additionalXmlPath))
        {
            sources.Add(new FileOptions() { Path = additionalXmlPath });
        }

        // Reference type names are written as "Type, Assembly" and start with the data context
        // interface.
        var referenceTypeNames = new List<string>
        {
            "Briraria.Delo.Platform.Storage.Model.IDataContext, Briraria.Delo.Platform.Storage.Model"
        };

        if (metaInfo != null)
        {
            foreach (var (libName, dbInfo) in metaInfo)
            {
                sources.AddRange(dbInfo.GetSources());
                // The dictionary key is used as the type name and Library as the assembly, so key
                // Ext.Meta with Library Ext.Lib gives "Ext.Meta, Ext.Lib"; the Contains check
                // keeps each name once.
                var metaProviderTypeInfo = $"{libName}, {dbInfo.Library}";
                if (!string.IsNullOrWhiteSpace(metaProviderTypeInfo) && !referenceTypeNames.Contains(metaProviderTypeInfo))
                {
                    referenceTypeNames.Add(metaProviderTypeInfo);
                }
            }
        }


        // Only one assembly is described, so the loop below runs once; its AssemblyName must match
        // the lookup at the end.
        var assemblyOptionsList = new[]
        {
            new AssemblyOptions()
            {
                Path = "Briraria.Delo.Platform.Storage.Model.Impl.GraphQL.dll",
                AssemblyName = "Briraria.Delo.Platform.Storage.Model.Impl.GraphQL",
                GenerationType = "Resolvers",
                ContextName = "Briraria.Delo.Platform.Storage.Model.DataContext",
                InputFolder = Path.Combine(moduleDir, "metadata"),
                Sources = sources,
                ReferenceTypeNames = referenceTypeNames
            }
        };
        var generator = new SourceGeneratorsRunner(loggerFactory.CreateLogger<SourceGeneratorsRunner>());
        // The same output folder and emit flag apply to every assembly in the list.
        var modelGenerationOptions = new GenerationOptions()
        {
            OutputFolder = dynamicAssemblyPath,
            EmitCompilerGeneratedFiles = emitCompilerGeneratedFiles,
        };
        foreach (var assemblyOptions in assemblyOptionsList)
        {
            // The second argument lists the file locations of already loaded assemblies, taken
            // through representative types, so the generated code can compile against ADO.NET, EF
            // Core with its PostgreSQL, Oracle and SQL Server providers, GraphQL and the platform
            // storage and blob libraries.
            generator.RunGeneratorsAndCompileAssembly(new[]
            {
                new ResolversGenerator()
            }, new[]
            {
                //System.Data.Common
                typeof(System.Data.Common.DbConnection).Assembly.Location,
                //System.ComponentModel.Annotations
                typeof(System.ComponentModel.DataAnnotations.RequiredAttribute).Assembly.Location,
                //Microsoft.Extensions.Caching.Abstractions
                typeof(Microsoft.Extensions.Caching.Memory.IMemoryCache).Assembly.Location,
                //System.Linq.Queryable
                typeof(System.Linq.IQueryable).Assembly.Location,
                typeof(System.Linq.Queryable).Assembly.Location,
                typeof(ClaimsPrincipal).Assembly.Location,

                //Briraria.Platform.Storage
                typeof(IDbContext).Assembly.Location,

                //Microsoft.EntityFrameworkCore
                typeof(DbContext).Assembly.Location,

                //Briraria.Platform.GraphQL
                typeof(Briraria.Platform.GraphQL.Exceptions.MutationException).Assembly.Location,
                typeof(Briraria.Platform.GraphQL.Services.Queries.BaseQuery).Assembly.Location,

                //GraphQL
                typeof(global::GraphQL.ExecutionError).Assembly.Location,

                // Briraria.Platform.Storage.Blob
                typeof(Briraria.Platform.Storage.Blob.ClobHandle).Assembly.Location,

                // Briraria.Platform.Common
                typeof(DbProviderType).Assembly.Location,

                // Npgsql.EntityFrameworkCore.PostgreSQL
                typeof(NpgsqlModelBuilderExtensions).Assembly.Location,

                // Oracle.EntityFrameworkCore
                typeof(Microsoft.EntityFrameworkCore.OracleModelBuilderExtensions).Assembly.Location,

                // Microsoft.EntityFrameworkCore.SqlServer
                typeof(Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions).Assembly.Location,

                // Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions
                typeof(Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions).Assembly.Location,
                // Oracle.ManagedDataAccess.Types
                typeof(INullable).Assembly.Location,
                // GraphQL.DataLoader
                typeof(IDataLoader<>).Assembly.Location,
                //Npgsql
                typeof(NpgsqlTsVector).Assembly.Location
            },
            assemblyOptions, modelGenerationOptions, new FileAssemblyProvider(loggerFactory.CreateLogger<FileAssemblyProvider>(), false, false, false));
        }

        // First throws if no entry matches; here the single entry always does.
        return assemblyOptionsList.First(p => p.AssemblyName == "Briraria.Delo.Platform.Storage.Model.Impl.GraphQL");
    }
}
