namespace CallersBane.Server.Store
{
    /// <summary>One committed row write; a null row marks a deletion.</summary>
    public sealed class RowChange
    {
        public RowChange(Table table, RowKey key, object[] row)
        {
            Table = table;
            Key = key;
            Row = row;
        }

        public Table Table { get; }
        public RowKey Key { get; }
        public object[] Row { get; }

        /// <summary>
        /// A null row marks a deletion.
        /// </summary>
        public bool IsDelete { get { return Row == null; } }
    }
}
