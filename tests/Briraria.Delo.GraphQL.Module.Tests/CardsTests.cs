using System.Text.Json;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Workflow.Model;
using Xunit;

namespace Briraria.Delo.GraphQL.Module.Tests;

[Collection("host")]
public class CardsTests
{
    private const string Date = "docDate: \"2024-05-01T00:00:00Z\"";
    private readonly HostFixture _host;

    public CardsTests(HostFixture host) => _host = host;

    private static string Uid() => Guid.NewGuid().ToString("N")[..12];

    private static long Big() => Random.Shared.NextInt64(1L << 40, 1L << 50);

    private static JsonElement At(JsonElement element, string path) => path.Split('.').Aggregate(element, (e, name) => e.GetProperty(name));

    private static long L(JsonElement element, string path) => At(element, path).GetInt64();

    private static string S(JsonElement element, string path) => At(element, path).GetString();

    private async Task<string> Refused(string login, string query, string part = "extensions.code") => S(At(await _host.PostAsync(login, query), "errors")[0], part);

    private Task<JsonElement> Mutate(string login, string body) => _host.DataAsync(login, $"mutation {{ {body} }}");

    private string Group() => _host.Add(new DocgroupCl { Due = Uid() })[0].Due;

    [Fact]
    public async Task BuildersTakeOverLinkedFieldsAndRefuseUnknownDocgroup()
    {
        var (login, group) = (_host.User().OracleId, Group());
        var doc = _host.Add(new DocRc { Annotat = Uid(), Securlevel = 2 })[0];
        var prj = _host.Add(new PrjRc { Annotat = Uid() })[0];
        var data = await _host.DataAsync(login, $@"{{ p: buildPrjRc(dueDocgroup: ""{group}"", {Date}, regPrjFromRc: true, isnLinkDoc: {doc.IsnDoc}) {{ isnPrj annotat securlevel isnLinkDoc year }}
            d: buildDocRc(dueDocgroup: ""{group}"", {Date}, regRcFromPrj: true, isnLinkPrj: {prj.IsnPrj}, withoutTempRc: true) {{ isnDoc annotat isnLinkPrj }} }}");

