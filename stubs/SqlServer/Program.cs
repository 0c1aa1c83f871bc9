// SQL Server stand-in for development and tests: SQL Server cannot run here. It speaks as much of
// TDS 7.4 as System.Data.SqlClient uses for stored procedures (PRELOGIN without encryption, LOGIN7,
// RPC requests) and runs each procedure call as a call of the PostgreSQL function of that name:
// [dbo].[Name] or Name is dbo.name, [cfg].Name is cfg.name, parameters passed by name without the @.
// A parameter sent as "default" is left out, so the function's DEFAULT applies. A function that
// returns void gives no result, one that returns integer gives the return status, any other gives a
// result set. An error raised with a SQLSTATE from 50001 up reaches the client as that error number.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.Json;
using Npgsql;
using NpgsqlTypes;

var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"))).RootElement;
var dataSource = NpgsqlDataSource.Create(settings.GetProperty("PostgreSql").GetString());
int port = settings.GetProperty("Port").GetInt32();
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, dataSource).Run());
}

/// <summary>One client connection: reads TDS messages and answers each.</summary>
class TdsSession
{
    const int PacketSize = 4096;

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly NpgsqlDataSource dataSource;

    public TdsSession(TcpClient client, NpgsqlDataSource dataSource)
    {
        this.client = client;
        this.dataSource = dataSource;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            byte[] message;
            byte type;
            while ((message = ReadMessage(out type)) != null)
            {
                switch (type)
                {
                    case 0x12: Send(Prelogin()); break;
                    case 0x10: Send(Login()); break;
                    case 0x03: Send(RunRpc(message)); break;
                    case 0x06: Send(Done(0xFD, 0x0020, 0)); break;
                    // SQL batches, and every other message type not handled above, get error 50000
                    // here; SQL Server would run a SQL batch as given.
                    default: Send(Error(50000, "Only stored procedure calls are supported", ""), Done(0xFD, 0x0002, 0)); break;
                }
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            client.Close();
        }
    }

    /// <summary>Joins the packets of one message; null when the client has closed.</summary>
    byte[] ReadMessage(out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadFully(header))
            {
                return null;
            }

