using System.Text.Json;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Xunit;

namespace Briraria.Delo.GraphQL.Module.Tests;

[Collection("host")]
public class UsersTests
{
    private readonly HostFixture _host;

    public UsersTests(HostFixture host) => _host = host;

    private static long NewIsn() => Random.Shared.NextInt64(1_000_000, long.MaxValue / 2);

    /// <summary>The data of a request that must succeed, sent with the verify-rights flag so a restricted user gets through.</summary>
    private async Task<JsonElement> DataAsync(UserCl user, string query)
    {
        var result = await _host.PostAsync(user.OracleId, query, verifyRights: true);
        Assert.False(result.TryGetProperty("errors", out var errors), errors.ToString());
        return result.GetProperty("data");
    }

    [Fact]
    public async Task UserParmsFallBackToTheDefaults()
    {
        var user = _host.User();
        var other = _host.User();
        string own = Guid.NewGuid().ToString("N"), byDefault = Guid.NewGuid().ToString("N");
        _host.Add(
            new UserParms { IsnUser = user.IsnLclassif, ParmName = own, ParmValue = "mine" },
            new UserParms { IsnUser = UserParmsSet.DefaultsUserId, ParmName = own, ParmValue = "default" },
            new UserParms { IsnUser = UserParmsSet.DefaultsUserId, ParmName = byDefault, ParmValue = "default2" });

        var data = await DataAsync(user, $"{{ mine: getUserParmsWithDefaults(parmNames: [\"{own}\", \"{byDefault}\"]) {{ parmValue }} "
            + $"his: getUserParmsWithDefaults(isnUser: {other.IsnLclassif}, parmNames: [\"{own}\"]) {{ parmValue }} }}");

        Assert.Equal(new[] { "mine", "default2" }, data.GetProperty("mine").EnumerateArray().Select(p => p.GetProperty("parmValue").GetString()));
        Assert.Equal("default", data.GetProperty("his")[0].GetProperty("parmValue").GetString());
    }

    [Theory]
    [InlineData(1, 1)]
    [InlineData(0, 0)]
    public async Task AclOnOthersRowsFollowsUnrestrictedAccess(long unrestricted, int expected)
    {
        var user = _host.User("Acl", unrestricted);
        var other = _host.User();
        var sessions = _host.Add(new WapiSession { IsnUser = other.IsnLclassif, SessionId = "s1" }, new WapiSession { IsnUser = user.IsnLclassif, SessionId = "s2" });

        var data = await DataAsync(user, $"{{ other: getWapiSession(isnWapiSession: {sessions[0].IsnWapiSession}) {{ acl {{ canDelete }} }} "
            + $"own: getWapiSession(isnWapiSession: {sessions[1].IsnWapiSession}) {{ acl {{ canDelete }} }} "
            + $"otherUser: getUserCl(isnLclassif: {other.IsnLclassif}) {{ acl {{ canEdit }} }} "
            + $"self: getUserCl(isnLclassif: {user.IsnLclassif}) {{ acl {{ canEdit }} }} }}");

        Assert.Equal(expected, data.GetProperty("other").GetProperty("acl").GetProperty("canDelete").GetInt32());
        Assert.Equal(expected, data.GetProperty("otherUser").GetProperty("acl").GetProperty("canEdit").GetInt32());
        Assert.Equal(1, data.GetProperty("own").GetProperty("acl").GetProperty("canDelete").GetInt32());
        Assert.Equal(1, data.GetProperty("self").GetProperty("acl").GetProperty("canEdit").GetInt32());
    }

    [Fact]
    public async Task UserLockIsTakenCheckedAndFreed()
    {
        var (holder, other) = (_host.User(), _host.User());
        var id = NewIsn();
        var args = $"objectId: {id}, objectKind: \"DOC_RC\"";
        string Lock(JsonElement e) => $"{e.GetProperty("uisn")}/{e.GetProperty("res")}";
        var held = $"{holder.IsnLclassif}/-1";

        Assert.Equal($"{holder.IsnLclassif}/0", Lock((await DataAsync(holder, $"{{ takeUserLock({args}) {{ uisn res }} }}")).GetProperty("takeUserLock")));
        Assert.Equal(held, Lock((await DataAsync(holder, $"{{ checkInWeb({args}) {{ uisn res }} }}")).GetProperty("checkInWeb")));
        Assert.Equal(held, Lock((await DataAsync(other, $"{{ takeUserLock({args}) {{ uisn res }} }}")).GetProperty("takeUserLock")));
        Assert.Equal(held, Lock((await DataAsync(other, $"{{ hasUserLock({args}) {{ uisn res }} }}")).GetProperty("hasUserLock")));
        Assert.Equal(new[] { holder.IsnLclassif }, _host.All<Checkin>().Where(c => c.IsnObj == id).Select(c => c.IsnUser));

        Assert.Equal(0, (await DataAsync(other, $"{{ freeUserLock({args}) }}")).GetProperty("freeUserLock").GetInt64());
        Assert.Equal(1, (await DataAsync(holder, $"{{ checkOutWeb({args}) }}")).GetProperty("checkOutWeb").GetInt64());
        Assert.Equal("/0", Lock((await DataAsync(other, $"{{ hasUserLock({args}) {{ uisn res }} }}")).GetProperty("hasUserLock")));
    }