        Assert.Equal((doc.Annotat, 2L, doc.IsnDoc, 2024L), (S(data, "p.annotat"), L(data, "p.securlevel"), L(data, "p.isnLinkDoc"), L(data, "p.year")));
        Assert.Equal(doc.Annotat, _host.Find<TempRc>(-L(data, "p.isnPrj")).Annotat);
        Assert.Equal((0L, prj.Annotat, prj.IsnPrj), (L(data, "d.isnDoc"), S(data, "d.annotat"), L(data, "d.isnLinkPrj")));
        Assert.Equal("DOCGROUP_NOT_FOUND", await Refused(login, $"{{ buildDocRc(dueDocgroup: \"{Uid()}\", {Date}) {{ isnDoc }} }}"));
    }

    [Fact]
    public async Task VersionsCopyProjectWithChosenVisasAndFiles()
    {
        var group = Group();
        var prj = _host.Add(new PrjRc { DueDocgroup = group, Annotat = "Current", VersionNum = 1 })[0];
        var old = _host.Add(new PrjRc { DueDocgroup = group, Annotat = "Old", VersionNum = 2, IsnPrjParent = prj.IsnPrj }, new PrjRc { DueDocgroup = group, VersionNum = 3, IsnPrjParent = prj.IsnPrj })[0];
        var visas = _host.Add(new PrjVisaSign { IsnPrj = prj.IsnPrj, DuePerson = "primary" }, new PrjVisaSign { IsnPrj = prj.IsnPrj, DuePerson = "secondary", IsSecondary = 1 });
        _host.Add(new RefFile { RefFileType = RefFileOwnerKind.PrjRc, IsnRefDoc = prj.IsnPrj, Description = "draft.docx" });
        var data = await _host.DataAsync(_host.User().OracleId, $@"{{ v: buildPrjRcVersion(isnPrj: {prj.IsnPrj}, copySecondaryVisa: false) {{ isnPrj annotat isnPrjParent versionNum }}
            n: buildPrjRcVersionNew(isnPrj: {prj.IsnPrj}, withoutFiles: true, isnPrjVisaSigns: [{visas[1].IsnPrjVisaSign}]) {{ isnPrj }}
            c: buildPrjRcVersionCopyVisa(isnPrj: {prj.IsnPrj}, isnPrjVisaSigns: [], isnPrjVisaSignsOld: [{visas[0].IsnPrjVisaSign}], withoutTempRc: true) {{ isnPrj versionNum }}
            r: buildPrjRcRestore(isnPrj: {old.IsnPrj}) {{ annotat isnPrjParent versionNum }}
            o: buildPrjRcVersion(isnPrj: {old.IsnPrj}, copySecondaryVisa: false) {{ annotat isnPrjParent versionNum }} }}");

        Assert.Equal(("Current", prj.IsnPrj, 4L), (S(data, "v.annotat"), L(data, "v.isnPrjParent"), L(data, "v.versionNum")));
        Assert.Equal((0L, 4L), (L(data, "c.isnPrj"), L(data, "c.versionNum")));
        Assert.Equal(("Old", prj.IsnPrj, 4L), (S(data, "r.annotat"), L(data, "r.isnPrjParent"), L(data, "r.versionNum")));
        Assert.Equal(("Old", prj.IsnPrj, 4L), (S(data, "o.annotat"), L(data, "o.isnPrjParent"), L(data, "o.versionNum")));
        var (v, n) = (L(data, "v.isnPrj"), L(data, "n.isnPrj"));
        Assert.Equal("primary", Assert.Single(_host.All<TempRcVisa>(), t => t.IsnTempRc == -v).DuePerson);
        Assert.Equal("secondary", Assert.Single(_host.All<TempRcVisa>(), t => t.IsnTempRc == -n).DuePerson);
        Assert.Equal("draft.docx", Assert.Single(_host.All<RefFile>(), f => f.RefFileType == RefFileOwnerKind.TempRc && f.IsnRefDoc == -v).Description);
        Assert.DoesNotContain(_host.All<RefFile>(), f => f.RefFileType == RefFileOwnerKind.TempRc && f.IsnRefDoc == -n);
    }

    [Fact]
    public async Task DeletionWritesProtFreesNumberAndEndsOnlyFlaggedCards()
    {
        var (login, reason) = (_host.User().OracleId, Uid());
        var docs = _host.Add(new DocRc { DueDocgroup = Group(), OrderNum = 17, Year = 2024, FreeNum = "17-A" }, new DocRc());
        var file = _host.Add(new RefFile { RefFileType = RefFileOwnerKind.DocRc, IsnRefDoc = docs[0].IsnDoc })[0];
        await Mutate(login, $"delDocRc(arg: {{isnDoc: {docs[0].IsnDoc}, reason: \"{reason}\", returnNum: true}})");
        Assert.Null(_host.Find<RefFile>(file.IsnRefFile));
        var prot = Assert.Single(_host.All<Prot>(), p => p.OperComment == reason);
        Assert.Equal(("DEL", docs[0].IsnDoc, null), (prot.OperId, prot.RefIsn, _host.Find<DocRc>(docs[0].IsnDoc)));
        var free = Assert.Single(_host.All<FreeNumber>(), n => n.DueDocgroup == docs[0].DueDocgroup);
        Assert.Equal(("DOC", 17L, "17-A", 2024L), (free.Kind, free.OrderNum, free.FreeNum, free.Year));

        var id = docs[1].IsnDoc;
        var (end, delete) = ($"endRc(arg: {{isnDoc: {id}}})", $"logicalDeleteDocRc(arg: {{isnDoc: {id}, reason: \"Wrong\"}})");
        Assert.Equal("RC_NOT_DELETED", await Refused(login, $"mutation {{ {end} }}"));
        await Mutate(login, delete);
        Assert.Equal(1, _host.Find<DocRc>(id).Deleted);
        await Mutate(login, $"logicalRestoreDocRc(arg: {{id: {id}}})");
        Assert.Equal(0, _host.Find<DocRc>(id).Deleted);
        await Mutate(login, delete);
        await Mutate(login, end);
        Assert.Null(_host.Find<DocRc>(id));
    }

    [Theory]
    [InlineData("forwardRc", false)]
    [InlineData("forwardRcToCard", true)]
    public async Task ForwardStoresRowPerCardAndCountsFailures(string field, bool toCard)
    {
        var (user, cabinet, card) = (_host.User(), Big(), Uid());
        var docs = _host.Add(new DocRc(), new DocRc { Deleted = 1 });
        var data = await Mutate(user.OracleId, $"{field}(arg: {{dueCard: \"{card}\", isnCabinet: {cabinet}, marked: \"{docs[0].IsnDoc},{docs[1].IsnDoc},x\"}}) {{ done failed }}");

        Assert.Equal((1L, 2L), (L(data, field + ".done"), L(data, field + ".failed")));
        var row = Assert.Single(_host.All<RcForward>(), r => r.DueCard == card);
        Assert.Equal((docs[0].IsnDoc, toCard ? null : cabinet, user.IsnLclassif), (row.IsnDoc, row.IsnCabinet, row.IsnUser));
    }

    [Fact]
    public async Task PutPrjRcToExecutorsCabinetsOnce()
    {
        var (login, prj, first, second) = (_host.User().OracleId, _host.Add(new PrjRc())[0], Big(), Big());
        var persons = new[] { Uid(), Uid(), Uid() };
        _host.Add(new Department { Due = persons[0], IsnCabinet = first }, new Department { Due = persons[1], IsnCabinet = second });
        _host.Add(persons.Select(p => new PrjExec { IsnPrj = prj.IsnPrj, DuePerson = p }).ToArray());
        await Mutate(login, $"a: putPrjRcToCabinetFolder(input: {{isnPrj: {prj.IsnPrj}}}) b: putPrjRcToCabinetFolder(input: {{isnPrj: {prj.IsnPrj}}})");

        var cabinets = _host.All<FolderItem>().Where(i => i.Kind == "PRJ" && i.IsnObj == prj.IsnPrj).Select(i => i.IsnCabinet).Order();
        Assert.Equal(new[] { first, second }.Order(), cabinets);
    }

    [Theory]
    [InlineData("markPrjFolderItemAsRead", "PRJ")]
    [InlineData("markDocFolderItemAsRead", "DOC")]
    [InlineData("markDosFolderItemAsRead", "DOS")]
    public async Task MarkReadTouchesOnlyUsersItemsOfKind(string field, string kind)
    {
        var cabinet = Big();
        var user = _host.Add(new UserCl { OracleId = Uid(), UnrestrictedAccess = 1, IsnCabinet = cabinet })[0];
        var items = _host.Add(new FolderItem { Kind = kind, IsnCabinet = cabinet }, new FolderItem { Kind = kind, IsnCabinet = cabinet + 1 }, new FolderItem { Kind = "X", IsnCabinet = cabinet });
        await Mutate(user.OracleId, $"{field}(input: {{ids: [{string.Join(",", items.Select(i => i.IsnFolderItem))}]}})");

        Assert.Equal(new long[] { 1, 0, 0 }, items.Select(i => _host.Find<FolderItem>(i.IsnFolderItem).IsRead));
    }

    [Fact]
    public async Task ReturnPrjNumAndSetLastPrjExec()
    {
        var (user, group, author) = (_host.User(), Group(), Uid());
        var login = user.OracleId;
        string Call(string oper, string freeNum) => $"returnPrjNum(input: {{dueDocgroup: \"{group}\", year: 2024, orderNum: 12, oper: \"{oper}\", freeNum: {freeNum}}})";
        Assert.Equal("12-P", S(await Mutate(login, Call("FREE", "\"12-P\"")), "returnPrjNum"));
        Assert.Single(_host.All<FreeNumber>(), n => n.DueDocgroup == group && n.Kind == "PRJ" && n.OrderNum == 12);
        Assert.Equal("12-P", S(await Mutate(login, Call("TAKE", "null")), "returnPrjNum"));
        Assert.Equal("PRJ_NUM_NOT_FREE", await Refused(login, $"mutation {{ {Call("TAKE", "null")} }}"));

        var prjs = _host.Add(new PrjRc(), new PrjRc());
        _host.Add(new PrjExec { IsnPrj = prjs[0].IsnPrj, DuePerson = Uid(), IsAuthor = 1 }, new PrjExec { IsnPrj = prjs[1].IsnPrj, DuePerson = Uid() }, new PrjExec { IsnPrj = prjs[1].IsnPrj, DuePerson = author, IsAuthor = 1 });
        await Mutate(login, $"a: setLastPrjExec(input: {{id: {prjs[0].IsnPrj}}}) b: setLastPrjExec(input: {{id: {prjs[1].IsnPrj}}})");
        Assert.Equal(author, Assert.Single(_host.All<CustomStorage>(), s => s.IsnUser == user.IsnLclassif && s.ValueId == "LastPrjExec").Value);
    }

    [Fact]
    public async Task Contact2DepartmentMakesItOnce()
    {
        var (login, contact) = (_host.User().OracleId, _host.Add(new Contact { Surname = Uid() })[0]);
        var query = $"contact2Department(input: {{id: {contact.IsnContact}}}) {{ due classifName isnContact }}";
        var (first, second) = (At(await Mutate(login, query), "contact2Department"), At(await Mutate(login, query), "contact2Department"));

        Assert.Equal((contact.Surname, contact.IsnContact), (S(first, "classifName"), L(first, "isnContact")));
        Assert.Equal(S(first, "due"), S(second, "due"));
        Assert.Contains("Contact not found", await Refused(login, "mutation { contact2Department(input: {id: -1}) { due } }", "message"));
    }

    [Theory]
    [InlineData("Up", 0)]
    [InlineData("Down", 2)]
    public async Task ChangeRecordWeightSwapsWithNeighbour(string direction, int neighbour)
    {
        var weight = Big();
        var contacts = _host.Add(Enumerable.Range(0, 3).Select(i => new Contact { Weight = weight + i }).ToArray());
        var data = await Mutate(_host.User().OracleId, $"changeRecordWeight(input: {{entityType: \"CONTACT\", isnObj: {contacts[1].IsnContact}, direction: {direction}, columnName: \"WEIGHT\"}})");

        Assert.Equal(weight + neighbour, L(data, "changeRecordWeight"));
        Assert.Equal(weight + 1, _host.Find<Contact>(contacts[neighbour].IsnContact).Weight);
    }

    [Fact]
    public async Task ResSignStampAndUserListsComeFromStoredRows()
    {
        var (user, other, list, a, b, c) = (_host.User(), _host.User(), Big(), Uid(), Uid(), Uid());
        var resolution = _host.Add(new Resolution { SignerDue = "0.1.", SignDate = new DateTime(2024, 3, 5, 0, 0, 0, DateTimeKind.Utc) })[0];
        _host.Add(new UserListItem { IsnList = list, IsnUser = user.IsnLclassif, Due = a }, new UserListItem { IsnList = list + 1, IsnUser = user.IsnLclassif, Due = b },
            new UserListItem { IsnList = list, IsnUser = other.IsnLclassif, Due = c });
        var data = await _host.DataAsync(user.OracleId, $@"{{ getResolution(isnResolution: {resolution.IsnResolution}) {{ getResSignStamp {{ signerDue signDate }} }}
            a: checkDocgroupInUserLists(listId: {list}, dueDocgroup: ""{a}"") b: checkDocgroupInUserLists(dueDocgroup: ""{b}"")
            c: checkDocgroupInUserLists(listId: {list}, dueDocgroup: ""{b}"") d: checkDocgroupInUserLists(dueDocgroup: ""{c}"") }}");

        Assert.Equal("0.1.", S(data, "getResolution.getResSignStamp.signerDue"));
        Assert.StartsWith("2024-03-05", S(data, "getResolution.getResSignStamp.signDate"));
        Assert.Equal(new[] { true, true, false, false }, "abcd".Select(k => At(data, k.ToString()).GetBoolean()));
    }

    [Fact]
    public async Task RememberVisitedStoresVisitOnce()
    {
        var (user, isnDoc) = (_host.User(), Big());
        var session = _host.Add(new WapiSession { IsnUser = user.IsnLclassif, SessionId = Uid() })[0];
        var remember = $"rememberVisitedDuringSession(input: {{isnDoc: {isnDoc}, kindDoc: 3}})";
        await Mutate(user.OracleId, $"a: {remember} b: {remember}");

        var visit = Assert.Single(_host.All<VisitedRc>(), v => v.IsnDoc == isnDoc);
        Assert.Equal((user.IsnLclassif, session.SessionId, 3L), (visit.IsnUser, visit.SessionId, visit.KindDoc));
    }
}