            type = header[0];
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFully(body))
            {
                return null;
            }

            message.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                return message.ToArray();
            }
        }
    }

    bool ReadFully(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0)
            {
                return false;
            }

            read += n;
        }

        return true;
    }

    /// <summary>Sends the tokens as one tabular-result message, split into packets.</summary>
    void Send(params byte[][] tokens)
    {
        var data = Concat(tokens);
        int offset = 0;
        byte packetId = 1;
        do
        {
            int length = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + length == data.Length;
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, length);
            stream.Write(packet);
            offset += length;
        }
        while (offset < data.Length);
    }

    static byte[] Prelogin()
    {
        // Options: version, encryption (2: not supported), instance (0: matches), thread id, MARS (off).
        var options = new (byte Token, byte[] Data)[]
        {
            (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0x00 }),
            (0x03, new byte[4]),
            (0x04, new byte[] { 0x00 })
        };
        var w = new TdsWriter();
        int offset = options.Length * 5 + 1;
        foreach (var option in options)
        {
            w.Byte(option.Token);
            w.UInt16BigEndian(offset);
            w.UInt16BigEndian(option.Data.Length);
            offset += option.Data.Length;
        }

        w.Byte(0xFF);
        foreach (var option in options)
        {
            w.Bytes(option.Data);
        }

        return w.ToArray();
    }

    static byte[] Login()
    {
        var loginAck = new TdsWriter();
        loginAck.Byte(1);
        loginAck.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        loginAck.BVarChar("SQL Server stand-in");
        loginAck.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });

        var collation = new TdsWriter();
        collation.Byte(7);
        collation.Byte((byte)TdsWriter.Collation.Length);
        collation.Bytes(TdsWriter.Collation);
        collation.Byte(0);

        // Login is accepted without checking the user name or password, and the database is always
        // reported as Trinity and the packet size as 4096. SQL Server checks the credentials, uses
        // the requested or default database and negotiates the packet size.
        return new TdsWriter()
            .Token(0xE3, EnvChange(1, "Trinity", "master"))
            .Token(0xE3, collation.ToArray())
            .Token(0xE3, EnvChange(4, PacketSize.ToString(), PacketSize.ToString()))
            .Token(0xAD, loginAck.ToArray())
            .Bytes(Done(0xFD, 0, 0))
            .ToArray();
    }

    static byte[] EnvChange(byte type, string newValue, string oldValue)
    {
        var w = new TdsWriter();
        w.Byte(type);
        w.BVarChar(newValue);
        w.BVarChar(oldValue);
        return w.ToArray();
    }

    static byte[] Done(byte token, int status, long rowCount)
    {
        var w = new TdsWriter();
        w.Byte(token);
        w.UInt16(status);
        w.UInt16(0xE0);
        w.Int64(rowCount);
        return w.ToArray();
    }

    static byte[] Error(int number, string message, string procedure)
    {
        var w = new TdsWriter();
        w.Int32(number);
        w.Byte(1);
        w.Byte(16);
        w.UsVarChar(message);
        w.BVarChar("stand-in");
        w.BVarChar(procedure);
        w.Int32(1);
        return new TdsWriter().Token(0xAA, w.ToArray()).ToArray();
    }

    /// <summary>Runs one RPC request as a PostgreSQL function call and returns the response tokens.</summary>
    byte[] RunRpc(byte[] message)
    {
        var r = new TdsReader(message);
        r.Position = (int)r.UInt32(); // ALL_HEADERS
        int nameLength = r.UInt16();
        // A procedure sent by id rather than by name becomes sp_ followed by the id and is looked
        // up as a function of that name; SQL Server would run the system procedure with that id.
        string procedure = nameLength == 0xFFFF ? "sp_" + r.UInt16() : r.Chars(nameLength);
        r.UInt16(); // option flags
        var parts = procedure.Replace("[", "").Replace("]", "").ToLowerInvariant().Split('.');
        string schema = parts.Length > 1 ? parts[parts.Length - 2] : "dbo";
        string function = parts[parts.Length - 1];
        try
        {
            var parameters = new List<(string Name, NpgsqlDbType Type, object Value)>();
            // Only the first request of a batch is run: parameter reading stops at a batch
            // separator and the rest of the message is dropped, whereas SQL Server runs each
            // request in turn.
            while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF)
            {
                string name = r.Chars(r.Byte()).TrimStart('@').ToLowerInvariant();
                byte status = r.Byte();
                var (type, value) = r.TypedValue();
                // Output parameters are passed like input ones and their values are never sent
                // back, whereas SQL Server returns them after the call.
                if ((status & 0x02) == 0)
                {
                    parameters.Add((name, type, value));
                }
            }

            using var connection = dataSource.OpenConnection();
            var lookup = new NpgsqlCommand(
                "SELECT p.prorettype::regtype::text, p.proretset FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace " +
                "WHERE n.nspname = $1 AND p.proname = $2 LIMIT 1", connection);
            lookup.Parameters.Add(new NpgsqlParameter { Value = schema });
            lookup.Parameters.Add(new NpgsqlParameter { Value = function });
            string returnType;
            bool returnsSet;
            using (var reader = lookup.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return Concat(Error(2812, "Could not find stored procedure '" + procedure + "'.", procedure), Done(0xFE, 0x0002, 0));
                }

                returnType = reader.GetString(0);
                returnsSet = reader.GetBoolean(1);
            }

            string call = "\"" + schema + "\".\"" + function + "\"(" +
                string.Join(", ", parameters.Select((p, i) => "\"" + p.Name + "\" => $" + (i + 1))) + ")";
            bool resultSet = returnsSet || (returnType != "void" && returnType != "integer");
            var command = new NpgsqlCommand(resultSet ? "SELECT * FROM " + call : "SELECT " + call, connection);
            foreach (var p in parameters)
            {
                command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = p.Type, Value = p.Value ?? DBNull.Value });
            }

            if (!resultSet)
            {
                object result = command.ExecuteScalar();
                int returnStatus = result is int ? (int)result : 0;
                return Concat(ReturnStatus(returnStatus), Done(0xFE, 0, 0));
            }

            using (var reader = command.ExecuteReader())
            {
                var columns = reader.GetColumnSchema();
                var w = new TdsWriter();
                w.Byte(0x81);
                w.UInt16(columns.Count);
                foreach (var column in columns)
                {
                    w.Int32(0);
                    w.UInt16(0x0001);
                    w.TypeInfo(column);
                    w.BVarChar(column.ColumnName);
                }

                long rows = 0;
                while (reader.Read())
                {
                    w.Byte(0xD1);
                    for (int i = 0; i < columns.Count; i++)
                    {
                        w.Value(columns[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                    }

                    rows++;
                }

                return Concat(w.ToArray(), Done(0xFF, 0x0011, rows), ReturnStatus(0), Done(0xFE, 0, 0));
            }
        }
        catch (Exception ex)
        {
            // A user error keeps its number from 50001 up; any other error is 50000.
            var postgres = ex as PostgresException;
            int number;
            if (postgres == null || !int.TryParse(postgres.SqlState, out number) || number <= 50000)
            {
                number = 50000;
            }

            return Concat(Error(number, postgres == null ? ex.Message : postgres.MessageText, procedure), Done(0xFE, 0x0002, 0));
        }
    }

    static byte[] ReturnStatus(int status)
    {
        return new TdsWriter().Byte(0x79).Int32(status).ToArray();
    }

    static byte[] Concat(params byte[][] parts)
    {
        return parts.SelectMany(p => p).ToArray();
    }
}

