// Stand-in for the platform's request contexts handed to custom resolvers and to the save.
using Briraria.Platform.GraphQL.Mutations;

namespace Briraria.Platform.Storage.Middleware
{
    /// <summary>What a resolver or a blob request knows of its request.</summary>
    public interface IMiddlewareContext
    {
        IDictionary<string, object> UserData { get; }

        CancellationToken CancellationToken { get; }

        IServiceProvider RequestServices { get; }
    }

    /// <summary>The request's user data, cancellation token and services.</summary>
    public class MiddlewareContextBase : IMiddlewareContext
    {
        public MiddlewareContextBase(IDictionary<string, object> userData, IServiceProvider requestServices, CancellationToken cancellationToken)
        {
            UserData = userData;
            RequestServices = requestServices;
            CancellationToken = cancellationToken;
        }

        public IDictionary<string, object> UserData { get; }

        public CancellationToken CancellationToken { get; }

        public IServiceProvider RequestServices { get; }
    }

    public static class MiddlewareHelper
    {
        /// <summary>A mutation context that carries the request's user data and services.</summary>
        public static MutationContext CreateMutationContext(IMiddlewareContext context)
            => new MutationContext(context.UserData, context.RequestServices, context.CancellationToken);
    }
}

namespace Briraria.Platform.GraphQL.Mutations
{
    /// <summary>What a save receives: the request's user data and the custom arguments of the mutation.</summary>
    public class MutationContext
    {
        private readonly List<object> _arguments = new();

        public MutationContext(IDictionary<string, object> userData, IServiceProvider services, CancellationToken cancellationToken)
        {
            UserData = userData;
            Services = services;
            CancellationToken = cancellationToken;
        }

        public IDictionary<string, object> UserData { get; }

        public IServiceProvider Services { get; }

        public CancellationToken CancellationToken { get; }

        public IReadOnlyList<object> Arguments => _arguments;

        public void AddArgument(object argument) => _arguments.Add(argument);

        public T GetArgument<T>() => _arguments.OfType<T>().FirstOrDefault();
    }

    /// <summary>The payload of a mutation: the entity it saved.</summary>
    public interface IMutationPayload<out T>
    {
        T Entity { get; }
    }

    public class MutationPayload<T> : IMutationPayload<T>
    {
        public MutationPayload(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}
