/*
 * Posts text as a new paste through the Pastebin API, and can log in first to obtain a user key.
 * Login stores that key in the shared static UserKey, and every later Send includes it. Until a
 * login succeeds, the key stays empty and pastes are uploaded as guest. Both methods catch every
 * exception and log it rather than throwing it.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using LogFramework;

namespace Utilities.Web
{
    /// <summary>
    /// Pastebin API sender class
    /// </summary>
    public static class Pastebin
    {
        const string PostURL = "https://pastebin.com/api/api_post.php";
        static string LoginURL = "https://pastebin.com/api/api_login.php";
        const string DevKey = "YOUR_PASTEBIN_DEV_KEY";
        /// <summary>
        /// Login writes this key and Send reads it. An empty value means a guest upload.
        /// </summary>
        static string UserKey = "";

        /// <summary>
        /// Sends new paste
        /// </summary>
        /// <param name="visibility">Paste visibility</param>
        /// <param name="subject">Paste subject</param>
        /// <param name="body">Paste body</param>
        public static string Send(string body, string subject, PasteVisibility visibility)
        {
            try
            {
                // Trimming runs before the emptiness check, so whitespace-only input returns an
                // empty string. A null argument throws here, lands in the catch and returns null.
                body = body.Trim();
                subject = subject.Trim();
                if (string.IsNullOrEmpty(body) || string.IsNullOrEmpty(subject))
                    return "";
                //Create post arguments
                NameValueCollection param = new NameValueCollection() 
            { 
                {"api_dev_key", DevKey}, 
                {"api_option", "paste"}, 
                {"api_paste_code", body},
                {"api_paste_private", ((int)visibility).ToString(System.Globalization.CultureInfo.InvariantCulture)},
                {"api_paste_name", subject},
                {"api_paste_expire_date", "N"},
                {"api_paste_format", "text"},
                {"api_user_key", UserKey}
            };
                //Send post
                using (WebClient client = new WebClient())
                    return Encoding.UTF8.GetString(client.UploadValues(PostURL, param));
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while uploading log to pastebin.com! Exception: " + ex.Message);
                // Null marks a failed request, which callers can tell apart from the empty string
                // returned for rejected input.
                return null;
            }
        }

        /// <summary>
        /// Logins to pastebin.com and sets the users login key
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="pw">Password</param>
        public static void Login(string name, string pw)
        {
            try
            {
                // The key is cleared first, so a rejected or failed login leaves Send posting as
                // guest rather than with a stale key.
                UserKey = "";
                NameValueCollection param = new NameValueCollection() 
            { 
                {"api_dev_key", DevKey}, 
                {"api_user_name", name}, 
                {"api_user_password", pw}
            };
                byte[] response;
                using (WebClient client = new WebClient())
                    response = client.UploadValues(LoginURL, param);
                string res = Encoding.UTF8.GetString(response);
                // The service reports errors in the response body instead of throwing, so a body
                // containing this text counts as a failed login.
                if (res.Contains("Bad API request"))
                {
                    Logger.LogError("Pastebin login failed! Error: '" + res + "', uploading as guest.");
                    return;
                }
                Logger.LogSuccess("Pastebin.com login successful!");
                // Any other response body is taken to be the user key.
                UserKey = res;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while logging in to pastebin.com! Exception: " + ex.Message);
            }
        }
    }
}
