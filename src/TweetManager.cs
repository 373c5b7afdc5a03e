/*
 * Schedules tweets in an XML file and posts them to Twitter through TweetSharp, storing the user's
 * OAuth access token encrypted on disk. Each scheduling method loads the whole file with
 * GetTweetData, changes rows and rewrites it with SaveTweetData, so no state is held between
 * calls. Authorization runs in order: RunAuthorization gets a request token,
 * GetAccessToken(requestToken, …, pin) exchanges it for an access token, SaveAccessTokenData
 * stores it, and GetAccessToken(ref, ref) reads it back for later posts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Dimebrain.TweetSharp.Fluent;
using Dimebrain.TweetSharp.Model;
using System.IO;
using Dimebrain.TweetSharp;
using Dimebrain.TweetSharp.Extensions;
using System.Security.Cryptography;

namespace TSLib
{
    public static class TweetManager
    {      
        /// <summary>
        /// BitConverter yields "0A-FF"; removing the dashes gives "0AFF", two uppercase hex digits
        /// per byte.
        /// </summary>
        public static string ToHexString(byte[] array) {   
            return BitConverter.ToString(array).Replace("-", "");        
        }

        /// <summary>
        /// Reverses ToHexString by reading two characters per byte, so "0AFF" becomes {0x0A, 0xFF}.
        /// Non-hex characters make Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] HexStringTobytes(string str) 
        {            
            Byte[] bytearray = new byte[str.Length/2];
            for (int i=0;i< str.Length;i+=2)
            {
                bytearray[i/2] = Convert.ToByte(str.Substring(i,2), 16);    
            }
            return bytearray;
        }

        /// <summary>
        /// Reads the file written by SaveAccessTokenData: line one is the token and line two is the
        /// secret, each hex-encoded DPAPI ciphertext. A missing or empty file sets both ref values
        /// to "", so callers test for empty strings rather than catching exceptions.
        /// </summary>
        public static void GetAccessToken(ref string token, ref string secret) {
            if (!File.Exists(GetAccessTokenFilePath()))
            {
                token = "";
                secret = "";
                return;
            }
            FileStream fs = new FileStream(GetAccessTokenFilePath(), FileMode.Open);
            StreamReader sr = new StreamReader(fs);
            if (sr.EndOfStream)
            {
                sr.Close();
                token = "";
                secret = "";
                return;
            }
            string t = sr.ReadLine();
            string s = sr.ReadLine();
            sr.Close();
            // CurrentUser scope means only the Windows user who saved the file can decrypt it.
            token = ASCIIEncoding.ASCII.GetString(ProtectedData.Unprotect(HexStringTobytes(t), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
            secret = ASCIIEncoding.ASCII.GetString(ProtectedData.Unprotect(HexStringTobytes(s), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Any failure is rethrown as a plain Exception whose message holds the user name and the
        /// full text of the original exception.
        /// </summary>
        public static void FollowUser(string user, string consumerKey, string consumerSecret, string token, string tokensecret)
        {
            try
            {
                var request = FluentTwitter.CreateRequest()
                    .AuthenticateWith(consumerKey, consumerSecret, token, tokensecret)
                    .Friendships().Befriend(user);
                request.Request();
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to follow user '" + user + "'. Reason: " + ex.ToString());
            }
        }

        /// <summary>
        /// The folder is created first because FileStream does not create missing directories.
        /// FileMode.Create replaces any earlier token file. The write order, token then secret,
        /// must match the read order in GetAccessToken.
        /// </summary>
        public static void SaveAccessTokenData(string AccessToken, string AccessSecret)
        {
            CreateTweetFileDirectory();
            byte[] x = ProtectedData.Protect(Encoding.ASCII.GetBytes(AccessToken), null, DataProtectionScope.CurrentUser);
            byte[] y = ProtectedData.Protect(Encoding.ASCII.GetBytes(AccessSecret), null, DataProtectionScope.CurrentUser);

            FileStream fs = new FileStream(GetAccessTokenFilePath(), FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(ToHexString(x));
            sw.WriteLine(ToHexString(y));
            sw.Close();
        }

        /// <summary>
        /// A time in the past is rejected before the file is loaded, so nothing is rewritten.
        /// </summary>
        public static void UpdateTweet(int tweetID, string tweetText, DateTime day)
        {
            if (day < DateTime.Now)
            {
                throw new TweetInPastException();
            }           
            TweetData data = GetTweetData();
            TweetData.ScheduledTweetsRow row = data.ScheduledTweets.FindByTweetID(tweetID);
            row.Text = tweetText;
            row.PostDateTime = day;
            SaveTweetData(data);
        }

        public static void CreateTweetFileDirectory()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GetTweetFilePath()));
        }

        /// <summary>
        /// This path is in the same TweetSched folder as the tweet file, so
        /// CreateTweetFileDirectory also creates the folder this file needs.
        /// </summary>
        public static String GetAccessTokenFilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TweetSched\AccessToken.txt";
        }

        public static String GetTweetFilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TweetSched\ScheduledTweets.xml";
        }

        /// <summary>
        /// When no file exists yet, an empty TweetData is returned, so the first run needs no
        /// setup.
        /// </summary>
        public static TweetData GetTweetData()
        {
            string filepath = GetTweetFilePath();
            
            TweetData d = new TweetData();
            if (File.Exists(filepath))
            {
                d.ReadXml(filepath);
            }
            return d;
        }

        public static void SaveTweetData(TweetData d)
        {
            CreateTweetFileDirectory();
            d.WriteXml(GetTweetFilePath());
        }

        /// <summary>
        /// The row added last is the one returned, because it is appended at the end of
        /// ScheduledTweets.
        /// </summary>
        public static TweetData.ScheduledTweetsRow AddScheduledTweet(string text, DateTime postDateTime)
        {
            if (postDateTime < DateTime.Now)
            {
                throw new TweetInPastException();
            }           

            TweetData d = GetTweetData();
            d.ScheduledTweets.AddScheduledTweetsRow(text, postDateTime, false, DateTime.Now);
            SaveTweetData(d);

            return (TweetData.ScheduledTweetsRow)d.ScheduledTweets.Rows[d.ScheduledTweets.Rows.Count - 1];
            
            
        }

        /// <summary>
        /// Exceptions from the request are not caught here; SendTweet turns them into
        /// TweetFailedToSendToTwitter.
        /// </summary>
        public static void SendTweetToTwitter(string text, string consumerKey, string consumerSecret, string token, string tokensecret)
        {
            var twitter = FluentTwitter.CreateRequest()
              .AuthenticateWith(consumerKey, consumerSecret, token, tokensecret)
              .Statuses().Update(text).AsJson();
            twitter.Request();
        }

        /// <summary>
        /// Works on the TweetData passed in rather than reloading it, and saves that instance. An
        /// unknown id still saves unchanged. A failed send throws before Completed is set and
        /// before saving, so the tweet stays pending.
        /// </summary>
        public static void SendTweet(int id, TweetData data, string consumerKey, string consumerSecret, string token, string tokensecret)
        {
            TweetData.ScheduledTweetsRow row = data.ScheduledTweets.FindByTweetID(id);
            if (row != null)
            {
                try
                {
                    SendTweetToTwitter(row.Text, consumerKey, consumerSecret, token, tokensecret);
                }
                catch
                {
                    throw new TweetFailedToSendToTwitter();
                }
                row.Completed = true;
            }
            SaveTweetData(data);
        }

        public static List<TweetData.ScheduledTweetsRow> GetTweetsDue()
        {           
            TweetData data = GetTweetData();
            DataView dv = new DataView(data.ScheduledTweets );
            // The current time is inserted as a current-culture string. Rows already marked
            // Completed are excluded.
            dv.RowFilter = "Completed = false and PostDateTime <= '" + DateTime.Now.ToString() + "'";

            List<TweetData.ScheduledTweetsRow> rows = new List<TweetData.ScheduledTweetsRow>();
            foreach (DataRowView drv in dv)
            {
                rows.Add((TweetData.ScheduledTweetsRow)drv.Row);
            }
            return rows;
        }

        public static List<TweetData.ScheduledTweetsRow> GetFutureTweets()
        {
            TweetData data = GetTweetData();
            DataView dv = new DataView(data.ScheduledTweets);
            // Both this filter and the one in GetTweetsDue include equality, so a tweet whose time
            // equals the current time can appear in both lists.
            dv.RowFilter = "Completed = false and PostDateTime >= '" + DateTime.Now.ToString() + "'";

            List<TweetData.ScheduledTweetsRow> rows = new List<TweetData.ScheduledTweetsRow>();
            foreach (DataRowView drv in dv)
            {
                rows.Add((TweetData.ScheduledTweetsRow)drv.Row);
            }
            return rows;
        }

        /// <summary>
        /// An unknown id leaves the data as it is, but the file is still rewritten.
        /// </summary>
        public static void DeleteTweet(int tweetID)
        {
            TweetData data = GetTweetData();
            TweetData.ScheduledTweetsRow row = data.ScheduledTweets.FindByTweetID(tweetID);
            if (row != null)
            {
                data.ScheduledTweets.Rows.Remove(row);
            }
            SaveTweetData(data);
        }

        /// <summary>
        /// First step of PIN-based OAuth: fetch a request token, then call AuthorizeDesktop with
        /// it. The returned request token must be passed on to GetAccessToken along with the PIN.
        /// </summary>
        public static OAuthToken RunAuthorization(string consumerKey, string consumerSecret)
        {
            OAuthToken oauth_token = null;
            var request = FluentTwitter.CreateRequest().Authentication.GetRequestToken(
                consumerKey,
                consumerSecret
            );
            var response = request.Request();
            oauth_token = response.AsToken();
            FluentTwitter.CreateRequest().Authentication.AuthorizeDesktop( 
                consumerKey, 
                consumerSecret, 
              oauth_token.Token, 
              oauth_token.TokenSecret);

            return oauth_token;
        }

       

        /// <summary>
        /// Exchanges the request token and the PIN for an access token, which SaveAccessTokenData
        /// can then store.
        /// </summary>
        public static OAuthToken GetAccessToken(OAuthToken requestToken,string consumerKey, string consumerSecret, string pin)
        {

            
            var request = FluentTwitter.CreateRequest().Authentication.GetAccessToken(
                consumerKey,
                consumerSecret,
                requestToken.Token,
                pin);
            var result = request.Request();
            OAuthToken accessToken = result.AsToken();
            return accessToken;
        }
    }
}
