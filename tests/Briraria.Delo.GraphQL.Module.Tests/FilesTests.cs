using System.Net;
using System.Text;
using System.Text.Json;
using Briraria.Delo.Platform.Storage.Model;
using Xunit;
using static Briraria.Delo.GraphQL.Module.Tests.FilesTests;

namespace Briraria.Delo.GraphQL.Module.Tests;

[Collection("host")]
public class FilesTests
{
    private readonly HostFixture _host;

    public FilesTests(HostFixture host) => _host = host;

    /// <summary>The value at a dotted path, as its text.</summary>
    public static string At(JsonElement e, string path) => path.Split('.').Aggregate(e, (x, p) => x.GetProperty(p)).ToString();

    /// <summary>The numbers and booleans of a JSON text as 0 and 1, in order.</summary>
    public static string Bits(string json) => string.Concat(json.Replace("true", "1").Replace("false", "0").Where(c => c is '0' or '1'));

    private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

    private RefFile File(string text, long lockFlag = 0) => _host.Add(new RefFile { Contents = Bytes(text), LockFlag = lockFlag })[0];

    private byte[] Contents(string id) => _host.Find<RefFile>(long.Parse(id)).Contents;

    private async Task<string> HandleAsync(string login, object id) => At(await _host.DataAsync(login, $"{{ getRefFile(isnRefFile: {id}) {{ contents }} }}"), "getRefFile.contents");

    private Task<HttpResponseMessage> GetAsync(string login, string handle, string route = "gql/blob") => _host.Client(login).GetAsync($"{route}?serializedHandle={Uri.EscapeDataString(handle)}");

    private async Task<byte[]> DownloadAsync(string login, string handle, string route = "gql/blob") => await (await GetAsync(login, handle, route)).Content.ReadAsByteArrayAsync();

    [Fact]
    public async Task DownloadGivesTheBytesAndStoresTheView()
    {
        var user = _host.User();
        var file = File("content");
        var handle = await HandleAsync(user.OracleId, file.IsnRefFile);
        Assert.Equal(file.Contents, await DownloadAsync(user.OracleId, handle));
        Assert.Equal(file.Contents, await DownloadAsync(user.OracleId, handle, "gql/blob/download"));
        Assert.Equal(2, _host.All<Viewprot>().Count(v => v.RefIsn == file.IsnRefFile && v.IsnUser == user.IsnLclassif && v.ProtId == "F" && v.OperComment == null));
        Assert.Equal(2, _host.All<EvntQueueItem>().Count(e => e.ObjectId == file.IsnRefFile.ToString() && e.Flags == null));
    }

    [Fact]
    public async Task DownloadFailuresAndTheirViews()
    {
        var user = _host.User();
        var handle = $"IRefFile:Contents:{File("x").IsnRefFile}";
        var anonymous = await GetAsync(null, handle);
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.Contains("no credentials", anonymous.Headers.WwwAuthenticate.ToString());
        Assert.Contains("\"code\":\"LOGIN9\"", Encoding.UTF8.GetString(await DownloadAsync(_host.User("P", 0).OracleId, handle)));

        Assert.Equal(HttpStatusCode.BadRequest, (await GetAsync(user.OracleId, "garbage")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await GetAsync(user.OracleId, "IRefFile:Contents:abc")).StatusCode);
        Assert.DoesNotContain(_host.All<Viewprot>(), v => v.IsnUser == user.IsnLclassif);
        Assert.Equal(HttpStatusCode.BadRequest, (await GetAsync(user.OracleId, $"IRefFile:Contents:{long.MaxValue}")).StatusCode);
        var view = Assert.Single(_host.All<Viewprot>(), v => v.IsnUser == user.IsnLclassif);
        Assert.Equal((long.MaxValue, $"RefFile {long.MaxValue} not found."), (view.RefIsn, view.OperComment));
    }

