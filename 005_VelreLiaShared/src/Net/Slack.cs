using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace VelreLia.Shared.Net
{
    /// <summary>
    /// Sends notification messages to a Slack webhook URL. SlackMessage and its attachment and
    /// field classes map through JsonProperty attributes onto the webhook's JSON names, and
    /// PostMessage serializes one message and POSTs it. Delivery is fire-and-forget: the caller
    /// gets no result, and send failures are swallowed. The constructors pre-create the Attachments
    /// and Fields collections, so callers can add to them directly and an empty message serializes
    /// them as empty arrays.
    /// </summary>
    public static class SlackService
    {
        #region Statics

        public static void PostMessage(string hookUrl, SlackMessage slackMessage)
        {
            // A new HttpClient is created for each message and disposed once the send has finished
            // or failed.
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri(hookUrl));
                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                request.Content = new StringContent(JsonConvert.SerializeObject(slackMessage), Encoding.UTF8, "application/json");
                try
                {
                    // Blocks until the webhook responds. The response status is not examined, so
                    // an error reply ends the call the same way as success.
                    var result = client.SendAsync(request).Result;
                }
                catch {
                    //failed to send message? - doesn't matter!
                }
            }

        }

        #endregion
    }
    public class SlackMessage
    {
        #region Constructors

        public SlackMessage()
        {
            Attachments = new Collection<SlackMessageAttachment>();
        }

        #endregion


        [JsonProperty("text")]
        public string Message { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("attachments")]
        public System.Collections.Generic.ICollection<SlackMessageAttachment> Attachments { get; set; }
    }

    public class SlackMessageAttachment
    {
        #region Constructors

        public SlackMessageAttachment()
        {
            Fields = new Collection<SlackMessageAttachmentFields>();
        }

        #endregion

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("fallback")]
        public string FallbackMessage { get; set; }

        [JsonProperty("pretext")]
        public string Pretext { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("fields")]
        public System.Collections.Generic.ICollection<SlackMessageAttachmentFields> Fields { get; set; }
    }

    public class SlackMessageAttachmentFields
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("short")]
        public bool Short { get; set; }
    }
}
