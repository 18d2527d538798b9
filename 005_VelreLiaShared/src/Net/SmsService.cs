/*
 * Sends one text message by form-posting the TextMessage fields, plus a fixed test flag of 0, to a
 * hard-coded SMS gateway endpoint. It blocks until the gateway replies and returns the reply body
 * decoded as UTF-8.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace VelreLia.Shared.Net
{
    public static class SmsService
    {
        #region Statics

        public static string PostMessage(TextMessage textMessage)
        {
            using (var client = new WebClient())
            {
                // UploadValues sends the values as a form-encoded POST. An HTTP error status
                // raises WebException instead of returning a body.
                var content = client.UploadValues("https://api2.smsapi.com/sms.do", new NameValueCollection()
                {
                    {"username", textMessage.Username},
                    {"password", textMessage.Password},
                    {"message", textMessage.Message},
                    {"from", textMessage.From},
                    {"to", textMessage.To},
                    {"test", "0"}
                });

                return Encoding.UTF8.GetString(content);
            }

        }

        #endregion
    }

    public class TextMessage
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Message { get; set; }

        public string From { get; set; }

        public string To { get; set; }
    }
}
