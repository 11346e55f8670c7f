/*
 * Sends bug reports to a Discord webhook as a single embed. BugReport copies the caller's arrays
 * and starts IBugReport as a coroutine on ErrorData.Instance. IBugReport converts rich-text tags
 * to Markdown and adds a separator field and a content field per message. It then posts the JSON
 * and calls onCompleted once the request ends, whatever the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Simple event grapping and discord webhook sending
/// </summary>
public static class Discord
{
    [Serializable]
    public class Embed
    {
        public string title { get; set; }
        public int color { get; set; }
        public List<EmbedField> fields { get; set; }
        public EmbedFooter footer { get; set; }
    }

    [Serializable]
    public class EmbedField
    {
        public string name { get; set; }
        public string value { get; set; }
        public bool inline { get; set; }
    }

    [Serializable]
    public class EmbedFooter
    {
        public string text { get; set; }
    }

    private static readonly Dictionary<string, string> DiscordFormat = new Dictionary<string, string> {
        { "<b>", "**" },
        { "</b>", "**" },
        { "<i>", "*" },
        { "</i>", "*" },
        { "<u>", "__" },
        { "</u>", "__" }
    };

    public static void BugReport(string[][] messages, Action onCompleted)
    {
        // A deep copy is needed because IBugReport rewrites each string in place, which would
        // otherwise change the caller's arrays.
        var messagesCopy = new string[messages.Length][];
        for (var i = 0; i < messages.Length; i++)
        {
            messagesCopy[i] = new string[messages[i].Length];
            Array.Copy(messages[i], messagesCopy[i], messages[i].Length);
        }
        // Each inner array needs at least one element, because its first element becomes the field
        // name.
        ErrorData.Instance.StartCoroutine(IBugReport(messagesCopy, onCompleted));
    }

    private static IEnumerator IBugReport(string[][] messages, Action onCompleted)
    {
        foreach (var message in messages)
            for (var i = 0; i < message.Length; i++)
                message[i] = ApplyDiscordFormat(message[i]);

        // The footer stamps the local clock time at which the coroutine builds the report.
        var embed = new Embed()
        {
            title = "Auto Bug Report",
            color = 0xFF0000,
            fields = new List<EmbedField>(),
            footer = new EmbedFooter() { text = $"Error time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}" }
        };
        foreach (var message in messages)
        {
            // A nameless divider field visually separates consecutive messages in the embed.
            embed.fields.Add(new EmbedField()
            {
                name = "",
                value = "──────────────────────────────",
                inline = false
            });

            // For example, {"Scene", "a", "b"} gives the name "Scene" and the value "a\nb".
            embed.fields.Add(new EmbedField()
            {
                name = message[0],
                value = string.Join("\n", WithoutHeader(message)),
                inline = false
            });
        }

        // The anonymous wrapper serializes to {"embeds":[...]}, the body shape a webhook accepts.
        string jsonPayload = JsonConvert.SerializeObject(new { embeds = new[] { embed } });

        UnityWebRequest request = new UnityWebRequest(GameManager.BUG_REPORT_WEBHOOK_URL, "POST");
        byte[] bodyRaw = new System.Text.UTF8Encoding().GetBytes(jsonPayload);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        // Envoyer la requête et attendre sa complétion
        yield return request.SendWebRequest();
        switch (request.result)
        {
            case UnityWebRequest.Result.ConnectionError:
            case UnityWebRequest.Result.ProtocolError:
                Debug.LogError("Erreur en envoyant le message à Discord : " + request.error);
                break;
            default:
                {
                    // Discord answers a plain success with 204 No Content, so any other code logs
                    // the response body as an error.
                    if (request.responseCode != 204)
                        Debug.LogError("Erreur en envoyant le message à Discord : " + request.downloadHandler.text);
                    else if (!Debug.isDebugBuild)
                        Debug.Log("Message envoyé à Discord avec succès !");
                    break;
                }
        }
        // This callback runs after failures too, so it signals completion, not success.
        onCompleted?.Invoke();
    }

    /// <summary>
    /// Converts tags to Markdown, for example "&lt;b&gt;Crash&lt;/b&gt;" becomes "**Crash**".
    /// </summary>
    private static string ApplyDiscordFormat(string input)
    {
        foreach (var kvp in DiscordFormat)
            input = input.Replace(kvp.Key, kvp.Value);

        return input;
    }

    private static string[] WithoutHeader(string[] message)
    {
        // An empty array gives length -1 here and throws.
        string[] res = new string[message.Length - 1];
        Array.Copy(message, 1, res, 0, message.Length - 1);
        return res;
    }
}
