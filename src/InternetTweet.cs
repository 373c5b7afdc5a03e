using System;
using System.Data;

namespace TSLib
{
    /// <summary>
    /// A category's suggested tweets; ReadXml fills its Tweet table from the site's XML.
    /// </summary>
    public class InternetTweet : DataSet
    {
    }
}
