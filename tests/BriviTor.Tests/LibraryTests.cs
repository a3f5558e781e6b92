/*
 * Checks the helper classes the form builds on, without any form. It covers how TypeOfColumn
 * parses a typed CSV header, that CsvWriter and CsvReader give back the same fields, how the
 * SQLite client maps integer columns to .NET types, how LoadFile stores and reads the log
 * settings, and when LoadFile.RelativePath shortens a path. The tests do not depend on each other;
 * the constructor only makes sure TestEnv has redirected the settings and registry first.
 */
using System;
using System.Data;
using System.IO;
using Community.CsharpSqlite.SQLiteClient;
using Xunit;

namespace BriviTor.Tests
{
    public class LibraryTests
    {
        public LibraryTests()
        {
            // Init triggers TestEnv's static constructor, so the settings that LoadFile.Encode
            // writes go to the test folder.
            TestEnv.Init();
        }

        [Fact]
        public void TypeOfColumnParsesTypedHeaders()
        {
            // The header form is type:Name=Source. "i" maps to Int64, Source is the part after
            // "=", and CsvName keeps the whole header text.
            TypeOfColumn t = new TypeOfColumn("i:Points=PTS", true);
            Assert.Equal(new object[] { "Points", "i", "PTS", typeof(Int64), "i:Points=PTS", true },
                new object[] { t.Name, t.CsvType, t.Source, t.ColumnType, t.CsvName, t.Visible });

            // Without "=", Source equals Name; type "p" gives a string column.
            t = new TypeOfColumn("p:Photo", true);
            Assert.Equal(new object[] { "Photo", "p", "Photo", typeof(string) }, new object[] { t.Name, t.CsvType, t.Source, t.ColumnType });

            // Without a type the column is a string; the hidden columns carry visible = false.
            t = new TypeOfColumn("FirstName", false);
            Assert.Equal(new object[] { "FirstName", "s", "FirstName", false }, new object[] { t.Name, t.CsvType, t.Source, t.Visible });
        }

        [Fact]
        public void CsvWriteAndReadRoundTrip()
        {
            string f = Path.Combine(TestEnv.NewDir("csv"), "t.csv");
            CsvFile cf = new CsvFile();
            // The rows cover a comma with Cyrillic text, embedded quotes, an empty field, a line
            // break inside a field, and leading and trailing spaces, all of which need quoting to
            // survive.
            string[][] rows =
            {
                new[] { "s:Name", "i:Number" },
                new[] { "Иванов, Пётр", "7" },
                new[] { "say \"hi\"", "" },
                new[] { "two\r\nlines", " padded " },
            };
            foreach (string[] r in rows)
            {
                CsvRecord rec = new CsvRecord();
                rec.Fields.AddRange(r);
                cf.Records.Add(rec);
            }
            using (CsvWriter w = new CsvWriter())
                w.WriteCsv(cf, f);

            using (CsvReader r = new CsvReader(f))
            {
                // Trimming is turned off so " padded " keeps its spaces; the typed header row is
                // read back like any other record.
                r.TrimColumns = false;
                foreach (string[] expected in rows)
                {
                    Assert.True(r.ReadNextRecord());
                    Assert.Equal(expected, r.Fields.ToArray());
                }
                // Exactly four records come back, so the field with a line break must not split
                // into two.
                Assert.False(r.ReadNextRecord());
            }
        }

        /// <summary>
        /// Columns declared exactly INT or INTEGER give Int32 while the value fits; other integer
        /// columns (the Players table's INTETGER) and large values give Int64.
        /// </summary>
        [Fact]
        public void SqliteAdapterMapsIntegerColumnsToInt32()
        {
            // The folder name contains ", ", the same separator the connection string uses between
            // its parts, so this also checks that the uri value is read whole.
            string db = Path.Combine(TestEnv.NewDir("sqlite, with comma"), "a.TitleDB");
            using (SqliteConnection c = new SqliteConnection(String.Format("Version=3, uri=file:{0}", db)))
            {
                c.Open();
                Assert.Equal(ConnectionState.Open, c.State);
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = "CREATE TABLE T (ID INTEGER, N int, P INTETGER, S VARCHAR(100))";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO T VALUES (@id, @n, @p, @s)";
                cmd.Parameters.Add(new SqliteParameter("@id", DbType.Int64));
                cmd.Parameters.Add(new SqliteParameter("@n", DbType.Int64));
                cmd.Parameters.Add(new SqliteParameter("@p", DbType.Int64));
                cmd.Parameters.Add(new SqliteParameter("@s", DbType.String));
                // Values: 5 in an INTEGER column, 3000000000 (above Int32.MaxValue) in an int
                // column, 7 in the INTETGER column, and null in the text column.
                cmd.Parameters["@id"].Value = 5;
                cmd.Parameters["@n"].Value = 3000000000L;
                cmd.Parameters["@p"].Value = 7;
                cmd.Parameters["@s"].Value = null;
                cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT * FROM T";
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(4, r.FieldCount);
                    Assert.Equal("INTEGER", r.GetDataTypeName(0));
                    // The lookup "id" finds column ID, so names match regardless of case;
                    // GetValues below yields the same Int32.
                    Assert.Equal(5, (int)r["id"]);
                    // 3000000000 does not fit an Int32, so the int column yields a long; the
                    // INTETGER column yields a long even for 7.
                    Assert.Equal(3000000000L, r[1]);
                    Assert.Equal(7L, r["P"]);
                    Assert.Equal(DBNull.Value, r["S"]);
                    object[] o = new object[4];
                    r.GetValues(o);
                    Assert.IsType<int>(o[0]);
                }
                // SQLite takes the double-quoted words as string literals because no column of
                // that name exists.
                cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type=\"table\" and name=\"T\"";
                Assert.StartsWith("CREATE TABLE T", (string)cmd.ExecuteScalar());
                c.Close();
            }
        }

        [Fact]
        public void EncodeDecodeRoundTrip()
        {
            // Encode takes four values, and Decode returns them as a four-element array in the
            // same order.
            LoadFile.Encode("ftp://127.0.0.1/dump.txt", "user", "secret", "photos");
            Assert.Equal(new[] { "ftp://127.0.0.1/dump.txt", "user", "secret", "photos" }, LoadFile.Decode());

            // The password is kept only with a login.
            LoadFile.Encode("file:///tmp/dump.txt", "", "secret", "");
            // An empty fourth value comes back as "players".
            Assert.Equal(new[] { "file:///tmp/dump.txt", "", "", "players" }, LoadFile.Decode());

            // A value that does not decrypt gives blanks.
            Properties.Settings.Default.PathToLog = Convert.ToBase64String(new byte[16]);
            Assert.Equal(new[] { "", "", "", "players" }, LoadFile.Decode());
        }

        [Fact]
        public void RelativePathOnlyInsideTheRoot()
        {
            // The paths are built with the platform separator so the same test runs on Windows and
            // Linux.
            char s = Path.DirectorySeparatorChar;
            string file = "c:" + s + "data" + s + "team" + s + "a.png";
            // Relative under a drive root written with backslashes; elsewhere (Linux) unchanged.
            Assert.Equal(s == '\\' ? "team\\a.png" : file, LoadFile.RelativePath("C:" + s + "Data" + s, file));
            string other = "C:" + s + "Database" + s + "x.png";
            // C:\Data is a prefix of C:\Database only as text, not as a folder, so the path stays
            // absolute.
            Assert.Equal(other, LoadFile.RelativePath("C:" + s + "Data", other));
            // A drive root alone as the root returns the file unchanged.
            Assert.Equal(file, LoadFile.RelativePath("C:" + s, file));
        }
    }
}
