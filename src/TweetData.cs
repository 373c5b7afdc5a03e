/*
 * Holds scheduled tweets in one typed table whose TweetID is an auto-numbered primary key. The
 * table's row factory makes every row a ScheduledTweetsRow, so FindByTweetID and
 * AddScheduledTweetsRow can cast their results. The row properties read and write the columns by
 * name.
 */
using System;
using System.Data;

namespace TSLib
{
    /// <summary>
    /// The scheduled tweets, one table ScheduledTweets, kept as XML by TweetManager.
    /// </summary>
    public class TweetData : DataSet
    {
        public TweetData()
        {
            DataSetName = "TweetData";
            // The ScheduledTweets property looks this table up by the name "ScheduledTweets", so
            // the two names must match.
            Tables.Add(new ScheduledTweetsDataTable());
        }

        public ScheduledTweetsDataTable ScheduledTweets
        {
            get { return (ScheduledTweetsDataTable)Tables["ScheduledTweets"]; }
        }

        public class ScheduledTweetsDataTable : DataTable
        {
            public ScheduledTweetsDataTable() : base("ScheduledTweets")
            {
                // The first row added gets ID 1 and the next gets 2, because the step keeps its
                // default of 1.
                DataColumn id = Columns.Add("TweetID", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
                Columns.Add("Text", typeof(string));
                Columns.Add("PostDateTime", typeof(DateTime));
                Columns.Add("Completed", typeof(bool));
                Columns.Add("CreatedDateTime", typeof(DateTime));
                // Rows.Find needs this primary key.
                PrimaryKey = new DataColumn[] { id };
            }

            public ScheduledTweetsRow FindByTweetID(int TweetID)
            {
                // Returns null when no row has that ID, and the deletion test relies on this.
                return (ScheduledTweetsRow)Rows.Find(TweetID);
            }

            public ScheduledTweetsRow AddScheduledTweetsRow(string Text, DateTime PostDateTime, bool Completed, DateTime CreatedDateTime)
            {
                ScheduledTweetsRow row = (ScheduledTweetsRow)NewRow();
                // The values follow the column order set in the constructor. The null in the
                // TweetID slot lets AutoIncrement fill in the ID.
                row.ItemArray = new object[] { null, Text, PostDateTime, Completed, CreatedDateTime };
                Rows.Add(row);
                return row;
            }

            /// <summary>
            /// NewRow builds rows through this method, so the casts to ScheduledTweetsRow hold.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ScheduledTweetsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ScheduledTweetsRow);
            }
        }

        /// <summary>
        /// CreatedDateTime has no property and can only be read by its column name.
        /// </summary>
        public class ScheduledTweetsRow : DataRow
        {
            internal ScheduledTweetsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Has no setter because the table assigns the value.
            /// </summary>
            public int TweetID
            {
                get { return (int)this["TweetID"]; }
            }

            public string Text
            {
                get { return (string)this["Text"]; }
                set { this["Text"] = value; }
            }

            public DateTime PostDateTime
            {
                get { return (DateTime)this["PostDateTime"]; }
                set { this["PostDateTime"] = value; }
            }

            public bool Completed
            {
                get { return (bool)this["Completed"]; }
                set { this["Completed"] = value; }
            }
        }
    }
}
