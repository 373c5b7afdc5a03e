/*
 * Exception whose sole constructor gives a fixed message saying the tweet occurs in the past.
 */
using System;
using System.Web;
using Dimebrain.TweetSharp;

namespace TSLib
{
    public class TweetInPastException : Exception
    {
        public TweetInPastException() : base("This tweet occurs in the past")
        {
        }
    }
}
