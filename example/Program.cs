/*
 * Schedules one tweet three seconds ahead and posts it once it is due, first reusing a saved
 * access token or getting a new one by PIN. It then polls TweetManager until that tweet is listed
 * as due, and sends every due tweet with the consumer and access credentials.
 */
using System;
using System.Threading;
using Dimebrain.TweetSharp.Model;
using TSLib;

namespace TSLib.Example
{
    /// <summary>
    /// Schedules a tweet a few seconds ahead and sends it when it is due, authorizing first when no
    /// access token is saved. Arguments: consumer key, consumer secret, tweet text.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string consumerKey = args[0], consumerSecret = args[1];
            // Empty strings mean there is no saved token, and GetAccessToken leaves them empty
            // when nothing is saved.
            string token = "", secret = "";
            TweetManager.GetAccessToken(ref token, ref secret);
            if (token == "")
            {
                OAuthToken requestToken = TweetManager.RunAuthorization(consumerKey, consumerSecret);
                Console.Write("PIN: ");
                OAuthToken accessToken = TweetManager.GetAccessToken(requestToken, consumerKey, consumerSecret, Console.ReadLine().Trim());
                token = accessToken.Token;
                secret = accessToken.TokenSecret;
                // The token is saved so that later runs skip the PIN step.
                TweetManager.SaveAccessTokenData(token, secret);
            }

            // Three seconds in the future is late enough to pass the past-time check and soon
            // enough to come due quickly.
            TweetData.ScheduledTweetsRow row = TweetManager.AddScheduledTweet(args[2], DateTime.Now.AddSeconds(3));
            Console.WriteLine("Scheduled tweet " + row.TweetID + " for " + row.PostDateTime);
            // Polls every 500 ms, so it takes about six checks before a tweet three seconds out is
            // listed as due.
            while (!TweetManager.GetTweetsDue().Exists(due => due.TweetID == row.TweetID))
            {
                Thread.Sleep(500);
            }
            // Every due tweet is sent, including older unsent ones, not just the one scheduled
            // here.
            foreach (TweetData.ScheduledTweetsRow due in TweetManager.GetTweetsDue())
            {
                TweetManager.SendTweet(due.TweetID, TweetManager.GetTweetData(), consumerKey, consumerSecret, token, secret);
                Console.WriteLine("Sent: " + due.Text);
            }
        }
    }
}
