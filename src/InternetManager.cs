/*
 * Sends user suggestions to one fixed web host and downloads shared data from it, using plain HTTP
 * GET requests. The suggestion methods put URL-encoded text in the query string and return whether
 * the request finished without an exception. The download methods load the response XML into
 * Categories or InternetTweet, returning null on any failure.
 */
using System;
using Dimebrain.TweetSharp.Fluent;
using Dimebrain.TweetSharp.Extensions;
using System.Net;
using System.Web;

namespace TSLib
{
    public static class InternetManager
    {
        /// <summary>
        /// Returns false on any exception, including an HTTP error status, because GetResponse
        /// throws WebException for those; the response body is never read.
        /// </summary>
        public static bool SuggestCategory(string CategoryName)
        {
            try
            {
                HttpWebRequest req;
                // UrlEncode keeps an ampersand or space in the name from breaking the query, e.g.
                // "a&b" is sent as "a%26b".
                req = (HttpWebRequest)WebRequest.Create("http://www.tweetsuggest.example/ts/TSAddCategory.php?category=" + HttpUtility.UrlEncode(CategoryName));
                WebResponse resp = req.GetResponse();
                resp.Close();
                return true;
            }
            catch (Exception x)
            {
                return false;
            }
        }

        public static bool SuggestTweet(string TweetText)
        {
            try
            {
                HttpWebRequest req;
                req = (HttpWebRequest)WebRequest.Create("http://www.tweetsuggest.example/ts/TSAddTweet.php?tweet=" + HttpUtility.UrlEncode(TweetText));
                WebResponse resp = req.GetResponse();
                resp.Close();
                return true;
            }
            catch(Exception x)
            {
                return false;
            }
        }
        public static Categories DownloadCategories()
        {
            try
            {
                HttpWebRequest req;
                req = (HttpWebRequest)WebRequest.Create("http://www.tweetsuggest.example/ts/TSCategories.php");
                WebResponse resp = req.GetResponse();
                Categories c = new Categories();

                // The inner finally closes the response even if ReadXml throws, and the outer
                // catch then turns that failure into null.
                try
                {
                    c.ReadXml(resp.GetResponseStream());
                }
                finally
                {
                    resp.Close();
                }
                return c;
            }
            catch
            {
                return null;
            }
        }
        public static InternetTweet DownloadTweets(string category)
        {
            try
            {
                HttpWebRequest req;
                req = (HttpWebRequest)WebRequest.Create("http://www.tweetsuggest.example/ts/TSTweets.php?category=" + HttpUtility.UrlEncode(category));
                WebResponse resp = req.GetResponse();
                InternetTweet t = new InternetTweet();

                try
                {
                    // Callers must check for null before using the result.
                    t.ReadXml(resp.GetResponseStream());
                }
                finally
                {
                    resp.Close();
                }
                return t;
            }
            catch
            {
                return null;
            }
        }
   }
}
