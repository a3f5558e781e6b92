using System;

namespace BriviTor
{
    /// <summary>
    /// A template header field "type:Name=Source", kept in a grid column's Tag.
    /// type is i (integer), s (string) or p (a file path kept relative to the database); without
    /// "type:" the column is a string. Name is the SQL column and the grid column's name suffix.
    /// Source is the attribute of a FIBA log PLAYER element copied into the column; without
    /// "=Source" it is the Name. Examples: "i:Number", "s:FirstName", "p:Photo", "i:Points=PTS".
    /// </summary>
    public class TypeOfColumn
    {
        public TypeOfColumn(string headerField, bool visible)
        {
            CsvName = headerField ?? "";
            Visible = visible;
            string s = CsvName.Trim();
            CsvType = "s";
            int n = s.IndexOf(':');
            if (n >= 0)
            {
                CsvType = s.Substring(0, n).Trim().ToLowerInvariant();
                s = s.Substring(n + 1);
            }
            n = s.IndexOf('=');
            Name = (n >= 0 ? s.Substring(0, n) : s).Trim();
            Source = n >= 0 ? s.Substring(n + 1).Trim() : Name;
        }

        /// <summary>
        /// The header field as written in the template, so an export writes it back unchanged.
        /// </summary>
        public string CsvName { get; private set; }
        public string Name { get; private set; }
        public string CsvType { get; private set; }
        public string Source { get; private set; }
        public bool Visible { get; set; }

        /// <summary>
        /// The grid value type: Int64 for "i" columns, String otherwise.
        /// </summary>
        public Type ColumnType
        {
            get { return CsvType == "i" ? typeof(Int64) : typeof(string); }
        }
    }
}