    [Fact]
    public async Task FileChangesSubscriptionIsStoredCheckedAndRemoved()
    {
        var (user, other) = (_host.User(), _host.User());
        var isnPrj = NewIsn();

        var id = (await DataAsync(user, $"mutation {{ subscribeToFileChanges(input: {{isnPrj: {isnPrj}, checkAddress: 0}}) }}")).GetProperty("subscribeToFileChanges").GetInt64();
        var row = _host.Find<NtfyPrjFiles>(id);
        Assert.Equal((isnPrj, user.IsnLclassif, 0L, 1L), (row.IsnPrj, row.IsnUser, row.CheckAddress, row.AddAssistant));

        var query = $"{{ own: hasFileChangesSubscription(isnPrj: {isnPrj}) other: hasFileChangesSubscription(isnPrj: {isnPrj}, isnUser: {other.IsnLclassif}) }}";
        var data = await DataAsync(user, query);
        Assert.Equal((1L, 0L), (data.GetProperty("own").GetInt64(), data.GetProperty("other").GetInt64()));

        await DataAsync(user, $"mutation {{ unsubscribeFromFileChanges(input: {{isnPrj: {isnPrj}, isnUser: {user.IsnLclassif}}}) }}");
        Assert.Equal(0, (await DataAsync(user, query)).GetProperty("own").GetInt64());
        Assert.Null(_host.Find<NtfyPrjFiles>(id));
    }

    [Theory]
    [InlineData(null, "All", null, true)]
    [InlineData(3L, "All", null, false)]
    [InlineData(2L, "All", null, true)]
    [InlineData(2L, "List", "[\"0.A.\"]", true)]
    [InlineData(2L, "Personal", "[\"0.A.\"]", false)]
    [InlineData(2L, "Personal", "[\"0.A.1.\"]", true)]
    [InlineData(2L, "Personal", null, true)]
    public async Task FileSecurAccessFollowsLevelModeAndList(long? securlevel, string mode, string accesses, bool expected)
    {
        var root = $"0.{Guid.NewGuid():N}";
        var user = _host.Add(new UserCl { ClassifName = "Secur", OracleId = Guid.NewGuid().ToString("N"), UnrestrictedAccess = 1, DueDep = root + ".A.1." })[0];
        _host.Add(new UserSecur { IsnUser = user.IsnLclassif, Securlevel = 2 });
        var file = _host.Add(new RefFile { Description = "secur" })[0];
        _host.Add(new RefFileAccess { IsnRefFile = file.IsnRefFile, Due = user.DueDep });
        var list = accesses?.Replace("\"0.", $"\"{root}.") ?? "null";

        var data = await DataAsync(user, $"{{ hasFileSecurAccess(isnObj: {file.IsnRefFile}, kindObj: 3, dueDocgroup: \"0.\", securlevel: {securlevel?.ToString() ?? "null"}, accessMode: {mode}, accesses: {list}) {{ hasAccess }} }}");

        Assert.Equal(expected, data.GetProperty("hasFileSecurAccess").GetProperty("hasAccess").GetBoolean());
    }

