/*
 * Checks TweetManager's Twitter calls and InternetManager's suggestion-site calls against the
 * local server from ServerFixture. The fixture routes web requests through that server. Each test
 * rewrites the server's state file, makes its calls, then reads the state back to see what was
 * recorded. Tokens other than "at" are refused, which gives each test a failing case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Dimebrain.TweetSharp.Model;
using TSLib;
using Xunit;

namespace TSLib.Tests
{
    /// <summary>
    /// Twitter's and the suggestion site's jobs, answered by stubs/server.py; each test starts from a
    /// state that knows one access token, "at".
    /// </summary>
    [Collection("ApplicationData")]
    public class OnlineTests : ApplicationDataTest
    {
        /// <summary>
        /// Shared by every test in the "ApplicationData" collection.
        /// </summary>
        private readonly ServerFixture server;

        public OnlineTests(ServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance for each test, so each test starts from this state: one
            // access token "at" with secret "as".
            File.WriteAllText(server.StateFile, "{\"access_tokens\": {\"at\": {\"secret\": \"as\"}}}");
        }

        [Fact]
        public void SendTweetPostsItsTextAndMarksItCompletedUnlessRefused()
        {
            // Both tweets are an hour ahead so that AddScheduledTweet accepts them.
            int refused = TweetManager.AddScheduledTweet("refused", DateTime.Now.AddHours(1)).TweetID;
            int id = TweetManager.AddScheduledTweet("hello & goodbye", DateTime.Now.AddHours(1)).TweetID;

            // The token "unknown" is refused, which should raise TweetFailedToSendToTwitter.
            Assert.Throws<TweetFailedToSendToTwitter>(() => TweetManager.SendTweet(refused, TweetManager.GetTweetData(), "ck", "cs", "unknown", "as"));
            TweetManager.SendTweet(id, TweetManager.GetTweetData(), "ck", "cs", "at", "as");

            // Only the accepted text is recorded, and the ampersand comes through the form-encoded
            // body unchanged.
            Assert.Equal(new object[] { "hello & goodbye" }, server.State["statuses"]);
            Assert.True(TweetManager.GetTweetData().ScheduledTweets.FindByTweetID(id).Completed);
            // A refused send must leave the tweet not completed.
            Assert.False(TweetManager.GetTweetData().ScheduledTweets.FindByTweetID(refused).Completed);
        }

        [Fact]
        public void FollowUserAddsTheFriendAndARefusalNamesTheUser()
        {
            TweetManager.FollowUser("bob", "ck", "cs", "at", "as");
            Assert.Equal(new object[] { "bob" }, server.State["friends"]);

            // Assert.Throws matches the exact type, so here it must be a plain Exception.
            Exception refused = Assert.Throws<Exception>(() => TweetManager.FollowUser("eve", "ck", "cs", "unknown", "as"));
            Assert.StartsWith("Unable to follow user 'eve'", refused.Message);
        }

        [Fact]
        public void AuthorizationTradesThePinOfTheSignInPageForAnAccessToken()
        {
            OAuthToken requestToken = TweetManager.RunAuthorization("ck", "cs");
            string page = new WebClient().DownloadString("http://twitter.com/oauth/authorize?oauth_token=" + requestToken.Token);
            // The PIN is the digits in the first bold element of the sign-in page.
            string pin = Regex.Match(page, @"<b>(\d+)</b>").Groups[1].Value;

            // A wrong PIN, made by adding a digit, is refused first. The same request token must
            // still work for the correct PIN.
            Assert.Throws<WebException>(() => TweetManager.GetAccessToken(requestToken, "ck", "cs", pin + "0"));
            OAuthToken accessToken = TweetManager.GetAccessToken(requestToken, "ck", "cs", pin);

            Assert.Contains(accessToken.Token, ((Dictionary<string, object>)server.State["access_tokens"]).Keys);
        }

        [Fact]
        public void SuggestionsAreKeptAndEmptyOnesRefused()
        {
            // Non-empty suggestions return true and empty ones return false.
            Assert.True(InternetManager.SuggestCategory("News & views"));
            Assert.True(InternetManager.SuggestTweet("Read this: a+b=c"));
            Assert.False(InternetManager.SuggestCategory(""));
            Assert.False(InternetManager.SuggestTweet(""));

            // The empty suggestions left no entry.
            Assert.Equal(new object[] { "News & views" }, server.State["categories"]);
            Dictionary<string, object> tweet = (Dictionary<string, object>)((object[])server.State["tweets"]).Single();
            Assert.Equal("Read this: a+b=c", tweet["text"]);
            // A tweet suggested without a category is stored with an empty category.
            Assert.Equal("", tweet["category"]);
        }

        [Fact]
        public void DownloadCategoriesListsTheSitesCategories()
        {
            // With this category list, DownloadCategories returns null. It is called twice to show
            // that it returns null each time.
            File.WriteAllText(server.StateFile, "{\"categories\": [\"\\f\"]}");
            Assert.Null(InternetManager.DownloadCategories());
            Assert.Null(InternetManager.DownloadCategories());
            // The same server answers again with a new, valid list.
            File.WriteAllText(server.StateFile, "{\"categories\": [\"News\", \"Sport\"]}");

            Categories categories = InternetManager.DownloadCategories();

            // The names come back in the Category table's Name column, in the order given.
            Assert.Equal(new[] { "News", "Sport" }, categories.Tables["Category"].Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
        }

        [Fact]
        public void DownloadTweetsHoldsThatCategorysTweetsOnly()
        {
            // The News tweet's text makes the News download return null. The Sport entry is valid.
            File.WriteAllText(server.StateFile, "{\"tweets\": [{\"text\": \"goal\", \"category\": \"Sport\"}, {\"text\": \"\\f\", \"category\": \"News\"}]}");
            Assert.Null(InternetManager.DownloadTweets("News"));
            Assert.Null(InternetManager.DownloadTweets("News"));

            InternetTweet tweets = InternetManager.DownloadTweets("Sport");

            // Only the Sport tweet appears, not the News one.
            Assert.Equal(new[] { "goal" }, tweets.Tables["Tweet"].Rows.Cast<DataRow>().Select(r => (string)r["Text"]));
        }
    }
}
