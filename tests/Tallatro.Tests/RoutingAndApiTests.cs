/*
 * Checks route configuration and the Refit-generated REST clients. The embedded defaults must give
 * an api/ path for every ApiRoute, and missing or blank routes must throw. The boards client must
 * send the expected path, query and JSON body. A recording HTTP handler replies with a set JSON
 * body and keeps each request for inspection. It also checks that MessageService prefixes each
 * message with a time stamp.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.Configuration;
using Refit;
using Tallatro.Client.Api;
using Tallatro.Core.Services;
using Tallatro.Routing;
using Tallatro.Shared.DTOs.Boards;
using Tallatro.Shared.Queries;
using Xunit;

namespace Tallatro.Tests;

public class RoutingAndApiTests
{
    [Fact]
    public void EmbeddedDefaults_ResolveEveryRoute()
    {
        var config = new ConfigurationBuilder().AddTallatroDefaults().Build();
        var routes = ApiRoutesOptions.From(config);

        Assert.False(string.IsNullOrWhiteSpace(config["Api:BaseUrl"]));
        foreach (var route in Enum.GetValues<ApiRoute>())
            Assert.StartsWith("api/", routes.Get(route));
        Assert.Equal("api/companies", routes.Get(ApiRoute.Companies));
    }

    [Fact]
    public void MissingOrBlankRoute_Throws()
    {
        // A whitespace route counts as missing, like the absent users key.
        var routes = new ApiRoutesOptions { Routes = { ["boards"] = "  " } };

        Assert.Throws<InvalidOperationException>(() => routes.Get(ApiRoute.Boards));
        Assert.Throws<InvalidOperationException>(() => routes.Get(ApiRoute.Users));
        // Naming a defaults file that is not there throws from AddTallatroDefaults itself.
        Assert.Throws<InvalidOperationException>(() => new ConfigurationBuilder().AddTallatroDefaults("missing.json"));
    }

    [Fact]
    public async Task BoardsApi_SendsPathQueryAndBody_ReadsPagedResult()
    {
        var handler = new RecordingHandler("""{"items":[{"id":7,"name":"TQBR"}],"totalCount":1,"page":2,"pageSize":10}""");
        var api = RestService.For<IBoardsApi>(new HttpClient(handler) { BaseAddress = new Uri("http://localhost/api/boards") });

        var page = await api.GetAsync(new PageQuery { Page = 2, PageSize = 10 });
        // PageQuery properties become query parameters under their own names, after the base
        // address path and a trailing slash.
        Assert.Equal("/api/boards/?Page=2&PageSize=10", handler.Requests[0].PathAndQuery);
        Assert.Equal(1, page.TotalCount);
        Assert.Equal("TQBR", Assert.Single(page.Items).Name);

        // Reply is replaced between calls so the create call reads back a single board.
        handler.Reply = """{"id":8,"name":"SPBFUT"}""";
        var created = await api.CreateAsync(new BoardCreateDto { Name = "SPBFUT" });
        Assert.Equal(HttpMethod.Post, handler.Requests[1].Method);
        Assert.Contains("\"name\":\"SPBFUT\"", handler.Requests[1].Body);
        Assert.Equal(8, created.Id);
    }

    [Fact]
    public void SendMessage_AddsMessageBehindTimeStamp()
    {
        var service = new MessageService();

        service.SendMessage("подключено");

        // The format is the time as [hh:mm:ss], a space, then the text.
        Assert.Matches(@"^\[\d{2}:\d{2}:\d{2}\] подключено$", Assert.Single(service.Messages));
    }

    private sealed class RecordingHandler(string reply) : HttpMessageHandler
    {
        public string Reply { get; set; } = reply;
        public List<(HttpMethod Method, string PathAndQuery, string Body)> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // A request without content is recorded with an empty body.
            var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct);
            Requests.Add((request.Method, request.RequestUri!.PathAndQuery, body));
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Reply, Encoding.UTF8, "application/json") };
        }
    }
}
