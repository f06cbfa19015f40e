// Stand-in for the platform's GraphQL contracts: options, attributes, argument infos, errors.
using Briraria.Platform.Storage.Blob;
using GraphQL;
using GraphQL.Execution;

namespace Briraria.Platform.GraphQL.Services.Configuration
{
    public class GraphQLOptions
    {
        /// <summary>Whether getX of a missing key is an error (true) or null (false).</summary>
        public bool IsThrowNotFoundEntityError { get; set; } = true;
    }
}

namespace Briraria.Platform.GraphQL.Services.Mutations
{
    /// <summary>Turns a string given for a blob in a mutation input into the source of its content.</summary>
    public interface IMutationInputToHandleSourceDeserializer
    {
        bool CanDeserialize(string source);

        IHandleSource Deserialize(string source);
    }

    /// <summary>The base of the input classes of custom mutations.</summary>
    public abstract class MutationArgument
    {
    }
}

namespace Briraria.Platform.GraphQL.Exceptions
{
    /// <summary>A mutation that could not be carried out.</summary>
    public class MutationException : ExecutionError
    {
        public MutationException(string message) : base(message)
        {
        }
    }
}

namespace Briraria.Platform.GraphQL.CustomResolving
{
    public enum RequestType
    {
        Query,
        Mutation
    }

    /// <summary>Marks a class whose [Api] methods become GraphQL fields.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ApiClassAttribute : Attribute
    {
        public Type DataContextType { get; set; }
    }

    /// <summary>Marks a method as a GraphQL field named FieldName.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ApiAttribute : Attribute
    {
        public ApiAttribute()
        {
        }

        public ApiAttribute(RequestType requestType)
        {
            RequestType = requestType;
        }

        public RequestType RequestType { get; }

        public string FieldName { get; set; }

        public string Description { get; set; }
    }
}

namespace Briraria.Platform.GraphQL.Services.CustomArgumentResolving
{
    /// <summary>An argument added to existing fields of a root type; its value goes to the user data under UserDataKey.</summary>
    public class CustomArgumentInfo
    {
        public Type ArgumentType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The root type: "_Mutation", or "_Query" when empty.</summary>
        public string Owner { get; set; }

        public string[] Fields { get; set; }

        public string UserDataKey { get; set; }
    }
}

namespace Briraria.Platform.GraphQL.Services.Extensions
{
    /// <summary>Reports an error's code in its extensions and the message of the exception behind it.</summary>
    public class DefaultGraphQLErrorInfoProvider : ErrorInfoProvider
    {
        public override ErrorInfo GetInfo(ExecutionError executionError)
        {
            var info = base.GetInfo(executionError);
            if (executionError.InnerException != null)
            {
                info.Message = executionError.InnerException.Message;
            }

            return info;
        }
    }
}