/// <summary>Reads the little-endian values and typed parameters of an RPC request.</summary>
class TdsReader
{
    readonly byte[] data;

    public TdsReader(byte[] data)
    {
        this.data = data;
    }

    public int Position { get; set; }
    public bool AtEnd { get { return Position >= data.Length; } }

    public byte Peek() { return data[Position]; }
    public byte Byte() { return data[Position++]; }
    public int UInt16() { int v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
    public uint UInt32() { uint v = BitConverter.ToUInt32(data, Position); Position += 4; return v; }
    public byte[] Bytes(int count) { var v = data.AsSpan(Position, count).ToArray(); Position += count; return v; }
    public string Chars(int count) { return Encoding.Unicode.GetString(Bytes(count * 2)); }

    /// <summary>Reads TYPE_INFO and the value that follows it; null for a NULL value.</summary>
    public (NpgsqlDbType, object) TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: // INTN
            {
                Byte();
                int length = Byte();
                var bytes = Bytes(length);
                switch (length)
                {
                    case 0: return (NpgsqlDbType.Integer, null);
                    case 1: return (NpgsqlDbType.Integer, (int)bytes[0]);
                    case 2: return (NpgsqlDbType.Integer, (int)BitConverter.ToInt16(bytes));
                    case 4: return (NpgsqlDbType.Integer, BitConverter.ToInt32(bytes));
                    default: return (NpgsqlDbType.Bigint, BitConverter.ToInt64(bytes));
                }
            }
            case 0x68: // BITN
            {
                Byte();
                var bytes = Bytes(Byte());
                return (NpgsqlDbType.Boolean, bytes.Length == 0 ? null : bytes[0] != 0);
            }
            case 0x6D: // FLTN
            {
                Byte();
                var bytes = Bytes(Byte());
                return (NpgsqlDbType.Double, bytes.Length == 0 ? null : bytes.Length == 4 ? BitConverter.ToSingle(bytes) : BitConverter.ToDouble(bytes));
            }
            case 0x24: // GUIDTYPE
            {
                Byte();
                var bytes = Bytes(Byte());
                return (NpgsqlDbType.Uuid, bytes.Length == 0 ? null : new Guid(bytes));
            }
            case 0x6F: // DATETIMN
            {
                Byte();
                var bytes = Bytes(Byte());
                if (bytes.Length == 0)
                {
                    return (NpgsqlDbType.Timestamp, null);
                }

                var value = bytes.Length == 4
                    ? TdsWriter.SqlEpoch.AddDays(BitConverter.ToUInt16(bytes)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                    : TdsWriter.SqlEpoch.AddDays(BitConverter.ToInt32(bytes)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0));
                return (NpgsqlDbType.Timestamp, value);
            }
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
            {
                Byte();
                Byte();
                int scale = Byte();
                var bytes = Bytes(Byte());
                if (bytes.Length == 0)
                {
                    return (NpgsqlDbType.Numeric, null);
                }

                var magnitude = new BigInteger(bytes.Skip(1).ToArray(), isUnsigned: true);
                decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                return (NpgsqlDbType.Numeric, bytes[0] == 1 ? value : -value);
            }
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // VARCHAR
            case 0xAF: // CHAR
            {
                int maxLength = UInt16();
                Bytes(5);
                var encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                var bytes = maxLength == 0xFFFF ? Plp() : Text(UInt16());
                return (NpgsqlDbType.Text, bytes == null ? null : encoding.GetString(bytes));
            }
            default:
                // Types not listed here, such as binary, money, date or datetime2 parameters, fail
                // at this point and reach the client as error 50000, whereas SQL Server accepts
                // them.
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported");
        }
    }

    byte[] Text(int length)
    {
        return length == 0xFFFF ? null : Bytes(length);
    }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(data, Position);
        Position += 8;
        if (total == ulong.MaxValue)
        {
            return null;
        }

        var value = new MemoryStream();
        uint chunk;
        while ((chunk = UInt32()) != 0)
        {
            value.Write(Bytes((int)chunk));
        }

        return value.ToArray();
    }
}

