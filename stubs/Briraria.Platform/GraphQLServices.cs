// Stand-in for the platform's GraphQL services: builds the schema of the mapped classes and the custom APIs over GraphQL.NET.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Briraria.Platform.CodeGeneration;
using Briraria.Platform.GraphQL.CustomResolving;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.GraphQL.Services.Configuration;
using Briraria.Platform.GraphQL.Services.CustomArgumentResolving;
using Briraria.Platform.GraphQL.Services.Mutations;
using Briraria.Platform.GraphQL.Services.Queries;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.Web;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Middleware;
using GraphQL;
using GraphQL.DI;
using GraphQL.Execution;
using GraphQL.Instrumentation;
using GraphQL.Resolvers;
using GraphQL.SystemTextJson;
using GraphQL.Types;
using GraphQL.Validation;
using GraphQLParser.AST;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.GraphQL.Services.Extensions
{
    /// <summary>A class whose [Api] methods the schema adds.</summary>
    public record CustomApiRegistration(Type Type);

    public static class GraphQLServiceCollectionExtensions
    {
        /// <summary>The schema of the mapped classes of the mapping files, with the resolvers of the generated assembly.</summary>
        public static IServiceCollection AddGraphQLServices(this IServiceCollection services, string[] mappingFiles, Assembly resolversAssembly)
        {
            var resolvers = resolversAssembly.GetTypes()
                .Where(t => typeof(BaseQuery).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (BaseQuery)Activator.CreateInstance(t))
                .ToDictionary(r => r.Name);
            var model = MappedClass.Read(mappingFiles).Select(m => resolvers[m.Name]).ToList();

            services.AddLocalization();
            services.AddSingleton<ISchema>(sp => new DynamicSchema(sp, model));
            services.AddSingleton<IDocumentExecuter>(_ => new DocumentExecuter(
                new GraphQLDocumentBuilder(),
                new DocumentValidator(),
                // Resolvers share the request's DbContext, so fields run one after another.
                new DefaultExecutionStrategySelector(new[]
                {
                    new ExecutionStrategyRegistration(SerialExecutionStrategy.Instance, OperationType.Query),
                    new ExecutionStrategyRegistration(SerialExecutionStrategy.Instance, OperationType.Mutation)
                }),
                Array.Empty<IConfigureExecution>()));
            services.AddSingleton<IGraphQLTextSerializer>(sp => new GraphQLSerializer(sp.GetService<IErrorInfoProvider>() ?? new ErrorInfoProvider()));
            services.AddScoped<IBlobApi, BlobApi>();
            services.AddScoped<IBlobRequestShelf, BlobRequestShelf>();
            return services;
        }

        public static IServiceCollection AddDefaultGraphQLErrorInfoProvider(this IServiceCollection services)
            => services.AddSingleton<IErrorInfoProvider, DefaultGraphQLErrorInfoProvider>();

        public static IServiceCollection AddGraphQLCustomApi<T>(this IServiceCollection services) where T : class
        {
            services.AddScoped<T>();
            return services.AddSingleton(new CustomApiRegistration(typeof(T)));
        }

        public static IServiceCollection AddGraphQLCustomArguments(this IServiceCollection services, CustomArgumentInfo info)
            => services.AddSingleton(info);
    }

    /// <summary>The graph types of one mapped class.</summary>
    internal record EntityTypes(BaseQuery Resolver, InterfaceGraphType Interface, ObjectGraphType Object, ObjectGraphType Payload, InputObjectGraphType Input);

    /// <summary>Adds a generated field to a root type unless a field of that name is there.</summary>
    internal record RootFields(ObjectGraphType Type)
    {
        public void AddField(FieldType field)
        {
            if (!Type.HasField(field.Name))
            {
                Type.AddField(field);
            }
        }
    }

    internal class DynamicSchema : Schema
    {
        private const string CustomArgumentsKey = "Briraria.CustomArguments";
        private static readonly Dictionary<Type, string> Scalars = new()
        {
            [typeof(string)] = "String", [typeof(byte[])] = "String", [typeof(long)] = "Long", [typeof(int)] = "Int",
            [typeof(short)] = "Short", [typeof(bool)] = "Boolean", [typeof(DateTime)] = "DateTime",
            [typeof(decimal)] = "Decimal", [typeof(double)] = "Float", [typeof(Guid)] = "ID"
        };

        private readonly Dictionary<Type, EntityTypes> _entities = new();
        private readonly Dictionary<string, IGraphType> _named = new();
        private readonly IServiceProvider _services;

        public DynamicSchema(IServiceProvider services, IEnumerable<BaseQuery> model) : base(new DefaultServiceProvider())
        {
            _services = services;
            foreach (var type in new[] { typeof(LongGraphType), typeof(ShortGraphType), typeof(DateTimeGraphType), typeof(DecimalGraphType) })
            {
                RegisterType(type);
            }

            var query = new ObjectGraphType { Name = "_Query" };
            var mutation = new ObjectGraphType { Name = "_Mutation" };
            foreach (var resolver in model)
            {
                AddEntity(resolver);
            }

            // A custom API field stands in place of the generated field of the same name.
            foreach (var registration in services.GetServices<CustomApiRegistration>())
            {
                AddCustomApi(registration.Type, query, mutation);
            }

            foreach (var entity in _entities.Values.Distinct())
            {
                AddEntityFields(new RootFields(query), new RootFields(mutation), entity);
                RegisterType(entity.Object);
            }

            foreach (var info in services.GetServices<CustomArgumentInfo>())
            {
                var owner = string.IsNullOrEmpty(info.Owner) || info.Owner == "_Query" ? query : mutation;
                foreach (var name in info.Fields)
                {
                    var field = owner.GetField(name) ?? throw new InvalidOperationException($"{owner.Name} has no field {name} for the argument {info.Name}.");
                    field.Arguments ??= new QueryArguments();
                    field.Arguments.Add(new QueryArgument(InputType(info.ArgumentType)) { Name = info.Name, Description = info.Description });
                    var list = field.GetMetadata<List<CustomArgumentInfo>>(CustomArgumentsKey) ?? new List<CustomArgumentInfo>();
                    list.Add(info);
                    field.WithMetadata(CustomArgumentsKey, list);
                }
            }

            Query = query;
            Mutation = mutation;
            foreach (var middleware in services.GetServices<IFieldMiddleware>())
            {
                FieldMiddleware.Use(middleware);
            }
        }

        private static string Camel(string name) => char.ToLowerInvariant(name[0]) + name[1..];

        /// <summary>The plural of a field name: +s, +es after ss, nothing after s.</summary>
        private static string Plural(string name) => name.EndsWith("ss") ? name + "es" : name.EndsWith('s') ? name : name + "s";

        private static Type Unwrap(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                type = type.GetGenericArguments()[0];
            }

            return Nullable.GetUnderlyingType(type) ?? type;
        }

        private static Type ElementType(Type type)
            => type == typeof(string) || type == typeof(byte[]) ? null
                : type.IsArray ? type.GetElementType()
                : new[] { type }.Concat(type.GetInterfaces()).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];

        private EntityTypes Entity(Type type)
            => _entities.TryGetValue(type, out var entity) ? entity : null;

        private void AddEntity(BaseQuery resolver)
        {
            var iface = new InterfaceGraphType { Name = resolver.InterfaceType.Name };
            var obj = new ObjectGraphType { Name = resolver.Name };
            var input = new InputObjectGraphType { Name = resolver.Name + "Input" };
            var entity = new EntityTypes(resolver, iface, obj, new ObjectGraphType { Name = resolver.Name + "Payload" }, input);
            _entities[resolver.InterfaceType] = entity;
            _entities[resolver.EntityType] = entity;
            foreach (var property in resolver.InterfaceType.GetProperties())
            {
                var blob = resolver.Blobs.FirstOrDefault(b => b.Name == property.Name);
                var type = Unwrap(property.PropertyType);
                if (blob == null && !Scalars.ContainsKey(type) && !type.IsEnum)
                {
                    continue;
                }

                Func<IResolveFieldContext, object> read = blob == null
                    ? c => property.GetValue(c.Source)
                    : c => blob.Get(c.Source) == null ? null : new ClientHandle { InterfaceName = resolver.InterfaceType.Name, PropertyName = blob.Name, PKValues = new[] { resolver.Key.GetValue(c.Source) } }.Serialize();
                var outputType = blob == null ? OutputType(type) : new GraphQLTypeReference("String");
                iface.AddField(new FieldType { Name = Camel(property.Name), ResolvedType = outputType });
                obj.AddField(new FieldType { Name = Camel(property.Name), ResolvedType = outputType, Resolver = new FuncFieldResolver<object>(read) });
                input.AddField(new FieldType { Name = Camel(property.Name), ResolvedType = blob == null ? InputType(type) : new GraphQLTypeReference("String") });
            }

            obj.AddResolvedInterface(iface);
            iface.ResolveType = value => Entity(value.GetType())?.Object;
            entity.Payload.AddField(new FieldType
            {
                Name = Camel(resolver.Name),
                ResolvedType = iface,
                Resolver = new FuncFieldResolver<object>(c => ((IMutationPayload<object>)c.Source).Entity)
            });
        }

        private void AddEntityFields(RootFields query, RootFields mutation, EntityTypes entity)
        {
            var resolver = entity.Resolver;
            var name = Camel(resolver.Name);
            var keyName = Camel(resolver.Key.Name);
            var keyType = new NonNullGraphType(InputType(resolver.Key.PropertyType));
            query.AddField(new FieldType
            {
                Name = "get" + resolver.Name,
                ResolvedType = entity.Interface,
                Arguments = new QueryArguments(new QueryArgument(keyType) { Name = keyName }),
                Resolver = Resolve(async c =>
                {
                    var key = c.GetArgument(resolver.Key.PropertyType, keyName);
                    var row = await resolver.FindAsync(Context(c), key, c.CancellationToken);
                    if (row == null && c.RequestServices.GetRequiredService<IOptions<GraphQLOptions>>().Value.IsThrowNotFoundEntityError)
                    {
                        throw new ExecutionError($"{resolver.Name} {key} not found.");
                    }

                    return row;
                })
            });
            var list = new ListGraphType(entity.Interface);
            query.AddField(new FieldType { Name = Plural(name), ResolvedType = list, Resolver = Resolve(async c => await resolver.ListAsync(Context(c), null, null, null, c.CancellationToken)) });
            query.AddField(new FieldType
            {
                Name = Plural(name) + "Pg",
                ResolvedType = list,
                Arguments = new QueryArguments(new QueryArgument<IntGraphType> { Name = "skip" }, new QueryArgument<IntGraphType> { Name = "take" }),
                Resolver = Resolve(async c => await resolver.ListAsync(Context(c), c.GetArgument<int?>("skip"), c.GetArgument<int?>("take"), null, c.CancellationToken))
            });
            query.AddField(new FieldType
            {
                Name = Plural(name) + "Cr",
                ResolvedType = list,
                Arguments = new QueryArguments(new QueryArgument(InputType(resolver.Key.PropertyType)) { Name = "after" }, new QueryArgument<IntGraphType> { Name = "first" }),
                Resolver = Resolve(async c => await resolver.ListAsync(Context(c), null, c.GetArgument<int?>("first"), c.GetArgument(resolver.Key.PropertyType, "after"), c.CancellationToken))
            });

            var inputArgument = new QueryArguments(new QueryArgument(new NonNullGraphType(entity.Input)) { Name = "input" });
            mutation.AddField(new FieldType
            {
                Name = "create" + resolver.Name,
                ResolvedType = entity.Payload,
                Arguments = inputArgument,
                Resolver = Resolve(async c =>
                {
                    var row = resolver.Create();
                    await ApplyInputAsync(c, resolver, row);
                    Context(c).Add(row);
                    return await SaveAsync(c, row);
                })
            });
            mutation.AddField(new FieldType
            {
                Name = "update" + resolver.Name,
                ResolvedType = entity.Payload,
                Arguments = new QueryArguments(new QueryArgument(new NonNullGraphType(entity.Input)) { Name = "input" }),
                Resolver = Resolve(async c =>
                {
                    var input = Input(c);
                    var key = (input.TryGetValue(keyName, out var k) ? k : null) ?? throw new ExecutionError($"{keyName} is required.");
                    var row = await resolver.FindAsync(Context(c), key, c.CancellationToken) ?? throw new ExecutionError($"{resolver.Name} {key} not found.");
                    await ApplyInputAsync(c, resolver, row);
                    return await SaveAsync(c, row);
                })
            });
            mutation.AddField(new FieldType
            {
                Name = "delete" + resolver.Name,
                ResolvedType = entity.Payload,
                Arguments = new QueryArguments(new QueryArgument(keyType) { Name = keyName }),
                Resolver = Resolve(async c =>
                {
                    var key = c.GetArgument(resolver.Key.PropertyType, keyName);
                    var row = await resolver.FindAsync(Context(c), key, c.CancellationToken) ?? throw new ExecutionError($"{resolver.Name} {key} not found.");
                    Context(c).Remove(row);
                    return await SaveAsync(c, row);
                })
            });
        }

        private static IDictionary<string, object> Input(IResolveFieldContext context) => (IDictionary<string, object>)context.Arguments["input"].Value;

        private static DbContext Context(IResolveFieldContext context) => (DbContext)context.RequestServices.GetRequiredService<IDbContext>();

        /// <summary>Sets the given fields of the input on the row; a blob takes an upload, a deserializer source, or the text itself.</summary>
        private static async Task ApplyInputAsync(IResolveFieldContext context, BaseQuery resolver, object row)
        {
            var input = Input(context);
            foreach (var (name, value) in input)
            {
                var blob = resolver.Blobs.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
                if (blob != null)
                {
                    blob.Set(row, await ReadBlobInputAsync(context, (string)value));
                    continue;
                }

                var property = resolver.EntityType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly)
                               ?? resolver.EntityType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                property.SetValue(row, ValueConverter.Convert(value, property.PropertyType));
            }
        }

        private static async Task<byte[]> ReadBlobInputAsync(IResolveFieldContext context, string value)
        {
            if (value == null)
            {
                return null;
            }

            if (context.RequestServices.GetRequiredService<IBlobRequestShelf>().TryTake(value, out var uploaded))
            {
                return uploaded;
            }

            var deserializer = context.RequestServices.GetService<IMutationInputToHandleSourceDeserializer>();
            if (deserializer != null && deserializer.CanDeserialize(value))
            {
                return await deserializer.Deserialize(value).ReadAsync(context.RequestServices.GetRequiredService<IBlobApi>(), context.CancellationToken);
            }

            return System.Text.Encoding.UTF8.GetBytes(value);
        }

        private static async Task<object> SaveAsync(IResolveFieldContext context, object row)
        {
            var mutationContext = MiddlewareHelper.CreateMutationContext(Middleware(context));
            foreach (var info in GivenCustomArguments(context))
            {
                mutationContext.AddArgument(context.UserContext[info.UserDataKey]);
            }

            await context.RequestServices.GetRequiredService<IDbContext>().SaveChangesAsync(context.RequestServices, mutationContext);
            return new MutationPayload<object>(row);
        }

        private static MiddlewareContextBase Middleware(IResolveFieldContext context)
            => new(context.UserContext, context.RequestServices, context.CancellationToken);

        /// <summary>The custom arguments of the field that the request gives a value.</summary>
        private static IEnumerable<CustomArgumentInfo> GivenCustomArguments(IResolveFieldContext context)
            => (context.FieldDefinition.GetMetadata<List<CustomArgumentInfo>>(CustomArgumentsKey) ?? new List<CustomArgumentInfo>())
                .Where(info => context.Arguments?.TryGetValue(info.Name, out var argument) == true && argument.Value != null);

        /// <summary>Puts each given custom argument, converted, into the user data under its key, then resolves.</summary>
        private static IFieldResolver Resolve(Func<IResolveFieldContext, Task<object>> resolve)
            => new FuncFieldResolver<object>(async c =>
            {
                foreach (var info in GivenCustomArguments(c))
                {
                    c.UserContext[info.UserDataKey] = ValueConverter.Convert(c.Arguments[info.Name].Value, info.ArgumentType);
                }

                return await resolve(c);
            });

        private void AddCustomApi(Type apiType, ObjectGraphType query, ObjectGraphType mutation)
        {
            foreach (var method in apiType.GetMethods())
            {
                var api = method.GetCustomAttribute<ApiAttribute>();
                if (api == null)
                {
                    continue;
                }

                var parameters = method.GetParameters();
                var returnType = method.ReturnType == typeof(Task) || method.ReturnType == typeof(void) ? typeof(bool) : Unwrap(method.ReturnType);
                var first = parameters.FirstOrDefault()?.ParameterType;
                var sourceType = first != null && first.IsGenericType && first.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? Entity(first.GetGenericArguments()[0]) : null;
                var payloadType = first != null && first.IsGenericType && first.GetGenericTypeDefinition() == typeof(IMutationPayload<>) ? Entity(first.GetGenericArguments()[0]) : null;
                var dictionary = returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(IDictionary<,>);
                var onEntity = sourceType != null && dictionary;
                var field = new FieldType
                {
                    Name = api.FieldName,
                    Description = api.Description,
                    ResolvedType = OutputType(onEntity ? returnType.GetGenericArguments()[1] : returnType),
                    Arguments = new QueryArguments(),
                };
                foreach (var parameter in parameters.Skip(onEntity || payloadType != null ? 1 : 0).Where(p => p.ParameterType != typeof(MiddlewareContextBase)))
                {
                    var type = InputType(parameter.ParameterType);
                    var required = parameter.ParameterType.IsValueType && Nullable.GetUnderlyingType(parameter.ParameterType) == null && !parameter.HasDefaultValue;
                    field.Arguments.Add(new QueryArgument(required ? new NonNullGraphType(type) : type) { Name = parameter.Name });
                }

                field.Resolver = new FuncFieldResolver<object>(async c =>
                {
                    var values = parameters.Select((p, i) =>
                        p.ParameterType == typeof(MiddlewareContextBase) ? Middleware(c)
                        : i == 0 && onEntity ? ValueConverter.Convert(new[] { c.Source }, p.ParameterType)
                        : i == 0 && payloadType != null ? Activator.CreateInstance(typeof(MutationPayload<>).MakeGenericType(payloadType.Resolver.InterfaceType), ((IMutationPayload<object>)c.Source).Entity)
                        : c.Arguments != null && c.Arguments.TryGetValue(p.Name, out var a) && a.Value != null ? ValueConverter.Convert(a.Value, p.ParameterType)
                        : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
                    var result = await InvokeAsync(method, ActivatorUtilities.GetServiceOrCreateInstance(c.RequestServices, apiType), values);
                    return onEntity ? ((IDictionary)result)[c.Source] : result;
                });

                if (onEntity)
                {
                    sourceType.Object.AddField(field);
                    sourceType.Interface.AddField(new FieldType { Name = field.Name, Description = field.Description, ResolvedType = field.ResolvedType, Arguments = field.Arguments });
                }
                else if (payloadType != null)
                {
                    payloadType.Payload.AddField(field);
                }
                else
                {
                    (api.RequestType == RequestType.Mutation ? mutation : query).AddField(field);
                }
            }
        }

        private static async Task<object> InvokeAsync(MethodInfo method, object target, object[] values)
        {
            object result;
            try
            {
                result = method.Invoke(target, values);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            if (result is Task task)
            {
                await task;
                result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : true;
            }

            return result is IQueryable queryable ? queryable.Cast<object>().ToList() : result;
        }

        private IGraphType OutputType(Type type)
        {
            type = Unwrap(type);
            if (Scalars.TryGetValue(type, out var scalar))
            {
                return new GraphQLTypeReference(scalar);
            }

            if (type.IsEnum)
            {
                return EnumType(type);
            }

            if (Entity(type) is { } entity)
            {
                return entity.Interface;
            }

            if (ElementType(type) is { } element)
            {
                return new ListGraphType(OutputType(element));
            }

            if (_named.TryGetValue(type.Name, out var existing))
            {
                return existing;
            }

            var obj = new ObjectGraphType { Name = type.Name };
            _named[type.Name] = obj;
            foreach (var property in type.GetProperties())
            {
                obj.AddField(new FieldType { Name = Camel(property.Name), ResolvedType = OutputType(property.PropertyType), Resolver = new FuncFieldResolver<object>(c => property.GetValue(c.Source)) });
            }

            return obj;
        }

        private IGraphType InputType(Type type)
        {
            type = Unwrap(type);
            if (Scalars.TryGetValue(type, out var scalar))
            {
                return new GraphQLTypeReference(scalar);
            }

            if (type.IsEnum)
            {
                return EnumType(type);
            }

            if (ElementType(type) is { } element)
            {
                return new ListGraphType(InputType(element));
            }

            var name = type.Name + "Input";
            if (_named.TryGetValue(name, out var existing))
            {
                return existing;
            }

            var input = new InputObjectGraphType { Name = name };
            _named[name] = input;
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                input.AddField(new FieldType { Name = Camel(property.Name), ResolvedType = InputType(property.PropertyType) });
            }

            return input;
        }

        private IGraphType EnumType(Type type)
        {
            if (_named.TryGetValue(type.Name, out var existing))
            {
                return existing;
            }

            var graphType = new EnumerationGraphType { Name = type.Name };
            foreach (var value in Enum.GetValues(type))
            {
                graphType.Add(value.ToString(), value);
            }

            _named[type.Name] = graphType;
            return graphType;
        }
    }

    /// <summary>Converts GraphQL argument values (dictionaries, lists, scalars) to CLR types.</summary>
    public static class ValueConverter
    {
        public static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value) && !(value is IEnumerable && type != typeof(string) && type != typeof(object)))
            {
                return value;
            }

            if (value is IDictionary<string, object> dictionary)
            {
                var result = Activator.CreateInstance(type);
                foreach (var (name, item) in dictionary)
                {
                    var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    property?.SetValue(result, Convert(item, property.PropertyType));
                }

                return result;
            }

            if (value is IEnumerable items && value is not string)
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (var item in items)
                {
                    list.Add(Convert(item, element));
                }

                if (!type.IsArray)
                {
                    return list;
                }

                var array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }

            if (type.IsEnum)
            {
                return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
            }

            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
