/*
 * Exception whose sole constructor gives a fixed failed-to-send message.
 */
using System;

namespace TSLib
{
    public class TweetFailedToSendToTwitter : Exception
    {
        public TweetFailedToSendToTwitter() : base("This tweet failed to send to twitter.")
        {
        }

    }
}
