/*
 * Client for the account endpoints: ping, username check, registration, login, linking a Discord
 * ID, and an admin listing. Each call posts or gets JSON and deserializes the reply into the small
 * response models below without checking the HTTP status. A successful registration or login
 * writes the username and password to a per-user JSON file. TryAutoLoginAsync and GetCredentials
 * read that file back later, and ClearCredentials deletes it. AccountManager takes its credentials
 * from that file and hashes the password before sending it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class DarkLauncherAccounts
{
    /// <summary>
    /// One client is shared by every request in this class.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient();
    private static readonly string BaseUrl = GameManager.API_BASE_URL + "/accounts";

    private static StringContent Json(object obj)
        => new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");

    private static async Task<T> Parse<T>(HttpResponseMessage res)
    {
        var json = await res.Content.ReadAsStringAsync();
        return JsonConvert.DeserializeObject<T>(json);
    }

    // -------------------------------------------------------
    // Ping
    // -------------------------------------------------------
    public static async Task<bool> PingAsync()
    {
        // Only a response with a non-success code gives false; a network failure throws instead,
        // and PingServer turns that into false.
        var res = await Http.GetAsync($"{BaseUrl}/ping");
        return res.IsSuccessStatusCode;
    }

    // -------------------------------------------------------
    // Check
    // /check  { "username": "..." }
    // -------------------------------------------------------
    public static async Task<bool> CheckAsync(string username)
    {
        // Exists stays false when the reply has no "exists" field.
        var res = await Http.PostAsync($"{BaseUrl}/check", Json(new { username }));
        var result = await Parse<CheckResponse>(res);
        return result.Exists;
    }

    // -------------------------------------------------------
    // Register
    // /register  { "username": "...", "password": "..." }
    // -------------------------------------------------------
    public static async Task<AccountResult> RegisterAsync(string username, string password)
    {
        // The password is sent as given here, while the friend calls send its hash.
        var res = await Http.PostAsync($"{BaseUrl}/register", Json(new { username, password }));
        var result = await Parse<AccountResult>(res);
        // Credentials are stored only when the server reports success, so a refused registration
        // leaves any earlier file untouched.
        if (result.Status) SaveCredentials(username, password);
        return result;
    }

    // -------------------------------------------------------
    // Login
    // /login  { "username": "...", "password": "..." }
    // Retourne le username vérifié depuis data
    // -------------------------------------------------------
    public static async Task<string> LoginAsync(string username, string password)
    {
        var res = await Http.PostAsync($"{BaseUrl}/login", Json(new { username, password }));
        var result = await Parse<LoginResponse>(res);
        // Null when "data" or its username is missing, which callers treat as a failed login; in
        // that case nothing is saved. On success the typed username is stored, not the one the
        // server returned.
        var verifiedUsername = result.Data?.Username;
        if (verifiedUsername != null) SaveCredentials(username, password);
        return verifiedUsername;
    }

    // -------------------------------------------------------
    // Auto-login depuis les credentials sauvegardés
    // -------------------------------------------------------
    public static async Task<string> TryAutoLoginAsync()
    {
        var creds = LoadCredentials();
        if (creds == null) return null;
        // Replays the stored pair through the normal login, so a success rewrites the same file
        // and a null result means auto-login failed.
        return await LoginAsync(creds.Value.username, creds.Value.password);
    }

    private static void SaveCredentials(string username, string password)
    {
        string json = JsonConvert.SerializeObject(new { username, password });
        var path = GetCredentialsPath();
        // Fichier lisible par son seul propriétaire avant d'y écrire le mot de passe (hors Windows, où le dossier est déjà à l'utilisateur)
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            File.WriteAllText(path, string.Empty);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        // On Unix this overwrites the empty file created above instead of recreating it, so the
        // owner-only mode set just before is kept.
        File.WriteAllText(path, json, Encoding.UTF8);
    }

    /// <summary>
    /// Public read access to the stored pair for callers outside this class, such as
    /// AccountManager.
    /// </summary>
    public static (string username, string password)? GetCredentials()
    {
        return LoadCredentials();
    }

    private static (string username, string password)? LoadCredentials()
    {
        var path = GetCredentialsPath();
        // A missing file means no saved login, and every caller reads null that way.
        if (!File.Exists(path)) return null;

        var json = File.ReadAllText(path, Encoding.UTF8);
        var obj = JObject.Parse(json);
        return (obj["username"].Value<string>(), obj["password"].Value<string>());
    }

    public static void ClearCredentials()
    {
        var path = GetCredentialsPath();
        if (File.Exists(path)) File.Delete(path);
    }

    /// <summary>
    /// Uses the roaming application-data folder on Windows and ~/.local/share elsewhere.
    /// </summary>
    private static string GetCredentialsPath()
    {
        string folder;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZendeRen", "DarkLauncher");
        else
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ZendeRen", "DarkLauncher");

        // Runs on every call, so even reading or clearing credentials creates the folder.
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, "credentials.json");
    }

    // -------------------------------------------------------
    // LinkDiscord
    // /link/discord  { "username": "...", "password": "...", "discord_id": "..." }
    // -------------------------------------------------------
    public static async Task<AccountResult> LinkDiscordAsync(string username, string password, string discordId)
    {
        // Sends the plain password as it is, with the Discord ID under the "discord_id" field.
        var res = await Http.PostAsync($"{BaseUrl}/link/discord", Json(new { username, password, discord_id = discordId }));
        return await Parse<AccountResult>(res);
    }

    // -------------------------------------------------------
    // GetAll — admin uniquement
    // /get-all?super_secret_key=...
    // -------------------------------------------------------
    public static async Task<AccountInfo[]> GetAllAsync(string superSecretKey)
    {
        // Returns null when the reply has no "data" array.
        var res = await Http.GetAsync($"{BaseUrl}/get-all?super_secret_key={superSecretKey}");
        var result = await Parse<GetAllResponse>(res);
        return result.Data;
    }
}

// -------------------------------------------------------
// Modèles de réponse
// -------------------------------------------------------
public class CheckResponse  { [JsonProperty("exists")]   public bool Exists   { get; set; } }
/// <summary>
/// Shared result shape for registration, Discord linking and the friend calls in AccountManager.
/// </summary>
public class AccountResult  { [JsonProperty("status")]   public bool Status  { get; set; } [JsonProperty("message")] public string Message { get; set; } }
public class LoginResponse  { [JsonProperty("data")]     public LoginData Data { get; set; } }
public class LoginData      { [JsonProperty("username")] public string Username { get; set; } }
public class GetAllResponse { [JsonProperty("data")]     public AccountInfo[] Data { get; set; } }
public class AccountInfo    { [JsonProperty("username")] public string Username { get; set; } [JsonProperty("discord_id")] public string DiscordId { get; set; } }
