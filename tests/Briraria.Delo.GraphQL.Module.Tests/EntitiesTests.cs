/*
 * Runs GraphQL requests end to end against the shared host fixture and checks both the JSON data
 * returned and the rows stored. Each test sends queries or mutations under one user's login, then
 * reads the results through the Long helper or JsonElement paths. It checks the stored effects
 * through the fixture's Find, Add and All helpers. The covered areas are generated create, read,
 * list, update and delete fields, custom arguments checked against schema introspection, dossier
 * joins, registration from a project, per-row ACL and protocol fields, temporary id resolution,
 * and the ExtProt operation log. Tests add their own rows and assert on those ids, since the store
 * is shared across the collection.
 */
using System.Text.Json;
using Briraria.Delo.GraphQL.Module.Custom;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.GraphQL.Services.CustomArgumentResolving;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Briraria.Delo.GraphQL.Module.Tests;

/// <summary>
/// Joins the "host" collection, so xUnit hands this class the shared HostFixture and does not run
/// it in parallel with other classes in that collection.
/// </summary>
[Collection("host")]
public class EntitiesTests
{
    private readonly HostFixture _host;
    private readonly string _login;

    public EntitiesTests(HostFixture host)
    {
        _host = host;
        // One fixture-created user whose OracleId is the login for most requests here.
        _login = host.User().OracleId;
    }

    /// <summary>
    /// Walks the names in order and reads the final value as Int64. For example, Long(created,
    /// "createContact", "contact", "isnContact") reads created.createContact.contact.isnContact.
    /// GetProperty throws if any name is absent.
    /// </summary>
    private static long Long(JsonElement element, params string[] path)
        => path.Aggregate(element, (e, p) => e.GetProperty(p)).GetInt64();

    [Fact]
    public async Task GeneratedFieldsCreateReadListUpdateAndDelete()
    {
        var created = await _host.DataAsync(_login, "mutation { createContact(input: {surname: \"Smirnov\", weight: 3}) { contact { isnContact surname } } }");
        var id = Long(created, "createContact", "contact", "isnContact");

        // The one request checks the by-key read, the full list, an offset page with a take large
        // enough to include the new row, and a cursor page. Starting the cursor page after id - 1
        // with first: 1 must yield exactly the new row.
        var read = await _host.DataAsync(_login, $"{{ getContact(isnContact: {id}) {{ surname weight }} contacts {{ isnContact }} contactsPg(skip: 0, take: 100000) {{ isnContact }} contactsCr(after: {id - 1}, first: 1) {{ isnContact }} }}");
        Assert.Equal("Smirnov", read.GetProperty("getContact").GetProperty("surname").GetString());
        Assert.Contains(read.GetProperty("contacts").EnumerateArray(), c => c.GetProperty("isnContact").GetInt64() == id);
        Assert.Contains(read.GetProperty("contactsPg").EnumerateArray(), c => c.GetProperty("isnContact").GetInt64() == id);
        Assert.Equal(id, read.GetProperty("contactsCr")[0].GetProperty("isnContact").GetInt64());

        await _host.DataAsync(_login, $"mutation {{ updateContact(input: {{isnContact: {id}, surname: \"Smirnova\"}}) {{ contact {{ surname }} }} }}");
        // Weight is still 3 even though the update sent only the surname, so fields left out of an
        // update input keep their stored values.
        Assert.Equal(("Smirnova", 3L), (_host.Find<Contact>(id).Surname, _host.Find<Contact>(id).Weight.Value));

        await _host.DataAsync(_login, $"mutation {{ deleteContact(isnContact: {id}) {{ contact {{ isnContact }} }} }}");
        Assert.Null(_host.Find<Contact>(id));
    }

    [Fact]
    public async Task MissingEntityIsNullWithoutError()
    {
        // No row has key -5, so getRefFile must come back as JSON null.
        var data = await _host.DataAsync(_login, "{ getRefFile(isnRefFile: -5) { isnRefFile } }");
        Assert.Equal(JsonValueKind.Null, data.GetProperty("getRefFile").ValueKind);
    }

