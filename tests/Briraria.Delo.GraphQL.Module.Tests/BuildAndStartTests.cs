/*
 * Integration tests that call a running host through the shared HostFixture. Some send raw HTTP
 * requests with its client, and others send GraphQL documents as a given user through DataAsync or
 * PostAsync, then inspect the returned JSON. They cover the info routes, the GraphiQL page, the
 * database check, anonymous and signed-in access, refusal of mixed operation types, the error
 * kinds of errorSampleMutation and the exception text from GetAllMessagesForLog.
 */
using System.Net;
using System.Text;
using Briraria.Delo.GraphQL.Module.Extensions;
using Xunit;

namespace Briraria.Delo.GraphQL.Module.Tests;

/// <summary>
/// xUnit gives every class in the "host" collection the same HostFixture and does not run their
/// tests in parallel with each other.
/// </summary>
[Collection("host")]
public class BuildAndStartTests
{
    private readonly HostFixture _host;

    public BuildAndStartTests(HostFixture host) => _host = host;

    [Theory]
    [InlineData("gql/query/info")]
    [InlineData("gql/blob/info")]
    public async Task InfoAnswersOnBothRoutes(string route)
    {
        var text = await _host.Client().GetStringAsync(route);
        // The same text is expected from both routes, so both must report the schema whose query
        // type is "_Query".
        Assert.Contains("\"queryType\":\"_Query\"", text);
    }

    [Fact]
    public async Task GraphiQLPagePointsAtGqlQuery()
        => Assert.Contains("/gql/query", await _host.Client().GetStringAsync("ui/graphiql"));

    [Fact]
    public async Task CheckDbAnswersWhenPostgreSqlDoes()
    {
        var response = await _host.Client().GetAsync("gql/query/check-db");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task AnonymousCallerGetsTheSchemaAndNothingElse()
    {
        // A null login still gets an introspection answer.
        var schema = await _host.DataAsync(null, "{ __schema { queryType { name } } }");
        Assert.Equal("_Query", schema.GetProperty("__schema").GetProperty("queryType").GetProperty("name").GetString());

        // The request is posted through the plain client with no user, so it carries no
        // credentials and must get 401 with a WWW-Authenticate header that mentions this.
        var response = await _host.Client().PostAsync("gql/query", new StringContent("{\"query\":\"{ getCurrentUserCl { classifName } }\"}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Contains("no credentials", response.Headers.WwwAuthenticate.ToString());
    }

    [Fact]
    public async Task SignedInUserGetsItselfAndARestrictedOneNeedsTheVerifyRightsHeader()
    {
        var user = _host.User("Sidorov S.S.");
        var data = await _host.DataAsync(user.OracleId, "{ getCurrentUserCl { classifName } }");
        Assert.Equal("Sidorov S.S.", data.GetProperty("getCurrentUserCl").GetProperty("classifName").GetString());

        var restricted = _host.User("Petrov P.P.", 0);
        // This user is refused with code LOGIN9, and the message names the user, until the same
        // query is sent with verifyRights: true.
        var refused = await _host.PostAsync(restricted.OracleId, "{ getCurrentUserCl { classifName } }");
        var error = refused.GetProperty("errors")[0];
        Assert.Equal("LOGIN9", error.GetProperty("extensions").GetProperty("code").GetString());
        Assert.Contains("Petrov P.P.", error.GetProperty("message").GetString());

        var verified = await _host.PostAsync(restricted.OracleId, "{ getCurrentUserCl { classifName } }", verifyRights: true);
        Assert.Equal("Petrov P.P.", verified.GetProperty("data").GetProperty("getCurrentUserCl").GetProperty("classifName").GetString());
    }

    [Fact]
    public async Task QueryAndMutationInOneDocumentAreRefused()
    {
        var user = _host.User();
        // The document holds both a query and a mutation, so the first error's message must match
        // this text exactly.
        var result = await _host.PostAsync(user.OracleId, "query { getCurrentUserCl { classifName } } mutation { errorSampleMutation(arg: {id: 4}) }");
        Assert.Equal("Не допускается более 1 типа операций в батче.", result.GetProperty("errors")[0].GetProperty("message").GetString());
    }

    [Theory]
    [InlineData(1, "OTHER_0")]
    [InlineData(2, "Пример системной ошибки.")]
    [InlineData(3, "TIMEOUT")]
    [InlineData(4, "1 - бизнес-ошибка")]
    public async Task ErrorSampleMutationAnswersEachKindOfError(long id, string expected)
    {
        var user = _host.User();
        var result = await _host.PostAsync(user.OracleId, $"mutation {{ errorSampleMutation(arg: {{id: {id}}}) }}");
        var error = result.GetProperty("errors")[0];
        // The message and the raw extensions JSON are joined, so the expected text may appear in
        // either of them.
        Assert.Contains(expected, error.GetProperty("message").GetString() + error.GetProperty("extensions").GetRawText());
        if (id == 1)
        {
            // Only id 1 also checks extensions.code exactly.
            Assert.Equal("OTHER_0", result.GetProperty("errors")[0].GetProperty("extensions").GetProperty("code").GetString());
        }
    }

    [Fact]
    public void GetAllMessagesForLogListsOuterThenInner()
    {
        var exception = new InvalidOperationException("outer", new ArgumentException("inner"));
        var text = exception.GetAllMessagesForLog();
        // The ^ anchor requires the outer message and its type to open the text, and the inner
        // exception follows on its own line.
        Assert.Matches("^outer \\(тип: System.InvalidOperationException\\)", text);
        Assert.Contains("\nInner exception: inner (тип: System.ArgumentException)", text);
    }
}