    [Fact]
    public async Task UploadedBytesDownloadUnchanged()
    {
        var login = _host.User().OracleId;
        async Task<JsonElement> UploadAsync(string mutation, byte[] content)
        {
            var operations = JsonSerializer.Serialize(new { query = $"mutation($f: String) {{ {mutation} {{ refFile {{ isnRefFile }} }} }}", variables = new { f = "" } });
            var form = new MultipartFormDataContent { { new StringContent(operations), "operations" }, { new StringContent("{\"0\":[\"variables.f\"]}"), "map" }, { new ByteArrayContent(content), "0", "up.bin" } };
            return JsonDocument.Parse(await (await _host.Client(login).PostAsync("gql/blob/upload", form)).Content.ReadAsStringAsync()).RootElement;
        }

        byte[] first = [0, 255, 1, 128, 10], second = [7, 0, 200];
        var id = At(await UploadAsync("createRefFile(input: {contents: $f})", first), "data.createRefFile.refFile.isnRefFile");
        Assert.Equal(first, await DownloadAsync(login, await HandleAsync(login, id)));
        await UploadAsync($"updateRefFile(input: {{isnRefFile: {id}, contents: $f}})", second);
        Assert.Equal(second, Contents(id));
    }

    [Fact]
    public async Task CopyFromFileCopiesFileAndSignature()
    {
        var login = _host.User().OracleId;
        var source = File("original");
        var eds = _host.Add(new RefFileEds { IsnRefFile = source.IsnRefFile, EdsData = new RefFileEdsEdsData { EdsData = [1, 2, 3] } })[0];
        var data = await _host.DataAsync(login, $@"mutation {{ f: createRefFile(input: {{contents: ""CopyFromFile#RefFile#{source.IsnRefFile}""}}) {{ refFile {{ isnRefFile }} }}
            e: createRefFileEds(input: {{isnRefFile: 1, edsData: ""CopyFromFile#RefFileEds#{eds.IsnRefFileEds}""}}) {{ refFileEds {{ edsData }} }} }}");
        Assert.Equal(source.Contents, Contents(At(data, "f.refFile.isnRefFile")));
        Assert.Equal(new byte[] { 1, 2, 3 }, await DownloadAsync(login, At(data, "e.refFileEds.edsData")));
    }

    [Theory]
    [InlineData("CopyFromFile#RefFile#0")]
    [InlineData("CopyFromFile#DocRc#{0}")]
    [InlineData("CopyFrom#RefFile#{0}")]
    public async Task RefusedSourceIsStoredAsText(string format)
    {
        var text = string.Format(format, File("source").IsnRefFile);
        var data = await _host.DataAsync(_host.User().OracleId, $@"mutation {{ createRefFile(input: {{contents: ""{text}""}}) {{ refFile {{ isnRefFile }} }} }}");
        Assert.Equal(Bytes(text), Contents(At(data, "createRefFile.refFile.isnRefFile")));
    }

    [Fact]
    public async Task LockAndUnlockRefFiles()
    {
        var login = _host.User().OracleId;
        var (a, b) = (File("a").IsnRefFile, File("b").IsnRefFile);
        await _host.DataAsync(login, $"mutation {{ lockRefFiles(input: {{ids: [{a}, {b}]}}) }}");
        Assert.Equal((1, 1), (_host.Find<RefFile>(a).LockFlag, _host.Find<RefFile>(b).LockFlag));
        await _host.DataAsync(login, $"mutation {{ unlockRefFiles(input: {{ids: [{b}]}}) }}");
        Assert.Equal((1, 0), (_host.Find<RefFile>(a).LockFlag, _host.Find<RefFile>(b).LockFlag));
    }

    [Fact]
    public async Task AddAndPrepareMainFile()
    {
        var login = _host.User().OracleId;
        var prj = _host.Add(new PrjRc { Annotat = "Order", Securlevel = 1 })[0].IsnPrj;
        _host.Add(new PrjExec { IsnPrj = prj, DuePerson = "0.A.", IsAuthor = 1 });
        var temp = _host.Add(new TempRc())[0].IsnTempRc;
        const string fields = "isnRefFile isnRefDoc duePerson isMain refFileType securlevel";
        var data = await _host.DataAsync(login, $@"mutation {{ p: addMainFile(arg: {{isnPrj: {prj}}}) {{ {fields} }}
            t: addMainFile(arg: {{isnTempRc: {temp}, dueDocgroup: ""DG"", duePerson: ""0.B."", securlevel: 2, accessMode: List, accessList: [""0.C."", ""0.D.""]}}) {{ {fields} }} }}");
        Assert.EndsWith($"\"isnRefDoc\":{prj},\"duePerson\":\"0.A.\",\"isMain\":1,\"refFileType\":3,\"securlevel\":1}}", At(data, "p"));
        Assert.Equal(Bytes("Order"), Contents(At(data, "p.isnRefFile")));
        Assert.EndsWith($"\"isnRefDoc\":{temp},\"duePerson\":\"0.B.\",\"isMain\":1,\"refFileType\":2,\"securlevel\":2}}", At(data, "t"));
        var id = long.Parse(At(data, "t.isnRefFile"));
        Assert.Equal(["0.C.", "0.D."], _host.All<RefFileAccess>().Where(a => a.IsnRefFile == id).Select(a => a.Due).Order());
        Assert.Equal("DG", _host.Find<TempRc>(temp).DueDocgroup);

        var copy = await _host.DataAsync(login, $"mutation {{ prepareMainFile(arg: {{id: {At(data, "p.isnRefFile")}}}) {{ isnRefFile isnRefDoc refFileType }} }}");
        Assert.EndsWith($"\"isnRefDoc\":{prj},\"refFileType\":3}}", At(copy, "prepareMainFile"));
        Assert.NotEqual(At(data, "p.isnRefFile"), At(copy, "prepareMainFile.isnRefFile"));
        Assert.Equal(Bytes("Order"), Contents(At(copy, "prepareMainFile.isnRefFile")));
    }

    [Fact]
    public async Task RestoreRefFileVersion()
    {
        var login = _host.User().OracleId;
        var file = File("v2", lockFlag: 1);
        var old = _host.Add(new RefFile { Contents = Bytes("v1"), IsnVersionOf = file.IsnRefFile })[0];
        await _host.DataAsync(login, $@"mutation {{ restoreRefFileVersion(input: {{id: {old.IsnRefFile}, description: ""d"", versionNote: ""n"", releaseLock: true}}) }}");
        var restored = _host.Find<RefFile>(file.IsnRefFile);
        Assert.Equal(("v1", "d", "n", 0L), (Encoding.UTF8.GetString(restored.Contents), restored.Description, restored.VersionNote, restored.LockFlag));
        Assert.Contains(_host.All<RefFile>(), f => f.IsnVersionOf == file.IsnRefFile && f.Contents.SequenceEqual(Bytes("v2")));

        var refused = await _host.PostAsync(login, $"mutation {{ restoreRefFileVersion(input: {{id: {file.IsnRefFile}}}) }}");
        Assert.Contains("is not a version", At(refused.GetProperty("errors")[0], "message"));
    }

    [Fact]
    public async Task RefFileNamesAndCounts()
    {
        var group = Random.Shared.Next(1_000_000, int.MaxValue);
        var files = _host.Add(new RefFile { Description = "Report.DOCX", GrStorage = group }, new RefFile { Description = "scan.pdf", GrStorage = group });
        var data = await _host.DataAsync(_host.User().OracleId, $"{{ refFileNames(isnRefFiles: [{files[1].IsnRefFile}, {files[0].IsnRefFile}]) {{ isnRefFile name fileType }} refFilesCount {{ grStorage count }} }}");
        var names = data.GetProperty("refFileNames").EnumerateArray().Select(n => $"{At(n, "isnRefFile")}:{At(n, "name")}:{At(n, "fileType")}");
        Assert.Equal($"{files[1].IsnRefFile}:scan.pdf:pdf {files[0].IsnRefFile}:Report.DOCX:docx", string.Join(" ", names));
        Assert.Contains($"{{\"grStorage\":{group},\"count\":2}}", At(data, "refFilesCount"));
    }

    [Theory]
    [InlineData("FilesOnly", "a.txt")]
    [InlineData("FilesAndSignatures", "a.txt a.sig")]
    public async Task BuildRefFileFromFdulz(string loadMode, string expected)
    {
        var data = await _host.DataAsync(_host.User().OracleId, $@"{{ buildRefFileFromFdulz(arg: {{loadMode: {loadMode}, files: [{{name: ""a.txt"", content: ""t""}}], signatures: [{{name: ""a.sig""}}]}}) {{ description }} }}");
        Assert.Equal(expected, string.Join(" ", data.GetProperty("buildRefFileFromFdulz").EnumerateArray().Select(f => At(f, "description"))));
    }

    [Fact]
    public async Task AclFollowsOwnerAndLock()
    {
        var doc = _host.Add(new DocRc())[0].IsnDoc;
        var prj = _host.Add(new PrjRc())[0].IsnPrj;
        var files = _host.Add(
            new RefFile { RefFileType = RefFileOwnerKind.DocRc, IsnRefDoc = doc },
            new RefFile { RefFileType = RefFileOwnerKind.DocRc, IsnRefDoc = doc, LockFlag = 1 },
            new RefFile { RefFileType = RefFileOwnerKind.PrjRc, IsnRefDoc = prj },
            new RefFile { RefFileType = 9, IsnRefDoc = doc });
        const string fields = "canReadContent canDelete canEdit canEditContent canEditDontdelFlag canEditLockFlag canEncrypt canSign canVerify canCopy";
        var data = await _host.DataAsync(_host.User().OracleId, $"{{ {string.Concat(files.Select((f, i) => $"f{i}: getRefFile(isnRefFile: {f.IsnRefFile}) {{ acl {{ {fields} }} }} "))}}}");
        Assert.Equal(["1111111111", "1010110111", "1111011111", "0000000000"], files.Select((_, i) => Bits(At(data, $"f{i}.acl"))));
    }

    [Fact]
    public async Task HasReadProtAfterMarkReadProt()
    {
        var (reader, other) = (_host.User().OracleId, _host.User().OracleId);
        var id = File("read me").IsnRefFile;
        async Task<string> HasReadProtAsync(string login) => At(await _host.DataAsync(login, $"{{ getRefFile(isnRefFile: {id}) {{ prot {{ hasReadProt }} }} }}"), "getRefFile.prot.hasReadProt");
        Assert.Equal("0", await HasReadProtAsync(reader));
        await _host.DataAsync(reader, $@"mutation {{ markReadProt(input: {{tableId: ""F"", refIsn: {id}}}) }}");
        Assert.Equal(("1", "0"), (await HasReadProtAsync(reader), await HasReadProtAsync(other)));
    }
}

[Collection("host")]
public class ProjectRightsTests
{
    private readonly HostFixture _host;

    public ProjectRightsTests(HostFixture host) => _host = host;

    [Fact]
    public async Task PrjRcRightsDifferByState()
    {
        var ids = new[] { 0, 2 }.Select(status => _host.Add(new PrjRc { Status = status })[0].IsnPrj);
        var query = string.Concat(ids.Select((id, i) => $@"a{i}: getPrjRc(isnPrj: {id}) {{ acl {{ canAddFile allowFileChange }} }} r{i}: hasPrjRcRights(isnPrj: {id}, prjRcRights: [""AllowFileChange"", ""CanAddFile"", ""Other""]) {{ allowed }} "));
        var data = await _host.DataAsync(_host.User().OracleId, $"{{ {query}}}");
        Assert.Equal(("11110", "00000"), (Bits(At(data, "a0.acl") + At(data, "r0")), Bits(At(data, "a1.acl") + At(data, "r1"))));
    }

    [Fact]
    public async Task RestrictedUserAddsFilesAsExecutorOrVisaPerson()
    {
        var due = $"0.{Guid.NewGuid():N}.";
        var prj = _host.Add(new PrjRc { Status = 1 })[0].IsnPrj;
        _host.Add(new PrjExec { IsnPrj = prj, DuePerson = due });
        var visa = _host.Add(new PrjVisaSign { IsnPrj = prj, DuePerson = due })[0].IsnPrjVisaSign;
        var query = $"{{ getPrjVisaSign(isnPrjVisaSign: {visa}) {{ acl {{ canAddFile }} }} getPrjRc(isnPrj: {prj}) {{ acl {{ canAddFile }} }} }}";
        foreach (var (dueDep, expected) in new[] { (due, "11"), ("0.OTHER.", "00") })
        {
            var login = _host.Add(new UserCl { OracleId = Guid.NewGuid().ToString("N"), DueDep = dueDep })[0].OracleId;
            var data = await _host.PostAsync(login, query, verifyRights: true);
            Assert.Equal(expected, At(data, "data.getPrjVisaSign.acl.canAddFile") + At(data, "data.getPrjRc.acl.canAddFile"));
        }
    }
}
