/*
 * Starts one in-process test host through WebApplicationFactory<Program> and shares it with every
 * test class in the "host" collection. Add, Find and All each open their own DI scope, so every
 * call gets a fresh DataContext and reads what earlier calls saved. PostAsync sends a GraphQL body
 * to gql/query with the login as the bearer token and returns the parsed response root. DataAsync
 * also asserts that the response has no errors.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Briraria.Delo.GraphQL.Module.Tests;

/// <summary>One started host for the whole run, over the database that .ci/run prepares.</summary>
public class HostFixture : IDisposable
{
    public const string VerifyRightsHeader = "X-Verify-Rights";

    private readonly WebApplicationFactory<Program> _factory = new();

    public HttpClient Client(string login = null)
    {
        var client = _factory.CreateClient();
        if (login != null)
        {
            // The login string itself becomes the token, as in "Authorization: Bearer <login>".
            // With a null login, no Authorization header is sent.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login);
        }

        return client;
    }

    /// <summary>Stores the rows through the host's own DataContext.</summary>
    public T[] Add<T>(params T[] rows) where T : class
    {
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DataContext>();
        context.AddRange(rows);
        context.SaveChanges();
        // SaveChanges has already run, so callers read keys such as IsnLclassif from these
        // returned rows.
        return rows;
    }

    public T Find<T>(object key) where T : class
    {
        using var scope = _factory.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<DataContext>().Find<T>(key);
    }

    public List<T> All<T>() where T : class
    {
        using var scope = _factory.Services.CreateScope();
        // ToList runs the query before the scope and its context are disposed.
        return scope.ServiceProvider.GetRequiredService<DataContext>().Set<T>().ToList();
    }

    /// <summary>A stored user with a login of its own; unrestricted unless told.</summary>
    public UserCl User(string name = "Ivanov I.I.", long unrestrictedAccess = 1)
        => Add(new UserCl { ClassifName = name, OracleId = Guid.NewGuid().ToString("N"), UnrestrictedAccess = unrestrictedAccess })[0];

    public async Task<JsonElement> PostAsync(string login, string query, object variables = null, bool verifyRights = false)
    {
        using var client = Client(login);
        if (verifyRights)
        {
            client.DefaultRequestHeaders.Add(VerifyRightsHeader, "1");
        }

        var body = JsonSerializer.Serialize(new { query, variables });
        var response = await client.PostAsync("gql/query", new StringContent(body, Encoding.UTF8, "application/json"));
        // The body is parsed whatever the status code, so a body that is not JSON makes Parse
        // throw.
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>The data of a query that must succeed.</summary>
    public async Task<JsonElement> DataAsync(string login, string query, object variables = null)
    {
        var result = await PostAsync(login, query, variables);
        // The text of the errors property becomes the assertion's failure message.
        Assert.False(result.TryGetProperty("errors", out var errors), errors.ToString());
        return result.GetProperty("data");
    }

    public void Dispose() => _factory.Dispose();
}

/// <summary>
/// xUnit gives classes marked [Collection("host")] this single fixture and runs them one after
/// another.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
