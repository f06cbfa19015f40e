// Stand-in for the document store's data context: EF Core over PostgreSQL, keyed as the mapping files say.
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.CodeGeneration;
using Briraria.Platform.GraphQL.Mutations;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Model
{
    public interface IDataContext : IDbContext
    {
        IQueryable<IDossier> Dossiers { get; }

        IQueryable<IPrjExec> PrjExecs { get; }

        IQueryable<IReadProt> ReadProts { get; }

        IQueryable<ICheckin> Checkins { get; }
    }

    public class DataContext : DbContext, IDataContext
    {
        public DataContext(DbContextOptions<DataContext> options) : base(options)
        {
        }

        public IQueryable<IDossier> Dossiers => Set<Dossier>();

        public IQueryable<IPrjExec> PrjExecs => Set<PrjExec>();

        public IQueryable<IReadProt> ReadProts => Set<ReadProt>();

        public IQueryable<ICheckin> Checkins => Set<Checkin>();

        /// <summary>The classes of the mapping files in metadata/, with the key each names.</summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var folder = Path.Combine(Path.GetDirectoryName(typeof(DataContext).Assembly.Location)!, "metadata");
            foreach (var mapped in MappedClass.Read(Directory.GetFiles(folder)))
            {
                var entity = modelBuilder.Entity(typeof(DataContext).Assembly.GetType(mapped.FullName)!);
                entity.HasKey(mapped.Key);
            }

            modelBuilder.Entity<PrjVisaSign>().HasOne(p => p.PrjRc).WithMany().HasForeignKey(p => p.IsnPrj);
            // Tables that no mapping file names: the classes marked [Table].
            foreach (var type in typeof(DataContext).Assembly.GetTypes().Where(t => t.GetCustomAttribute<TableAttribute>() != null))
            {
                modelBuilder.Entity(type);
            }

            modelBuilder.HasSequence<long>(DueSequence);
        }

        /// <summary>The sequence that numbers the string keys given as temp ids.</summary>
        public const string DueSequence = "due_seq";

        /// <summary>
        /// Saves with the custom arguments of the mutation: gives real keys to temp ids and records them,
        /// then acts on dossierJoin and registerDocFromPrj.
        /// </summary>
        public async Task SaveChangesAsync(IServiceProvider serviceProvider, MutationContext mutationContext)
        {
            var helper = serviceProvider.GetRequiredService<DataContextHelperService>();
            var temps = new List<(object Entity, PropertyInfo Key, long? TempId, string TempStrId)>();
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Added).ToList())
            {
                var key = entry.Metadata.FindPrimaryKey()!.Properties[0];
                var property = key.PropertyInfo!;
                switch (property.GetValue(entry.Entity))
                {
                    case long id when id < 0:
                        temps.Add((entry.Entity, property, id, null));
                        entry.Property(key.Name).CurrentValue = 0L;
                        break;
                    // A string temp id starts with "-"; the stored key is the next due_seq number followed by ".".
                    case string due when due.StartsWith('-'):
                        temps.Add((entry.Entity, property, null, due));
                        var next = await Database.SqlQueryRaw<long>($"SELECT nextval('{DueSequence}') AS \"Value\"").SingleAsync(mutationContext.CancellationToken);
                        entry.Property(key.Name).CurrentValue = $"{next}.";
                        break;
                }
            }

            // The join acts only on a target dossier that the request loaded or saves.
            if (mutationContext.GetArgument<CustomArgumentDossierJoin>() is { } join
                && ChangeTracker.Entries<Dossier>().Any(e => e.State != EntityState.Deleted && e.Entity.IsnDossier == join.isnDossier))
            {
                await helper.JoinDossiersAsync(join.isnDossier, join.isnDossiersForJoin, mutationContext.CancellationToken);
            }

            await SaveChangesAsync(mutationContext.CancellationToken);
            foreach (var (entity, key, tempId, tempStrId) in temps)
            {
                helper.SequenceMap[entity] = new SequenceMapItem
                {
                    TempId = tempId,
                    TempStrId = tempStrId,
                    getId = tempId == null ? null : e => (long?)key.GetValue(e),
                    getStrId = tempStrId == null ? null : e => (string)key.GetValue(e)
                };
            }

            if (mutationContext.GetArgument<CustomArgumentRegisterDocFromPrj>() != null)
            {
                var prjRc = ChangeTracker.Entries<PrjRc>().Select(e => e.Entity).LastOrDefault();
                if (prjRc != null)
                {
                    mutationContext.UserData[RegisterDocResult.UserDataKey] = await helper.RegisterDocFromPrjAsync(prjRc, mutationContext.CancellationToken);
                }
            }
        }
    }
}
