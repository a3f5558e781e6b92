using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BriviTor
{
    /// <summary>
    /// One line of a CSV file.
    /// </summary>
    public class CsvRecord
    {
        public List<string> Fields { get; private set; }

        public CsvRecord()
        {
            Fields = new List<string>();
        }
    }

    /// <summary>
    /// A CSV file as a list of records; the first record is the header where the layout has one.
    /// </summary>
    public class CsvFile
    {
        public List<CsvRecord> Records { get; private set; }

        public CsvFile()
        {
            Records = new List<CsvRecord>();
        }
    }

    /// <summary>
    /// Reads comma-separated records one at a time. A field in double quotes may hold commas,
    /// line breaks and doubled quotes; empty lines are skipped. The encoding is UTF-8 unless a
    /// byte order mark says otherwise.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly TextReader _reader;

        /// <summary>
        /// When true, white space around unquoted fields is removed.
        /// </summary>
        public bool TrimColumns { get; set; }

        public List<string> Fields { get; private set; }

        public int FieldCount
        {
            get { return Fields.Count; }
        }

        public CsvReader(string path)
        {
            _reader = new StreamReader(path, Encoding.UTF8, true);
            TrimColumns = true;
            Fields = new List<string>();
        }

        /// <summary>
        /// Returns false at the end of the file, leaving no fields.
        /// </summary>
        public bool ReadNextRecord()
        {
            Fields = new List<string>();
            int c;
            do
            {
                c = _reader.Read();
            }
            while (c == '\r' || c == '\n');
            if (c == -1)
                return false;
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            while (true)
            {
                if (c == '"' && field.Length == 0 && !quoted)
                {
                    quoted = true;
                    while (true)
                    {
                        c = _reader.Read();
                        if (c == -1)
                            break;
                        if (c == '"')
                        {
                            if (_reader.Peek() != '"')
                                break;
                            _reader.Read();
                        }
                        field.Append((char)c);
                    }
                    c = _reader.Read();
                    continue;
                }
                if (c == ',' || c == '\r' || c == '\n' || c == -1)
                {
                    Fields.Add(quoted || !TrimColumns ? field.ToString() : field.ToString().Trim());
                    field.Clear();
                    quoted = false;
                    if (c != ',')
                        return true;
                }
                else
                {
                    field.Append((char)c);
                }
                c = _reader.Read();
            }
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }

    /// <summary>
    /// Writes a CsvFile as UTF-8 with CRLF line ends, quoting fields that hold commas, quotes,
    /// line breaks or surrounding spaces.
    /// </summary>
    public class CsvWriter : IDisposable
    {
        public void WriteCsv(CsvFile file, string path)
        {
            using (StreamWriter w = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                foreach (CsvRecord r in file.Records)
                {
                    for (int i = 0; i < r.Fields.Count; i++)
                    {
                        if (i > 0)
                            w.Write(',');
                        w.Write(Quote(r.Fields[i] ?? ""));
                    }
                    w.Write("\r\n");
                }
            }
        }

        private static string Quote(string s)
        {
            if (s.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0 && s.Trim().Length == s.Length)
                return s;
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        public void Dispose()
        {
        }
    }
}