    [Fact]
    public async Task StoredValuesAreWrittenReadAndJoined()
    {
        var (user, other) = (_host.User(), _host.User());
        var valueId = Guid.NewGuid().ToString("N");
        await DataAsync(user, $"mutation {{ writeWapiSessionStore(arg: {{valueId: \"{valueId}\", value: \"v1\"}}) }}");
        await DataAsync(user, $"mutation {{ writeWapiSessionStore(arg: {{valueId: \"{valueId}\", value: \"v2\"}}) }}");
        var read = $"{{ readWapiSessionStore(valueId: \"{valueId}\") }}";
        Assert.Equal("v2", (await DataAsync(user, read)).GetProperty("readWapiSessionStore").GetString());
        Assert.Equal("notfound", (await DataAsync(other, read)).GetProperty("readWapiSessionStore").GetString());
        Assert.Single(_host.All<WapiSessionStore>(), s => s.ValueId == valueId);

        _host.Add(
            new CustomStorage { IsnUser = user.IsnLclassif, ValueId = valueId, Value = "a" },
            new CustomStorage { IsnUser = null, ValueId = valueId, Value = "shared" },
            new CustomStorage { IsnUser = other.IsnLclassif, ValueId = valueId, Value = "his" },
            new CustomStorage { IsnUser = user.IsnLclassif, ValueId = "DeloWeb.Hotkeys", Value = "[{\"action\":\"a\"}" },
            new CustomStorage { IsnUser = user.IsnLclassif, ValueId = "DeloWeb.Hotkeys", Value = ",{\"action\":\"b\"}]" });
        var data = await DataAsync(user, $"{{ getCustomStorageValues(valueId: \"{valueId}\") hotKeys: loadHotKeys defaults: loadHotKeys(arg: 1) }}");
        Assert.Equal(new[] { "a", "shared" }, data.GetProperty("getCustomStorageValues").EnumerateArray().Select(v => v.GetString()));
        Assert.Equal("[{\"action\":\"a\"},{\"action\":\"b\"}]", data.GetProperty("hotKeys").GetString());
        Assert.Equal("[]", data.GetProperty("defaults").GetString());
    }

    [Fact]
    public async Task ProtocolRowsAreWrittenAndReadWithRights()
    {
        var (user, restricted) = (_host.User(), _host.User("Restricted", 0));
        var refIsn = NewIsn();
        var write = $"mutation {{ writeProt(input: {{tableId: \"PRJ_RC\", operId: \"E\", suboperId: \"1\", operDescribe: \"d\", refIsn: {refIsn}, operComment: \"c\", protInfo: \"p\", isnChannel: 5}}) }}";
        await DataAsync(user, write);
        await DataAsync(restricted, write);
        var mine = _host.All<Prot>().Single(p => p.RefIsn == refIsn && p.IsnUser == user.IsnLclassif);
        Assert.Equal(("PRJ_RC", "E", "1", "d", "c", "p", 5L), (mine.TableId, mine.OperId, mine.SuboperId, mine.OperDescribe, mine.OperComment, mine.ProtInfo, mine.IsnChannel));

        var query = $"{{ getProt(oper: \"E\", ownerRefIsns: [{refIsn}]) {{ isnUser }} other: getProt(oper: \"X\", ownerRefIsns: [{refIsn}]) {{ isnUser }} "
            + $"getProtView(oper: \"E\", inputs: [\"{refIsn},2\"]) {{ isnProt refIsn operId }} card: getProtView(oper: \"E\", inputs: [\"{refIsn},1\"]) {{ isnProt }} }}";
        var data = await DataAsync(user, query);
        Assert.Equal(2, data.GetProperty("getProt").GetArrayLength());
        Assert.Equal(0, data.GetProperty("other").GetArrayLength());
        Assert.Equal(mine.IsnProt, data.GetProperty("getProtView")[0].GetProperty("isnProt").GetInt64());
        Assert.Equal((2, 0), (data.GetProperty("getProtView").GetArrayLength(), data.GetProperty("card").GetArrayLength()));
        var seen = (await DataAsync(restricted, query)).GetProperty("getProt");
        Assert.Equal(restricted.IsnLclassif, Assert.Single(seen.EnumerateArray()).GetProperty("isnUser").GetInt64());

        await DataAsync(user, $"mutation {{ addViewprotWeb(input: {{protId: \"F\", refIsn: {refIsn}, operComment: \"seen\"}}) }}");
        var viewprot = (await DataAsync(user, $"{{ getViewprot(oper: \"F\", ownerRefIsns: [{refIsn}]) {{ isnUser operComment }} }}")).GetProperty("getViewprot");
        Assert.Equal((user.IsnLclassif, "seen"), (viewprot[0].GetProperty("isnUser").GetInt64(), viewprot[0].GetProperty("operComment").GetString()));

        var objectId = NewIsn().ToString();
        await DataAsync(user, $"mutation {{ addEvntQueueItem(input: {{kindEvent: 7, objectName: \"PrjRc\", objectId: \"{objectId}\", dueDocgroup: \"0.\", flags: \"F\"}}) }}");
        var item = Assert.Single(_host.All<EvntQueueItem>(), e => e.ObjectId == objectId);
        Assert.Equal((7L, "PrjRc", "0.", "F"), (item.KindEvent, item.ObjectName, item.DueDocgroup, item.Flags));
    }
}
