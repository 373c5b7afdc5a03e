// Stand-in for the TweetSharp library, which can't be had here: only the calls TSLib makes.
// Each call sends its real HTTP request to http://twitter.com/ (stubs/server.py answers it here);
// OAuth signatures are neither made nor checked, so the secrets go unused.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Dimebrain.TweetSharp.Model;

namespace Dimebrain.TweetSharp
{
    /// <summary>
    /// The body of the response to a call.
    /// </summary>
    public class TwitterResult
    {
        public string Response { get; set; }
    }
}

namespace Dimebrain.TweetSharp.Model
{
    public class OAuthToken
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }
    }
}

namespace Dimebrain.TweetSharp.Extensions
{
    public static class TwitterResultExtensions
    {
        /// <summary>
        /// Reads a token from a body of the form oauth_token=...&amp;oauth_token_secret=...
        /// </summary>
        public static OAuthToken AsToken(this TwitterResult result)
        {
            NameValueCollection fields = HttpUtility.ParseQueryString(result.Response);
            return new OAuthToken { Token = fields["oauth_token"], TokenSecret = fields["oauth_token_secret"] };
        }
    }
}

namespace Dimebrain.TweetSharp.Fluent
{
    /// <summary>
    /// Builds one call to Twitter; Request() sends it and throws a WebException when it is refused.
    /// </summary>
    public class FluentTwitter
    {
        private string consumerKey, token, verifier, path, status;
        private string format = ".xml";

        public static FluentTwitter CreateRequest()
        {
            return new FluentTwitter();
        }

        public FluentTwitter Authentication
        {
            get { return this; }
        }

        public FluentTwitter AuthenticateWith(string consumerKey, string consumerSecret, string token, string tokenSecret)
        {
            this.consumerKey = consumerKey;
            this.token = token;
            return this;
        }

        public FluentTwitter Friendships()
        {
            return this;
        }

        public FluentTwitter Befriend(string user)
        {
            path = "friendships/create/" + Uri.EscapeDataString(user);
            return this;
        }

        public FluentTwitter Statuses()
        {
            return this;
        }

        public FluentTwitter Update(string text)
        {
            path = "statuses/update";
            status = text;
            return this;
        }

        public FluentTwitter AsJson()
        {
            format = ".json";
            return this;
        }

        public FluentTwitter GetRequestToken(string consumerKey, string consumerSecret)
        {
            path = "oauth/request_token";
            format = "";
            return AuthenticateWith(consumerKey, consumerSecret, null, null);
        }

        public FluentTwitter GetAccessToken(string consumerKey, string consumerSecret, string token, string pin)
        {
            path = "oauth/access_token";
            format = "";
            verifier = pin;
            return AuthenticateWith(consumerKey, consumerSecret, token, null);
        }

        /// <summary>
        /// Stands in for opening the sign-in page in a browser: writes its address to the console.
        /// </summary>
        public void AuthorizeDesktop(string consumerKey, string consumerSecret, string token, string tokenSecret)
        {
            Console.WriteLine("Sign in and read the PIN at http://twitter.com/oauth/authorize?oauth_token=" + Uri.EscapeDataString(token));
        }

        public TwitterResult Request()
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://twitter.com/" + path + format);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.Headers["Authorization"] = "OAuth oauth_consumer_key=\"" + Uri.EscapeDataString(consumerKey ?? "")
                + "\", oauth_token=\"" + Uri.EscapeDataString(token ?? "")
                + "\", oauth_verifier=\"" + Uri.EscapeDataString(verifier ?? "") + "\"";
            byte[] body = Encoding.UTF8.GetBytes(status == null ? "" : "status=" + Uri.EscapeDataString(status));
            using (Stream s = req.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            using (WebResponse resp = req.GetResponse())
            using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
            {
                return new TwitterResult { Response = reader.ReadToEnd() };
            }
        }
    }
}
