// Stand-in for the platform's entity resolvers, the base of the generated ones.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.GraphQL.Services.Queries
{
    /// <summary>A blob member of a mapped class: its name, the navigation to load first, and how to read and write it.</summary>
    public record BlobMember(string Name, string Include, Func<object, byte[]> Get, Action<object, byte[]> Set);

    /// <summary>Reads and writes one mapped class through a DbContext.</summary>
    public abstract class BaseQuery
    {
        protected BaseQuery(string name, string keyName, Type interfaceType, Type entityType)
        {
            Name = name;
            InterfaceType = interfaceType;
            EntityType = entityType;
            Key = entityType.GetProperty(keyName) ?? throw new InvalidOperationException($"{name} has no key {keyName}.");
        }

        public string Name { get; }

        public Type InterfaceType { get; }

        public Type EntityType { get; }

        public PropertyInfo Key { get; }

        public List<BlobMember> Blobs { get; } = new();

        /// <summary>The rows, with the children that hold blobs.</summary>
        public abstract IQueryable<object> Query(DbContext context);

        public abstract Task<object> FindAsync(DbContext context, object key, CancellationToken cancellationToken);

        public abstract Task<List<object>> ListAsync(DbContext context, int? skip, int? take, object after, CancellationToken cancellationToken);

        public abstract object Create();
    }

    public abstract class EntityResolver<TInterface, TEntity> : BaseQuery where TEntity : class, TInterface, new()
    {
        protected EntityResolver(string name, string keyName) : base(name, keyName, typeof(TInterface), typeof(TEntity))
        {
        }

        protected void Blob(string name, string include, Func<TEntity, byte[]> get, Action<TEntity, byte[]> set)
            => Blobs.Add(new BlobMember(name, include, e => get((TEntity)e), (e, v) => set((TEntity)e, v)));

        private IQueryable<TEntity> Rows(DbContext context)
        {
            IQueryable<TEntity> rows = context.Set<TEntity>();
            foreach (var include in Blobs.Select(b => b.Include).Where(i => i != null))
            {
                rows = rows.Include(include);
            }

            return rows;
        }

        public override IQueryable<object> Query(DbContext context) => Rows(context);

        public override async Task<object> FindAsync(DbContext context, object key, CancellationToken cancellationToken)
            => await Rows(context).FirstOrDefaultAsync(KeyIs(key, ExpressionType.Equal), cancellationToken);

        /// <summary>Rows ordered by key; after, when given, is the key the page starts behind.</summary>
        public override async Task<List<object>> ListAsync(DbContext context, int? skip, int? take, object after, CancellationToken cancellationToken)
        {
            var rows = Rows(context);
            if (after != null)
            {
                rows = rows.Where(KeyIs(after, ExpressionType.GreaterThan));
            }

            var parameter = Expression.Parameter(typeof(TEntity));
            var orderBy = Expression.Lambda(Expression.Property(parameter, Key), parameter);
            rows = (IQueryable<TEntity>)rows.Provider.CreateQuery(Expression.Call(typeof(Queryable), nameof(Queryable.OrderBy), new[] { typeof(TEntity), Key.PropertyType }, rows.Expression, Expression.Quote(orderBy)));
            if (skip != null)
            {
                rows = rows.Skip(skip.Value);
            }

            if (take != null)
            {
                rows = rows.Take(take.Value);
            }

            return (await rows.ToListAsync(cancellationToken)).Cast<object>().ToList();
        }

        public override object Create() => new TEntity();

        private Expression<Func<TEntity, bool>> KeyIs(object key, ExpressionType comparison)
        {
            var parameter = Expression.Parameter(typeof(TEntity));
            var value = Convert.ChangeType(key, Nullable.GetUnderlyingType(Key.PropertyType) ?? Key.PropertyType);
            Expression left = Expression.Property(parameter, Key);
            Expression right = Expression.Constant(value, Key.PropertyType);
            if (Key.PropertyType == typeof(string) && comparison != ExpressionType.Equal)
            {
                left = Expression.Call(typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) }), left, right);
                right = Expression.Constant(0);
            }

            return Expression.Lambda<Func<TEntity, bool>>(Expression.MakeBinary(comparison, left, right), parameter);
        }
    }
}
