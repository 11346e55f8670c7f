// Tient lieu du serveur du launcher (comptes, amis, fichiers de données) et du webhook Discord.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class LauncherServer
{
    private class Account
    {
        public string Hash;
        public string DiscordId;
        public List<string> Friends = new List<string>();
    }

    private static string Hash(string username, string password)
    {
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{username}:{password}")));
    }

    private static async Task<JsonObject> Body(HttpRequest request)
    {
        try
        {
            return await JsonNode.ParseAsync(request.Body) as JsonObject;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string Str(JsonObject body, string key)
    {
        return body?[key]?.ToString();
    }

    private static IResult Status(bool status, string message)
    {
        return Results.Json(new { status, message });
    }

    public static WebApplication Create(string url, string dataFolder, string adminKey)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Add(url);
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(dataFolder));
        var accounts = new Dictionary<string, Account>();

        Account Find(string username, string hash)
        {
            return username != null && accounts.TryGetValue(username, out var a) && a.Hash == hash ? a : null;
        }

        app.MapGet("/api/accounts/ping", () => Results.Ok());

        app.MapPost("/api/accounts/check", async (HttpRequest r) =>
        {
            var name = Str(await Body(r), "username") ?? "";
            lock (accounts)
            {
                return Results.Json(new { exists = accounts.ContainsKey(name) });
            }
        });

        app.MapPost("/api/accounts/register", async (HttpRequest r) =>
        {
            var b = await Body(r);
            var name = Str(b, "username");
            var password = Str(b, "password");
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                return Status(false, "Nom d'utilisateur et mot de passe requis");
            }
            lock (accounts)
            {
                if (!accounts.TryAdd(name, new Account { Hash = Hash(name, password) }))
                {
                    return Status(false, "Ce nom d'utilisateur est déjà pris");
                }
            }
            return Status(true, "Compte créé");
        });

        app.MapPost("/api/accounts/login", async (HttpRequest r) =>
        {
            var b = await Body(r);
            var name = Str(b, "username");
            lock (accounts)
            {
                var ok = Find(name, Hash(name, Str(b, "password"))) != null;
                return Results.Json(new { data = ok ? new { username = name } : null });
            }
        });

        app.MapPost("/api/accounts/link/discord", async (HttpRequest r) =>
        {
            var b = await Body(r);
            var name = Str(b, "username");
            lock (accounts)
            {
                var a = Find(name, Hash(name, Str(b, "password")));
                if (a == null)
                {
                    return Status(false, "Identifiants invalides");
                }
                a.DiscordId = Str(b, "discord_id");
                return Status(true, "Compte Discord lié");
            }
        });

        app.MapGet("/api/accounts/get-all", (HttpRequest r) =>
        {
            if (r.Query["super_secret_key"] != adminKey)
            {
                return Results.Json(new { status = false, message = "Clé invalide" }, statusCode: 403);
            }
            lock (accounts)
            {
                return Results.Json(new { data = accounts.Select(p => new { username = p.Key, discord_id = p.Value.DiscordId }).ToList() });
            }
        });

        async Task<IResult> Friend(HttpRequest r, bool add)
        {
            var b = await Body(r);
            var name = Str(b, "username");
            var friend = Str(b, "friend_username");
            lock (accounts)
            {
                var a = Find(name, Str(b, "password"));
                if (a == null)
                {
                    return Status(false, "Identifiants invalides");
                }
                if (friend == name)
                {
                    return Status(false, "Vous ne pouvez pas être votre propre ami");
                }
                if (friend == null || !accounts.ContainsKey(friend))
                {
                    return Status(false, "Utilisateur introuvable");
                }
                if (add == a.Friends.Contains(friend))
                {
                    return Status(false, add ? "Déjà dans vos amis" : "Pas dans vos amis");
                }
                if (add)
                {
                    a.Friends.Add(friend);
                }
                else
                {
                    a.Friends.Remove(friend);
                }
                return Status(true, add ? "Ami ajouté" : "Ami retiré");
            }
        }

        app.MapPost("/api/friends/add", (HttpRequest r) => Friend(r, true));
        app.MapDelete("/api/friends/remove", (HttpRequest r) => Friend(r, false));

        app.MapGet("/api/friends/get/{username}", (string username) =>
        {
            lock (accounts)
            {
                return Results.Json(new { data = accounts.TryGetValue(username, out var a) ? a.Friends.ToList() : new List<string>() });
            }
        });

        app.MapGet("/data/{**path}", (string path) =>
        {
            var full = Path.GetFullPath(Path.Combine(root, path ?? ""));
            return full.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(full)
                ? Results.File(full, "application/octet-stream")
                : Results.NotFound();
        });

        // Discord checks the webhook id and token and accepts a message with only content, but
        // here id and token are ignored, a body without an embeds array gets 400, and the embeds
        // are printed to the console instead of being posted; the 204 reply matches what Discord
        // returns for an executed webhook by default.
        app.MapPost("/api/webhooks/{id}/{token}", async (HttpRequest r) =>
        {
            if ((await Body(r))?["embeds"] is not JsonArray embeds)
            {
                return Results.BadRequest();
            }
            foreach (var e in embeds.OfType<JsonObject>())
            {
                Console.WriteLine($"[Webhook] {e["title"]}");
                foreach (var f in (e["fields"] as JsonArray)?.OfType<JsonObject>() ?? [])
                {
                    Console.WriteLine($"  {f["name"]}: {f["value"]}");
                }
                Console.WriteLine($"  {e["footer"]?["text"]}");
            }
            return Results.NoContent();
        });

        return app;
    }
}
