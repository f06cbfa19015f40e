// Stand-in for the platform's storage contracts, exceptions and request extensions.
using System.Text;
using Briraria.Platform.GraphQL.Mutations;
using GraphQL;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Briraria.Platform.Common
{
    /// <summary>The database kinds the platform runs on.</summary>
    public enum DbProviderType
    {
        SqlServer,
        PostgreSql,
        Oracle
    }
}

namespace Briraria.Platform.Storage
{
    /// <summary>A data context that the GraphQL services read and save through.</summary>
    public interface IDbContext
    {
        Task SaveChangesAsync(IServiceProvider serviceProvider, MutationContext mutationContext);
    }

    /// <summary>An entity known only by its primary key values.</summary>
    public class SimpleEntity
    {
        public SimpleEntity(params object[] pkValues)
        {
            PKValues = pkValues;
        }

        public object[] PKValues { get; }
    }
}

namespace Briraria.Platform.Storage.Exceptions
{
    /// <summary>An error with a code, reported to the client in the error's extensions.</summary>
    public class BusinessLogicException : ExecutionError
    {
        public BusinessLogicException(string message) : base(message)
        {
        }
    }

    /// <summary>The caller is not signed in.</summary>
    public class UnauthenticatedException : BusinessLogicException
    {
        public UnauthenticatedException(string message) : base(message)
        {
        }
    }

    public static class ErrorHelper
    {
        /// <summary>Builds the error T with the code, its message being the code and the arguments.</summary>
        public static T CommonBusinessError<T>(string code, params object[] args) where T : BusinessLogicException
        {
            var message = args.Length == 0 ? code : $"{code}: {string.Join(", ", args)}";
            var error = (T)Activator.CreateInstance(typeof(T), message);
            error.Code = code;
            return error;
        }
    }
}

namespace Briraria.Platform.Storage.Extensions
{
    public static class HttpContextExtensions
    {
        public const string VerifyRightsHeader = "X-Verify-Rights";
        public const string ViewContextHeader = "X-View-Context";

        /// <summary>True when the request asks for rights verification ("true" or "1" in the header).</summary>
        public static bool VerifyRights(this HttpContext context)
        {
            var value = context.Request.Headers[VerifyRightsHeader].ToString();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The view context the client names in its header, or null.</summary>
        public static string GetViewContext(this HttpContext context)
        {
            var value = context.Request.Headers[ViewContextHeader].ToString();
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}

namespace Briraria.Platform.Identity.Auth.Module.Extensions
{
    public static class AuthHttpContextExtensions
    {
        /// <summary>401 with a WWW-Authenticate header that says why the caller is refused.</summary>
        public static IActionResult UnauthorizedWithDetails(this HttpContext context)
        {
            var reason = context.Request.Headers.Authorization.Count == 0
                ? "no credentials were sent"
                : "the credentials name no known user";
            context.Response.Headers.WWWAuthenticate = $"Bearer error=\"invalid_token\", error_description=\"{reason}\"";
            return new UnauthorizedResult();
        }
    }
}
