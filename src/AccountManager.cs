/*
 * Wraps the friend-list calls to the account API and a ping that Unity coroutines can wait on.
 * Adding and removing a friend read the stored credentials through DarkLauncherAccounts and
 * replace the password with a hex SHA-256 of "username:password". They then turn the server's
 * status and message JSON into a tuple. Listing friends needs no credentials, only the
 * ClientUsername static, which must be set before the call. Network or parsing exceptions are
 * logged and reported as a failure value rather than thrown.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class AccountManager
{
    // -------------------------------------------------------
    // Champs & constantes publics
    // -------------------------------------------------------
    public static readonly string PingUrl = GameManager.API_BASE_URL + "/accounts/ping";
    /// <summary>
    /// While null or empty, GetFriendsAsync returns an empty array without sending a request.
    /// </summary>
    public static string ClientUsername;

    /// <summary>
    /// One client is shared by every request in this class.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient();

    // -------------------------------------------------------
    // Coroutine de ping
    // -------------------------------------------------------
    public static IEnumerator PingServer(Action<bool> callback)
    {
        // The ping starts at once; WaitUntil then re-checks it once per frame, so the calling
        // coroutine yields without blocking.
        var task = DarkLauncherAccounts.PingAsync();
        yield return new WaitUntil(() => task.IsCompleted);
        // A faulted or cancelled task (for example a network exception) reports false, and the
        // short-circuit means Result is never read in that case.
        callback?.Invoke(task.IsCompletedSuccessfully && task.Result);
    }

    // -------------------------------------------------------
    // Helpers HTTP
    // -------------------------------------------------------
    private static StringContent Json(object obj) =>
        new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");

    /// <summary>
    /// The status code is not checked, so the body of any response is deserialized as T.
    /// </summary>
    private static async Task<T> Parse<T>(HttpResponseMessage res)
    {
        var json = await res.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>
    /// Example: "a" and "b" hash the string "a:b" to 32 bytes, and each byte becomes two lowercase
    /// hex digits ("x2", so 0x0f gives "0f"), which makes 64 characters.
    /// </summary>
    private static string GenerateHashCode(string username, string password) {
        string input = $"{username}:{password}";
        using (var sha256 = SHA256.Create()) {
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
            var sb = new StringBuilder();
            foreach (var b in hashBytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    public static async Task<(bool, string)> AddFriendAsync(string friendUsername)
    {
        var credentials = DarkLauncherAccounts.GetCredentials();
        // Null here means no credentials file exists.
        if (credentials == null) return (false, "Non connecté");

        try
        {
            var res = await Http.PostAsync(GameManager.API_BASE_URL + "/friends/add", Json(new
            {
                username = credentials.Value.username,
                password = GenerateHashCode(credentials.Value.username, credentials.Value.password),
                friend_username = friendUsername
            }));
            var result = await Parse<AccountResult>(res);
            // A server-side refusal comes back with Status false and the server's own message.
            return (result.Status, result.Message);
        }
        catch (Exception e)
        {
            Debug.LogError($"AddFriend error: {e.Message}");
            return (false, "Erreur de connexion");
        }
    }

    public static async Task<string[]> GetFriendsAsync()
    {
        if (string.IsNullOrEmpty(ClientUsername)) return Array.Empty<string>();
        try
        {
            var res = await Http.GetAsync(GameManager.API_BASE_URL + $"/friends/get/{ClientUsername}");
            var json = await res.Content.ReadAsStringAsync();
            var obj = JObject.Parse(json);
            // A missing or null "data" field yields an empty array instead of null.
            return obj["data"]?.ToObject<string[]>() ?? Array.Empty<string>();
        }
        catch (Exception e)
        {
            Debug.LogError($"GetFriends error: {e.Message}");
            return Array.Empty<string>();
        }
    }

    public static async Task<(bool, string)> RemoveFriendAsync(string friendUsername)
    {
        var credentials = DarkLauncherAccounts.GetCredentials();
        if (credentials == null) return (false, "Non connecté");

        try
        {
            // HttpClient has no DeleteAsync overload that takes a body, so the DELETE is built as
            // a request message carrying the JSON content.
            var req = new HttpRequestMessage(HttpMethod.Delete, GameManager.API_BASE_URL + "/friends/remove")
            {
                Content = Json(new
                {
                    username = credentials.Value.username,
                    password = GenerateHashCode(credentials.Value.username, credentials.Value.password),
                    friend_username = friendUsername
                })
            };
            var res = await Http.SendAsync(req);
            var result = await Parse<AccountResult>(res);
            return (result.Status, result.Message);
        }
        catch (Exception e)
        {
            Debug.LogError($"RemoveFriend error: {e.Message}");
            return (false, "Erreur de connexion");
        }
    }
}