    [Fact]
    public async Task EveryCustomArgumentIsOnEachOfItsFields()
    {
        var services = new ServiceCollection();
        services.AddGraphQLCustomFieldsAndArguments();
        // Reads the instance behind each CustomArgumentInfo registration. The assertion fixes the
        // registered count at 34.
        var registrations = services.Where(s => s.ServiceType == typeof(CustomArgumentInfo)).Select(s => (CustomArgumentInfo)s.ImplementationInstance).ToList();
        Assert.Equal(34, registrations.Count);

        var schema = await _host.DataAsync(_login, "{ q: __type(name: \"_Query\") { fields { name args { name } } } m: __type(name: \"_Mutation\") { fields { name args { name } } } }");
        foreach (var info in registrations)
        {
            // An empty Owner means the argument belongs to a query field, looked up under alias q.
            // Any other owner is looked up under alias m. Single fails if a listed field is
            // missing or appears twice.
            var root = schema.GetProperty(string.IsNullOrEmpty(info.Owner) ? "q" : "m").GetProperty("fields").EnumerateArray();
            foreach (var field in info.Fields)
            {
                var args = root.Single(f => f.GetProperty("name").GetString() == field).GetProperty("args").EnumerateArray();
                Assert.Contains(args, a => a.GetProperty("name").GetString() == info.Name);
            }
        }
    }

    [Fact]
    public async Task DossierJoinOnUpdateAndJoinDossierMoveTheContentsAndDeleteTheJoined()
    {
        var dossiers = _host.Add(new Dossier { Name = "target" }, new Dossier { Name = "a" }, new Dossier { Name = "b" });
        var (target, a, b) = (dossiers[0].IsnDossier, dossiers[1].IsnDossier, dossiers[2].IsnDossier);
        var items = _host.Add(new DosDoc { IsnDossier = a, IsnDoc = 1 }, new DosDoc { IsnDossier = b, IsnDoc = 2 });

        // The target key long.MaxValue matches no dossier, so this join must leave b's item in
        // place and b itself undeleted.
        await _host.DataAsync(_login, $"mutation {{ joinDossier(input: {{isnDossier: {long.MaxValue}, isnDossiersForJoin: [{b}]}}) }}");
        Assert.Equal(b, _host.Find<DosDoc>(items[1].IsnDosDoc).IsnDossier);
        Assert.NotNull(_host.Find<Dossier>(b));

        // Joins a through the dossierJoin argument of updateDossier, and b through the standalone
        // joinDossier mutation. Both paths must move the items to target and delete the joined
        // dossier.
        await _host.DataAsync(_login, $"mutation {{ updateDossier(input: {{isnDossier: {target}}}, dossierJoin: {{isnDossier: {target}, isnDossiersForJoin: [{a}]}}) {{ dossier {{ isnDossier }} }} }}");
        await _host.DataAsync(_login, $"mutation {{ joinDossier(input: {{isnDossier: {target}, isnDossiersForJoin: [{b}]}}) }}");

        Assert.Null(_host.Find<Dossier>(a));
        Assert.Null(_host.Find<Dossier>(b));
        Assert.All(items, i => Assert.Equal(target, _host.Find<DosDoc>(i.IsnDosDoc).IsnDossier));
    }

    [Fact]
    public async Task RegisterDocFromPrjRegistersACardAndReturnsIt()
    {
        var prj = _host.Add(new PrjRc { DueDocgroup = "0.7.", Annotat = "draft" })[0];
        // An empty registerDocFromPrj object is enough to register. The new document must copy
        // DueDocgroup and Annotat from the project and point back to it through IsnLinkPrj.
        var data = await _host.DataAsync(_login, $"mutation {{ updatePrjRc(input: {{isnPrj: {prj.IsnPrj}}}, registerDocFromPrj: {{}}) {{ registerDocResult {{ isnDoc isnPrj }} }} }}");
        var doc = _host.Find<DocRc>(Long(data, "updatePrjRc", "registerDocResult", "isnDoc"));
        Assert.Equal(("0.7.", "draft", prj.IsnPrj), (doc.DueDocgroup, doc.Annotat, doc.IsnLinkPrj.Value));
    }

