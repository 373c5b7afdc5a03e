/*
 * Checks the scheduled-tweet store kept under the per-test application-data folder. Scheduling,
 * updating, deleting, due and future listing, and access-token storage are each tested. Every test
 * starts with no files, because ApplicationDataTest points XDG_CONFIG_HOME at a new folder. The
 * checks read results back through GetTweetData or the file itself.
 */
using System;
using System.IO;
using System.Linq;
using TSLib;
using Xunit;

namespace TSLib.Tests
{
    /// <summary>
    /// Shares the collection with OnlineTests so the two never run in parallel. Both change
    /// XDG_CONFIG_HOME for the whole process.
    /// </summary>
    [Collection("ApplicationData")]
    public class ScheduledTweetTests : ApplicationDataTest
    {
        [Fact]
        public void AddedTweetIsSavedAndListedAsFutureAndAPastOneRefused()
        {
            Assert.Throws<TweetInPastException>(() => TweetManager.AddScheduledTweet("late", DateTime.Now.AddMinutes(-1)));
            // A refused tweet must not cause the file to be created.
            Assert.False(File.Exists(TweetManager.GetTweetFilePath()));

            TweetData.ScheduledTweetsRow row = TweetManager.AddScheduledTweet("hello", DateTime.Now.AddHours(1));

            TweetData.ScheduledTweetsRow saved = TweetManager.GetTweetData().ScheduledTweets.FindByTweetID(row.TweetID);
            Assert.Equal("hello", saved.Text);
            Assert.False(saved.Completed);
            Assert.Equal(new[] { row.TweetID }, TweetManager.GetFutureTweets().Select(r => r.TweetID));
            // A tweet an hour ahead is future, not due.
            Assert.Empty(TweetManager.GetTweetsDue());
        }

        [Fact]
        public void UpdateChangesTextAndTimeAndRefusesAPastTime()
        {
            int id = TweetManager.AddScheduledTweet("draft", DateTime.Now.AddHours(1)).TweetID;
            // The time is captured once so the exact equality check after saving can hold.
            DateTime later = DateTime.Now.AddDays(1);
            // An update to a past time is refused like a new tweet would be.
            Assert.Throws<TweetInPastException>(() => TweetManager.UpdateTweet(id, "late", DateTime.Now.AddMinutes(-1)));

            TweetManager.UpdateTweet(id, "final", later);

            TweetData.ScheduledTweetsRow row = TweetManager.GetTweetData().ScheduledTweets.FindByTweetID(id);
            Assert.Equal("final", row.Text);
            Assert.Equal(later, row.PostDateTime);
        }

        [Fact]
        public void DeleteRemovesTheTweetAndAnUnknownIdLeavesTheFile()
        {
            int keep = TweetManager.AddScheduledTweet("keep", DateTime.Now.AddHours(1)).TweetID;
            int drop = TweetManager.AddScheduledTweet("drop", DateTime.Now.AddHours(1)).TweetID;

            TweetManager.DeleteTweet(drop);
            Assert.Null(TweetManager.GetTweetData().ScheduledTweets.FindByTweetID(drop));
            string before = File.ReadAllText(TweetManager.GetTweetFilePath());

            // An ID that doesn't exist must leave the file byte-for-byte the same.
            TweetManager.DeleteTweet(drop + 100);
            Assert.Equal(before, File.ReadAllText(TweetManager.GetTweetFilePath()));
            Assert.NotNull(TweetManager.GetTweetData().ScheduledTweets.FindByTweetID(keep));
        }

        [Fact]
        public void DueTweetIsListedDueAndNotFuture()
        {
            TweetData data = TweetManager.GetTweetData();
            // Adding the row directly skips the past-time check, so the tweet is five minutes
            // overdue.
            int id = data.ScheduledTweets.AddScheduledTweetsRow("due", DateTime.Now.AddMinutes(-5), false, DateTime.Now).TweetID;
            // This row is overdue but already completed, so it must not be listed as due.
            data.ScheduledTweets.AddScheduledTweetsRow("sent", DateTime.Now.AddMinutes(-5), true, DateTime.Now);
            // Saved before the listings are read.
            TweetManager.SaveTweetData(data);

            Assert.Equal(new[] { id }, TweetManager.GetTweetsDue().Select(r => r.TweetID));
            Assert.Empty(TweetManager.GetFutureTweets());
        }

        [Fact]
        public void AccessTokenIsKeptProtectedAndReadBack()
        {
            // Starts with "x" to show that GetAccessToken overwrites both values with empty
            // strings when nothing is saved.
            string token = "x", secret = "x";
            TweetManager.GetAccessToken(ref token, ref secret);
            Assert.Equal("", token);
            Assert.Equal("", secret);

            TweetManager.SaveAccessTokenData("token-1", "secret-1");

            // The token must not appear as plain text in the saved file.
            Assert.DoesNotContain("token-1", File.ReadAllText(TweetManager.GetAccessTokenFilePath()));
            TweetManager.GetAccessToken(ref token, ref secret);
            Assert.Equal("token-1", token);
            Assert.Equal("secret-1", secret);
        }
    }
}
