using System;
using System.Data;

namespace TSLib
{
    /// <summary>
    /// The suggestion site's categories; ReadXml fills its Category table from the site's XML.
    /// </summary>
    public class Categories : DataSet
    {
    }
}