    [Fact]
    public async Task EntityFieldsCallCustomQueriesWithTheRows()
    {
        var file = _host.Add(new RefFile { Description = "f.txt" })[0];
        var other = _host.User();
        // A session owned by a different user, so canDelete reflects rights over someone else's
        // row.
        _host.Add(new WapiSession { IsnUser = other.IsnLclassif, SessionId = "s" });
        var restricted = _host.User(unrestrictedAccess: 0);
        var query = $"{{ getRefFile(isnRefFile: {file.IsnRefFile}) {{ prot {{ hasReadProt }} }} wapiSessions {{ isnUser acl {{ canDelete }} }} }}";

        var data = await _host.DataAsync(_login, query);
        Assert.Equal(0, data.GetProperty("getRefFile").GetProperty("prot").GetProperty("hasReadProt").GetInt64());
        Assert.All(data.GetProperty("wapiSessions").EnumerateArray(), s => Assert.Equal(1, s.GetProperty("acl").GetProperty("canDelete").GetInt32()));

        // With verifyRights the restricted user must be refused deletion on at least one session,
        // while the default login above may delete them all.
        var refused = (await _host.PostAsync(restricted.OracleId, query, verifyRights: true)).GetProperty("data").GetProperty("wapiSessions");
        Assert.Contains(refused.EnumerateArray(), s => s.GetProperty("acl").GetProperty("canDelete").GetInt32() == 0);
    }

    [Fact]
    public async Task TempIdsResolveToTheStoredKeys()
    {
        // Under the GraphQL spec, mutation fields run in order. resolveTempIds therefore sees the
        // stored keys assigned to the temporary ids -1 and "-7".
        var data = await _host.DataAsync(_login, "mutation { createRefFile(input: {isnRefFile: -1, description: \"t\"}) { refFile { isnRefFile } } createDepartment(input: {due: \"-7\", classifName: \"d\"}) { department { due } } resolveTempIds(input: {tempIds: [-1], tempStrIds: [\"-7\"]}) { tempId id tempStrId strId } }");
        var map = data.GetProperty("resolveTempIds").EnumerateArray().ToList();
        // Exactly one map entry carries a numeric tempId, and its id must equal the key stored for
        // the created file.
        Assert.Equal(Long(data, "createRefFile", "refFile", "isnRefFile"), map.Single(m => m.GetProperty("tempId").ValueKind != JsonValueKind.Null).GetProperty("id").GetInt64());
        var due = data.GetProperty("createDepartment").GetProperty("department").GetProperty("due").GetString();
        Assert.Equal(due, map.Single(m => m.GetProperty("tempStrId").GetString() == "-7").GetProperty("strId").GetString());
        Assert.NotNull(_host.Find<Department>(due));
    }

    [Fact]
    public async Task EachRootFieldIsWrittenToExtProtWithItsOperationType()
    {
        var user = _host.User();
        await _host.DataAsync(user.OracleId, "{ getCurrentUserCl { isnLclassif } }");
        await _host.DataAsync(user.OracleId, "{ refFiles { isnRefFile } }");
        await _host.DataAsync(user.OracleId, "mutation { createTempRc(input: {annotat: \"x\"}) { tempRc { isnTempRc } } }");

        // Rows are ordered by their key. Expected: getCurrentUserCl is logged as ViewProt, the
        // refFiles list as OpenProt, and the createTempRc mutation as EditProt.
        var rows = _host.All<ExtProt>().Where(p => p.IsnUser == user.IsnLclassif).OrderBy(p => p.IsnExtProt).Select(p => (p.OperType, p.FieldName));
        Assert.Equal(new[] { ("ViewProt", "getCurrentUserCl"), ("OpenProt", "refFiles"), ("EditProt", "createTempRc") }, rows);

        var before = _host.All<ExtProt>().Count;
        var count = await _host.DataAsync(user.OracleId, "{ all: getExtProtCount capped: getExtProtCount(maxCount: 2) }");
        // The unbounded count equals the row count taken just before this request, so its own log
        // row is not counted. maxCount: 2 caps the result at 2.
        Assert.Equal(before, Long(count, "all"));
        Assert.Equal(2, Long(count, "capped"));
    }
}