/// <summary>Writes the little-endian values, tokens and typed columns of a response.</summary>
class TdsWriter
{
    public static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General, case-insensitive
    readonly MemoryStream buffer = new MemoryStream();

    public byte[] ToArray() { return buffer.ToArray(); }
    public TdsWriter Byte(byte value) { buffer.WriteByte(value); return this; }
    public TdsWriter Bytes(byte[] value) { buffer.Write(value); return this; }
    public TdsWriter UInt16(int value) { return Bytes(BitConverter.GetBytes((ushort)value)); }
    public TdsWriter Int32(int value) { return Bytes(BitConverter.GetBytes(value)); }
    public TdsWriter Int64(long value) { return Bytes(BitConverter.GetBytes(value)); }
    public TdsWriter UInt16BigEndian(int value) { return Byte((byte)(value >> 8)).Byte((byte)value); }
    public TdsWriter BVarChar(string value) { Byte((byte)value.Length); return Bytes(Encoding.Unicode.GetBytes(value)); }
    public TdsWriter UsVarChar(string value) { UInt16(value.Length); return Bytes(Encoding.Unicode.GetBytes(value)); }

    /// <summary>A token with a two-byte length before its body.</summary>
    public TdsWriter Token(byte token, byte[] body)
    {
        return Byte(token).UInt16(body.Length).Bytes(body);
    }

    public void TypeInfo(Npgsql.Schema.NpgsqlDbColumn column)
    {
        switch (column.DataTypeName)
        {
            case "integer": Byte(0x26).Byte(4); break;
            case "bigint": Byte(0x26).Byte(8); break;
            case "smallint": Byte(0x26).Byte(2); break;
            case "boolean": Byte(0x68).Byte(1); break;
            case "double precision": Byte(0x6D).Byte(8); break;
            case "real": Byte(0x6D).Byte(4); break;
            case "uuid": Byte(0x24).Byte(16); break;
            case "numeric": Byte(0x6A).Byte(17).Byte((byte)(column.NumericPrecision ?? 38)).Byte((byte)(column.NumericScale ?? 10)); break;
            // Dates and both timestamp kinds go out as 8-byte datetime with no time zone, whereas
            // SQL Server sends date and datetimeoffset columns as those types.
            case "date":
            case "timestamp without time zone":
            case "timestamp with time zone": Byte(0x6F).Byte(8); break;
            // Result columns of any other PostgreSQL type, text included, go out as nvarchar(max),
            // whereas SQL Server sends each column's declared type.
            default: Byte(0xE7).UInt16(0xFFFF).Bytes(Collation); break; // nvarchar(max)
        }
    }

    public void Value(Npgsql.Schema.NpgsqlDbColumn column, object value)
    {
        switch (column.DataTypeName)
        {
            case "integer":
            case "bigint":
            case "smallint":
            case "boolean":
            case "double precision":
            case "real":
                if (value == null)
                {
                    Byte(0);
                    break;
                }

                byte[] bytes = value switch
                {
                    int i => BitConverter.GetBytes(i),
                    long l => BitConverter.GetBytes(l),
                    short s => BitConverter.GetBytes(s),
                    bool b => new[] { (byte)(b ? 1 : 0) },
                    double d => BitConverter.GetBytes(d),
                    _ => BitConverter.GetBytes((float)value)
                };
                Byte((byte)bytes.Length).Bytes(bytes);
                break;
            case "uuid":
                if (value == null) Byte(0); else Byte(16).Bytes(((Guid)value).ToByteArray());
                break;
            case "numeric":
                if (value == null)
                {
                    Byte(0);
                    break;
                }

                int scale = column.NumericScale ?? 10;
                decimal number = Math.Round((decimal)value, scale);
                var magnitude = BigInteger.Parse(Math.Abs(number).ToString("F" + scale, CultureInfo.InvariantCulture).Replace(".", ""));
                var digits = new byte[16];
                magnitude.ToByteArray(isUnsigned: true).CopyTo(digits, 0);
                Byte(17).Byte((byte)(number < 0 ? 0 : 1)).Bytes(digits);
                break;
            case "date":
            case "timestamp without time zone":
            case "timestamp with time zone":
                if (value == null)
                {
                    Byte(0);
                    break;
                }

                var time = (DateTime)value;
                Byte(8).Int32((time.Date - SqlEpoch).Days).Int32((int)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            default:
                if (value == null)
                {
                    Int64(-1);
                    break;
                }

                var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                Int64(text.Length);
                if (text.Length > 0)
                {
                    Int32(text.Length).Bytes(text);
                }

                Int32(0);
                break;
        }
    }
}
