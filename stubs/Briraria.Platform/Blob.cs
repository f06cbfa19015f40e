// Stand-in for the platform's blob handles and blob APIs.
using Briraria.Platform.GraphQL.Services.Queries;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.Blob
{
    /// <summary>Where a blob lives: the owner's interface, the member path, the child that holds it and the owner.</summary>
    public class BlobHandle
    {
        public BlobHandle(string name, Type interfaceType, string propertyPath, Type childType, string childProperty, object entity)
        {
            Name = name;
            InterfaceType = interfaceType;
            PropertyPath = propertyPath;
            ChildType = childType;
            ChildProperty = childProperty;
            Entity = entity;
        }

        public string Name { get; }

        public Type InterfaceType { get; }

        public string PropertyPath { get; }

        public Type ChildType { get; }

        public string ChildProperty { get; }

        public object Entity { get; }
    }

    /// <summary>A handle to a text blob.</summary>
    public class ClobHandle : BlobHandle
    {
        public ClobHandle(string name, Type interfaceType, object entity) : base(name, interfaceType, name, null, null, entity)
        {
        }
    }

    /// <summary>The handle a client holds: "&lt;interface&gt;:&lt;member&gt;:&lt;key&gt;".</summary>
    public class ClientHandle
    {
        public string InterfaceName { get; init; }

        public string PropertyName { get; init; }

        public object[] PKValues { get; init; }

        public string Serialize() => $"{InterfaceName}:{PropertyName}:{string.Join(",", PKValues)}";

        /// <summary>Reads a serialized handle; the blob owners have long keys.</summary>
        public static ClientHandle Parse(string serialized)
        {
            var parts = serialized?.Split(':', 3);
            if (parts == null || parts.Length != 3 || parts.Any(string.IsNullOrEmpty) || !long.TryParse(parts[2], out var id))
            {
                throw new FormatException($"'{serialized}' is not a blob handle.");
            }

            return new ClientHandle
            {
                InterfaceName = parts[0],
                PropertyName = parts[1],
                PKValues = new object[] { id }
            };
        }
    }

    /// <summary>A blob read: the handle with its loaded owner, and the content.</summary>
    public class BlobInfo
    {
        public BlobHandle Handle { get; init; }

        public byte[] Content { get; init; }
    }

    /// <summary>Reads and writes the blob members of the mapped classes of one data context.</summary>
    public interface IBusinessBlobApi
    {
        bool CanHandle(string interfaceName);

        Task<BlobInfo> GetAsync(ClientHandle handle, CancellationToken cancellationToken);

        Task<byte[]> ReadAsync(BlobHandle handle, CancellationToken cancellationToken);
    }

    /// <summary>The blob API of the request: hands each handle to the business API that knows its interface.</summary>
    public interface IBlobApi
    {
        Task<BlobInfo> GetAsync(ClientHandle handle, CancellationToken cancellationToken);

        Task<byte[]> ReadAsync(BlobHandle handle, CancellationToken cancellationToken);
    }

    /// <summary>The base of the generated DefaultBusinessBlobApi: finds the owner by key and reads its blob member.</summary>
    public abstract class BusinessBlobApi : IBusinessBlobApi
    {
        private readonly DbContext _context;
        private readonly IReadOnlyList<BaseQuery> _resolvers;

        protected BusinessBlobApi(DbContext context, IReadOnlyList<BaseQuery> resolvers)
        {
            _context = context;
            _resolvers = resolvers;
        }

        public bool CanHandle(string interfaceName) => _resolvers.Any(r => r.InterfaceType.Name == interfaceName);

        public async Task<BlobInfo> GetAsync(ClientHandle handle, CancellationToken cancellationToken)
        {
            var resolver = _resolvers.First(r => r.InterfaceType.Name == handle.InterfaceName);
            var member = resolver.Blobs.FirstOrDefault(b => b.Name == handle.PropertyName)
                         ?? throw new InvalidOperationException($"{handle.InterfaceName} has no blob {handle.PropertyName}.");
            var entity = await resolver.FindAsync(_context, handle.PKValues[0], cancellationToken)
                         ?? throw new InvalidOperationException($"{resolver.Name} {handle.PKValues[0]} not found.");
            return new BlobInfo
            {
                Handle = new BlobHandle(member.Name, resolver.InterfaceType, member.Name, null, null, entity),
                Content = member.Get(entity)
            };
        }

        public async Task<byte[]> ReadAsync(BlobHandle handle, CancellationToken cancellationToken)
        {
            var key = handle.Entity is SimpleEntity simple ? simple.PKValues[0] : handle.Entity;
            var info = await GetAsync(new ClientHandle { InterfaceName = handle.InterfaceType.Name, PropertyName = handle.PropertyPath, PKValues = new[] { key } }, cancellationToken);
            return info.Content;
        }
    }
}

namespace Briraria.Platform.Storage.Blob.Web
{
    public class BlobApi : IBlobApi
    {
        private readonly IEnumerable<IBusinessBlobApi> _apis;

        public BlobApi(IEnumerable<IBusinessBlobApi> apis)
        {
            _apis = apis;
        }

        public Task<BlobInfo> GetAsync(ClientHandle handle, CancellationToken cancellationToken)
            => Find(handle.InterfaceName).GetAsync(handle, cancellationToken);

        public Task<byte[]> ReadAsync(BlobHandle handle, CancellationToken cancellationToken)
            => Find(handle.InterfaceType.Name).ReadAsync(handle, cancellationToken);

        private IBusinessBlobApi Find(string interfaceName)
            => _apis.FirstOrDefault(a => a.CanHandle(interfaceName)) ?? throw new InvalidOperationException($"No blob API knows {interfaceName}.");
    }
}

namespace Briraria.Platform.Storage.Blob.HandleSources
{
    /// <summary>Content taken from an existing blob.</summary>
    public class HandleSource : IHandleSource
    {
        public HandleSource(BlobHandle handle)
        {
            Handle = handle;
        }

        public BlobHandle Handle { get; }

        public Task<byte[]> ReadAsync(IBlobApi blobApi, CancellationToken cancellationToken) => blobApi.ReadAsync(Handle, cancellationToken);
    }
}

namespace Briraria.Platform.Storage.Blob
{
    /// <summary>Where the content written to a blob member comes from.</summary>
    public interface IHandleSource
    {
        Task<byte[]> ReadAsync(IBlobApi blobApi, CancellationToken cancellationToken);
    }
}
