// Stand-in for the document store's protocol services: EXT_PROT rows per root field, file views.
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Interfaces;
using GraphQL;
using GraphQL.Instrumentation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Interfaces
{
    /// <summary>Protocol rows waiting for the end of the request.</summary>
    public interface IExtProtQueue
    {
        void Enqueue(object row);
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    public class ExtProtHelperService : IExtProtQueue
    {
        /// <summary>The event kind of a file view in the event queue.</summary>
        public const long FileViewEvent = 1;

        private readonly DbContextOptions<DataContext> _options;
        private readonly DataContextHelperService _helper;
        private readonly List<object> _pending = new();

        public ExtProtHelperService(DbContextOptions<DataContext> options, DataContextHelperService helper)
        {
            _options = options;
            _helper = helper;
        }

        public void Enqueue(object row) => _pending.Add(row);

        public Task WriteRefFileViewAsync(IRefFile refFile, string error, CancellationToken cancellationToken)
            => WriteRefFileViewAsync(refFile.IsnRefFile, error, cancellationToken);

        /// <summary>Queues the view of the file by the user (VIEWPROT, with the error text of a failed view) and its event.</summary>
        public async Task WriteRefFileViewAsync(long isnRefFile, string error, CancellationToken cancellationToken)
        {
            var user = await _helper.CurrentUserAsync(cancellationToken);
            Enqueue(new Viewprot { ProtId = "F", RefIsn = isnRefFile, IsnUser = user.UserId, OperComment = error, ViewDate = DateTime.UtcNow });
            Enqueue(new EvntQueueItem { KindEvent = FileViewEvent, ObjectName = nameof(RefFile), ObjectId = isnRefFile.ToString(), Flags = error == null ? null : "ERROR", CreateDate = DateTime.UtcNow });
        }

        /// <summary>Writes the queued rows in a context of their own, apart from what the request left unsaved.</summary>
        public void Flush()
        {
            if (_pending.Count == 0)
            {
                return;
            }

            using var context = new DataContext(_options);
            context.AddRange(_pending);
            _pending.Clear();
            context.SaveChanges();
        }
    }

    /// <summary>Queues one EXT_PROT row per root field run under a Delo context that registers its protocol.</summary>
    public class ExtProtFieldMiddleware : IFieldMiddleware
    {
        public ValueTask<object> ResolveAsync(IResolveFieldContext context, FieldMiddlewareDelegate next)
        {
            var isRoot = context.ParentType == context.Schema.Query || context.ParentType == context.Schema.Mutation;
            if (isRoot && context.UserContext.TryGetValue(DeloContext.UserDataKey, out var value) && value is DeloContext { ExtProtOperationType: not ExtProtOperationType.NotRegistered, User: not null } delo)
            {
                context.RequestServices!.GetRequiredService<IExtProtQueue>().Enqueue(new ExtProt
                {
                    IsnUser = delo.User.UserId,
                    OperType = delo.ExtProtOperationType.ToString(),
                    FieldName = context.FieldDefinition.Name,
                    ProtDate = DateTime.UtcNow
                });
            }

            return next(context);
        }
    }
}
