// Stand-in for the SQL Server behind PhoneQueryConnectionString; not a real SQL Server. It speaks
// the TDS 7.4 protocol (public MS-TDS documentation) on 127.0.0.1:14330 without encryption: PRELOGIN,
// LOGIN7, SQL batches and RPC sp_executesql with NVARCHAR, VARCHAR, INT and BIT parameters. The SQL
// runs on SQLite (in memory, seeded from data/seed.sql); what SQLite lacks is translated: TOP (n) and
// the procedure QuavevanQuerylog.dbo.Proc_selQueryCode. A failing statement answers an ERROR token.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Tds
{
    static readonly SqliteConnection db = new("Data Source=:memory:");
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    // Statements SQLite lacks, and what runs for them. The procedure records the query and answers
    // the verdict it was sent.
    static readonly (Regex Pattern, string Sql)[] translations =
    {
        (new Regex(@"^\s*exec\s+(\w+\.)*Proc_selQueryCode\s+@selnum\s*,\s*@code\s*,\s*@openid\s*,\s*@location\s*$", RegexOptions.IgnoreCase),
            "INSERT INTO querylog (selnum, code, openid, location, querydate) VALUES (@selnum, @code, @openid, @location, datetime('now', 'localtime')); SELECT @selnum AS verdict"),
    };

    public static void Start(string seed)
    {
        db.Open();
        using (var cmd = new SqliteCommand(File.ReadAllText(seed), db)) cmd.ExecuteNonQuery();
        var listener = new TcpListener(IPAddress.Loopback, 14330);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(TcpClient client)
    {
        using var stream = client.GetStream();
        try
        {
            while (true)
            {
                var (type, message) = Read(stream);
                var reply = new MemoryStream();
                switch (type)
                {
                    case 0x12: PreLogin(reply); break;
                    // The LOGIN7 message is not read, so any user name and password are accepted,
                    // unlike SQL Server, which checks the login before answering.
                    case 0x10: Login(reply); break;
                    case 0x01: Run(reply, Encoding.Unicode.GetString(message[Headers(message)..]), new()); break;
                    case 0x03: Rpc(reply, message); break;
                    case 0x06: Done(reply, 0xFD, 0x20, 0); break;
                    default: Error(reply, $"packet type 0x{type:X2} is not supported"); break;
                }
                Write(stream, reply.ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }

    static (byte, byte[]) Read(Stream stream)
    {
        var message = new MemoryStream();
        byte type;
        byte[] header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 1) == 0);
        return (type, message.ToArray());
    }

    // Replies go back as tabular-result packets of at most 4096 bytes.
    static void Write(Stream stream, byte[] data)
    {
        var offset = 0;
        do
        {
            var size = Math.Min(4088, data.Length - offset);
            var last = offset + size == data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 });
            stream.Write(data, offset, size);
            offset += size;
        } while (offset < data.Length);
    }

    static int Headers(byte[] message) => BitConverter.ToInt32(message, 0);

    static void PreLogin(MemoryStream reply)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then their data.
        byte[][] data = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var offset = data.Length * 5 + 1;
        for (var i = 0; i < data.Length; i++)
        {
            reply.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)data[i].Length });
            offset += data[i].Length;
        }
        reply.WriteByte(0xFF);
        foreach (var d in data) reply.Write(d);
    }

    static void Login(MemoryStream reply)
    {
        // Always reports master as the current database, where SQL Server switches to the database
        // named in the login.
        EnvChange(reply, 1, BVarChar("ProductQuery"), BVarChar("master"));
        EnvChange(reply, 7, new[] { (byte)Collation.Length }.Concat(Collation).ToArray(), new byte[] { 0 });
        // Packet size is fixed at 4096 both ways, where SQL Server takes the size the client asks
        // for in LOGIN7.
        EnvChange(reply, 4, BVarChar("4096"), BVarChar("4096"));
        var ack = new MemoryStream();
        ack.WriteByte(1);
        ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.Write(BVarChar("Microsoft SQL Server"));
        ack.Write(new byte[] { 11, 0, 0x08, 0x34 });
        Token(reply, 0xAD, ack.ToArray());
        Done(reply, 0xFD, 0, 0);
    }

    static void EnvChange(MemoryStream reply, byte type, byte[] now, byte[] before) =>
        Token(reply, 0xE3, new[] { type }.Concat(now).Concat(before).ToArray());

    static void Token(MemoryStream reply, byte token, byte[] data)
    {
        reply.WriteByte(token);
        reply.Write(BitConverter.GetBytes((ushort)data.Length));
        reply.Write(data);
    }

    static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    static void Done(MemoryStream reply, byte token, ushort status, long rows)
    {
        reply.WriteByte(token);
        reply.Write(BitConverter.GetBytes(status));
        reply.Write(BitConverter.GetBytes((ushort)0xC1));
        reply.Write(BitConverter.GetBytes(rows));
    }

    // An RPC call of sp_executesql: the statement, its declarations, then the parameters.
    static void Rpc(MemoryStream reply, byte[] message)
    {
        var r = new BinaryReader(new MemoryStream(message));
        r.ReadBytes(Headers(message));
        var nameLength = r.ReadUInt16();
        var procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var values = new List<(string Name, object Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            values.Add((name, Value(r)));
        }
        // Only sp_executesql runs; any other procedure call gets this error, where SQL Server runs
        // stored procedures called by name or id.
        if (procedure != "sp_executesql" || values.Count < 1)
        {
            Error(reply, $"Could not find stored procedure '{procedure}'.");
            return;
        }
        // The second parameter, the declaration list, is skipped and the rest are bound by name as
        // sent, whereas SQL Server checks them against the declarations.
        Run(reply, (string)values[0].Value, values.Skip(2).ToList(), true);
    }

    static object Value(BinaryReader r)
    {
        var type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x68:
                r.ReadByte();
                var length = r.ReadByte();
                var bytes = r.ReadBytes(length);
                return length == 0 ? DBNull.Value : type == 0x68 ? bytes[0] != 0 : length == 8 ? BitConverter.ToInt64(bytes) : length == 2 ? BitConverter.ToInt16(bytes) : length == 1 ? bytes[0] : BitConverter.ToInt32(bytes);
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                var max = r.ReadUInt16();
                r.ReadBytes(5);
                var text = type >= 0xE7 ? Encoding.Unicode : Encoding.Latin1;
                if (max != 0xFFFF)
                {
                    var size = r.ReadUInt16();
                    return size == 0xFFFF ? DBNull.Value : text.GetString(r.ReadBytes(size));
                }
                if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                var all = new MemoryStream();
                for (var chunk = r.ReadUInt32(); chunk > 0; chunk = r.ReadUInt32()) all.Write(r.ReadBytes((int)chunk));
                return text.GetString(all.ToArray());
            default:
                throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    static void Run(MemoryStream reply, string sql, List<(string Name, object Value)> values, bool rpc = false)
    {
        var translation = translations.FirstOrDefault(t => t.Pattern.IsMatch(sql));
        if (translation.Sql != null) sql = translation.Sql;
        var top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
        // SELECT TOP (n) becomes a trailing LIMIT n, so "SELECT TOP (1) a FROM t" runs as "SELECT
        // a FROM t LIMIT 1"; only a leading TOP in parentheses is rewritten, where SQL Server also
        // takes TOP n.
        if (top.Success) sql = "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
        var output = new MemoryStream();
        long count = 0;
        try
        {
            lock (db)
            {
                using var cmd = new SqliteCommand(sql, db);
                foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
                using var reader = cmd.ExecuteReader();
                if (reader.FieldCount > 0) count = Rows(output, reader);
                else count = reader.RecordsAffected;
            }
        }
        catch (Exception e) when (e is SqliteException or NotSupportedException)
        {
            Error(reply, e.Message);
            return;
        }
        reply.Write(output.ToArray());
        if (rpc)
        {
            Done(reply, 0xFF, 0x11, count);
            reply.WriteByte(0x79);
            reply.Write(BitConverter.GetBytes(0));
            Done(reply, 0xFE, 0, 0);
        }
        else Done(reply, 0xFD, 0x10, count);
    }

    enum Column { Int, NVarChar, DateTime, Bit }

    // COLMETADATA and a ROW per row, each column typed from its declared SQLite type.
    static long Rows(MemoryStream output, SqliteDataReader reader)
    {
        var columns = new Column[reader.FieldCount];
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        output.WriteByte(0x81);
        output.Write(BitConverter.GetBytes((ushort)columns.Length));
        for (var i = 0; i < columns.Length; i++)
        {
            var declared = reader.GetDataTypeName(i).ToUpperInvariant();
            if (declared.Length == 0) declared = rows.Select(row => row[i]).FirstOrDefault(v => v is not DBNull) is long ? "INT" : "TEXT";
            columns[i] = declared.Contains("INT") ? Column.Int : declared.Contains("BIT") ? Column.Bit
                : declared.Contains("DATE") || declared.Contains("TIME") ? Column.DateTime : Column.NVarChar;
            // Every text column is announced as NVARCHAR of 8000 bytes whatever its declared
            // length, where SQL Server sends each column's own type and size.
            output.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 });
            output.Write(columns[i] switch
            {
                Column.Int => new byte[] { 0x26, 4 },
                Column.Bit => new byte[] { 0x68, 1 },
                Column.DateTime => new byte[] { 0x6F, 8 },
                _ => new byte[] { 0xE7, 0x40, 0x1F }.Concat(Collation).ToArray(),
            });
            output.Write(BVarChar(reader.GetName(i)));
        }
        foreach (var row in rows)
        {
            output.WriteByte(0xD1);
            for (var i = 0; i < columns.Length; i++)
            {
                var v = row[i];
                if (v is DBNull)
                {
                    output.Write(columns[i] == Column.NVarChar ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    continue;
                }
                switch (columns[i])
                {
                    case Column.Int: output.WriteByte(4); output.Write(BitConverter.GetBytes(Convert.ToInt32(v))); break;
                    case Column.Bit: output.WriteByte(1); output.WriteByte(Convert.ToBoolean(v) ? (byte)1 : (byte)0); break;
                    case Column.DateTime:
                        var t = DateTime.Parse(Convert.ToString(v));
                        output.WriteByte(8);
                        output.Write(BitConverter.GetBytes((t.Date - new DateTime(1900, 1, 1)).Days));
                        output.Write(BitConverter.GetBytes((uint)(t.TimeOfDay.TotalMilliseconds * 3 / 10)));
                        break;
                    default:
                        var bytes = Encoding.Unicode.GetBytes(Convert.ToString(v));
                        output.Write(BitConverter.GetBytes((ushort)bytes.Length));
                        output.Write(bytes);
                        break;
                }
            }
        }
        return rows.Count;
    }

    static void Error(MemoryStream reply, string text)
    {
        var data = new MemoryStream();
        // The error number is always 50000, with state 1 and class 16, where SQL Server sends the
        // number and severity of the actual error.
        data.Write(BitConverter.GetBytes(50000));
        data.Write(new byte[] { 1, 16 });
        data.Write(BitConverter.GetBytes((ushort)text.Length));
        data.Write(Encoding.Unicode.GetBytes(text));
        data.Write(BVarChar("stubs"));
        data.Write(BVarChar(""));
        data.Write(BitConverter.GetBytes(1));
        Token(reply, 0xAA, data.ToArray());
        Done(reply, 0xFD, 0x02, 0);
    }
}
