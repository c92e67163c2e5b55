// Replacement for the app's account server (www.evravel.example/sec/...) and tile server
// (tiles.example/mapimgs/...), which can't be had. The app reaches it as its http proxy, so it
// answers the absolute URLs. Answers are plain text, fields split by '^'.
// Purchases are checked by a real store server; here BuyTokens and VerifyPurchase refuse unless a
// test's own call has set AcceptsPurchases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class UserAccount
{
    public string PasswordHash { get; set; }
    public string Email { get; set; }
    /// <summary>Tokens ever bought.</summary>
    public int Balance { get; set; }
    /// <summary>Owned rects in 1 km squares: x, y, w, h.</summary>
    public List<int[]> Tiles { get; set; } = new List<int[]>();
    public List<string> Orders { get; set; } = new List<string>();
    public int Session { get; set; }
}

public sealed class ReplacementServer
{
    readonly Dictionary<string, UserAccount> m_accounts = new Dictionary<string, UserAccount>();
    readonly string m_tilesFolder;
    readonly string m_accountsFile;
    readonly Random m_random = new Random();

    /// <summary>Set by a test's own call alone: the purchase check then passes.</summary>
    internal bool AcceptsPurchases;

    public WebApplication App { get; private set; }

    public int Port
    {
        get { return new Uri(App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First()).Port; }
    }

    ReplacementServer(string tilesFolder, string accountsFile)
    {
        m_tilesFolder = tilesFolder;
        m_accountsFile = accountsFile;
        if (accountsFile != null && File.Exists(accountsFile))
            m_accounts = JsonSerializer.Deserialize<Dictionary<string, UserAccount>>(File.ReadAllText(accountsFile));
    }

    /// <summary>Starts on url (port 0 takes a free one); accountsFile may be null to keep accounts in memory only.</summary>
    public static ReplacementServer Start(string url, string tilesFolder, string accountsFile)
    {
        var server = new ReplacementServer(tilesFolder, accountsFile);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        server.App = builder.Build();
        server.Map(server.App);
        server.App.StartAsync().GetAwaiter().GetResult();
        return server;
    }

    public static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "8080";
        string tiles = args.Length > 1 ? args[1] : "../tiles";
        string accounts = args.Length > 2 ? args[2] : null;
        var server = Start("http://127.0.0.1:" + port, tiles, accounts);
        Console.WriteLine("Listening on 127.0.0.1:" + server.Port + ", tiles from " + tiles);
        server.App.WaitForShutdown();
    }

    void Map(WebApplication app)
    {
        app.MapGet("/sec/register.aspx", (HttpRequest r) => Text(Register(r.Query["username"], r.Query["password"], r.Query["email"])));
        app.MapGet("/sec/login.aspx", (HttpRequest r) => Text(Login(r.Query["username"], r.Query["password"])));
        app.MapPost("/sec/BuyTiles.aspx", async (HttpRequest r) => Text(BuyTiles((await Body(r)).Split('^'))));
        app.MapPost("/sec/BuyTokens.aspx", async (HttpRequest r) => Text(BuyTokens((await Body(r)).Split('^'))));
        app.MapPost("/sec/VerifyPurchase.aspx", (HttpRequest r) => Text(AcceptsPurchases ? "ok^Premium Activated" : "Fail^Purchase could not be verified"));
        app.MapGet("/mapimgs/{**path}", (string path) =>
        {
            string file = Path.GetFullPath(Path.Combine(m_tilesFolder, path));
            bool inside = file.StartsWith(Path.GetFullPath(m_tilesFolder) + Path.DirectorySeparatorChar);
            return inside && File.Exists(file) ? Results.File(file, "image/png") : Results.NotFound();
        });
    }

    static IResult Text(string answer) { return Results.Text(answer, "text/plain", Encoding.UTF8); }

    static async Task<string> Body(HttpRequest r)
    {
        using (var reader = new StreamReader(r.Body, Encoding.UTF8)) return await reader.ReadToEndAsync();
    }

    string Register(string user, string passwordHash, string email)
    {
        lock (m_accounts)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(passwordHash))
                return "Fail^User name and password are needed";
            if (m_accounts.ContainsKey(user))
                return "Fail^User name already taken";
            var account = new UserAccount { PasswordHash = passwordHash, Email = email, Session = NewSession() };
            m_accounts[user] = account;
            Save();
            return "ok^" + account.Session;
        }
    }

    string Login(string user, string passwordHash)
    {
        lock (m_accounts)
        {
            if (user == null || !m_accounts.TryGetValue(user, out UserAccount account) || account.PasswordHash != passwordHash)
                return "Fail^Wrong user name or password";
            account.Session = NewSession();
            Save();
            return "ok^" + account.Session + "^" + account.Balance + "^" + TilesString(account);
        }
    }

    /// <summary>fields: user, session, "x,y,w,h,...". The union of owned and new squares must fit the balance.</summary>
    string BuyTiles(string[] fields)
    {
        lock (m_accounts)
        {
            UserAccount account = SignedIn(fields);
            if (account == null)
                return "Fail^Not logged in";
            int[] nums = fields.Length > 2 ? fields[2].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray() : new int[0];
            List<int[]> rects = account.Tiles.Concat(Enumerable.Range(0, nums.Length / 4).Select(i => nums.Skip(i * 4).Take(4).ToArray())).ToList();
            var squares = new HashSet<(int, int)>();
            foreach (int[] r in rects)
                for (int x = r[0]; x < r[0] + r[2]; x++)
                    for (int y = r[1]; y < r[1] + r[3]; y++)
                        squares.Add((x, y));
            if (squares.Count > account.Balance)
                return "Fail^Not enough tokens: " + squares.Count + " tiles for a balance of " + account.Balance;
            account.Tiles = rects;
            Save();
            return "ok^" + account.Balance + "^" + TilesString(account);
        }
    }

    /// <summary>fields: user, session, purchase json, bought, signature. Credits the count the product id ends in, once per order.</summary>
    string BuyTokens(string[] fields)
    {
        lock (m_accounts)
        {
            UserAccount account = SignedIn(fields);
            if (account == null)
                return "Fail^Not logged in";
            if (!AcceptsPurchases || fields.Length < 3)
                return "Fail^Purchase could not be verified";
            using (JsonDocument purchase = JsonDocument.Parse(fields[2]))
            {
                string order = purchase.RootElement.GetProperty("orderId").GetString();
                string product = purchase.RootElement.GetProperty("productId").GetString();
                if (!account.Orders.Contains(order))
                {
                    account.Orders.Add(order);
                    account.Balance += int.Parse(Regex.Match(product, "[0-9]+$").Value);
                    Save();
                }
            }
            return "ok^" + account.Balance;
        }
    }

    UserAccount SignedIn(string[] fields)
    {
        return fields.Length > 1 && m_accounts.TryGetValue(fields[0], out UserAccount account) && account.Session.ToString() == fields[1] ? account : null;
    }

    int NewSession() { return m_random.Next(1, int.MaxValue); }

    static string TilesString(UserAccount account) { return string.Join(",", account.Tiles.SelectMany(r => r)); }

    void Save()
    {
        if (m_accountsFile != null)
            File.WriteAllText(m_accountsFile, JsonSerializer.Serialize(m_accounts));
    }
}
