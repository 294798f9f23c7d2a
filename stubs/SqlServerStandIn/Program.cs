// Stand-in for SQL Server, which can't be had on these machines (not SQL Server itself).
// It answers the part of SQL Server's wire protocol (TDS) that System.Data.SqlClient uses, and hands
// every stored-procedure call to MariaDB, where the procedures of db/ live: all it answers comes from MariaDB.
// Settings: args[0] the port on 127.0.0.1 (the one Web.config's connection strings name),
//           args[1] the MariaDB connection string.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

// Listens on loopback and answers SQL Server clients from MariaDB. Each connection is served on
// its own task, and within it messages are read and answered one at a time. Only prelogin, login,
// RPC and attention messages are handled. Unlike SQL Server, logins are not checked, and every
// other message, such as a SQL batch, gets an empty done token without anything being run.
int port = int.Parse(args[0]);
string mariaDb = args[1];
byte[] preloginAnswer = { 0x00, 0x00, 0x1A, 0x00, 0x06, 0x01, 0x00, 0x20, 0x00, 0x01, 0x02, 0x00, 0x21, 0x00, 0x01,
    0x03, 0x00, 0x22, 0x00, 0x00, 0x04, 0x00, 0x22, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 };

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

async Task Serve(TcpClient client)
{
    using (client)
    {
        NetworkStream stream = client.GetStream();
        try
        {
            while (true)
            {
                (byte type, byte[] body) = await ReadMessage(stream);
                var answer = new Tds();
                switch (type)
                {
                    case 0x12: answer.Bytes(preloginAnswer); break;
                    case 0x10: answer.Login(new MySqlConnectionStringBuilder(mariaDb).Database); break;
                    case 0x03: await Rpc(body, answer); break;
                    case 0x06: answer.Done(0xFD, 0x20, 0); break;
                    default: answer.Done(0xFD, 0, 0); break;
                }
                await Send(stream, answer.ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }
}

// One client message: the payloads of its packets up to the one marked end of message.
async Task<(byte, byte[])> ReadMessage(NetworkStream stream)
{
    var body = new MemoryStream();
    var header = new byte[8];
    do
    {
        await stream.ReadExactlyAsync(header);
        var payload = new byte[(header[2] << 8 | header[3]) - 8];
        await stream.ReadExactlyAsync(payload);
        body.Write(payload);
    } while ((header[1] & 0x01) == 0);
    return (header[0], body.ToArray());
}

// The answer in packets of at most 8000 bytes, header included.
async Task Send(NetworkStream stream, byte[] answer)
{
    int offset = 0;
    do
    {
        int length = Math.Min(7992, answer.Length - offset);
        bool last = offset + length == answer.Length;
        await stream.WriteAsync(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
        await stream.WriteAsync(answer.AsMemory(offset, length));
        offset += length;
    } while (offset < answer.Length);
}

async Task Rpc(byte[] b, Tds answer)
{
    int p = BitConverter.ToInt32(b, 0);
    int nameLength = BitConverter.ToUInt16(b, p);
    string proc = Encoding.Unicode.GetString(b, p + 2, nameLength * 2).Split('.').Last().Trim('[', ']');
    p += 4 + nameLength * 2;
    var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
    while (p < b.Length)
    {
        string name = Encoding.Unicode.GetString(b, p + 1, b[p] * 2).TrimStart('@');
        p += 2 + b[p] * 2;
        byte type = b[p++];
        if (type == 0x26)
        {
            int length = b[p + 1];
            long number = 0;
            for (int i = length - 1; i >= 0; i--) number = number << 8 | b[p + 2 + i];
            values[name] = length == 0 ? null : length == 4 ? (int)number : number;
            p += 2 + length;
            continue;
        }
        // Every parameter type other than INTN is read as character data, where SQL Server would
        // take each type in its own format.
        bool unicode = type == 0xE7 || type == 0xEF;
        bool plp = BitConverter.ToUInt16(b, p) == 0xFFFF; // nvarchar(max): the value comes in chunks
        p += 7; // max length, collation
        var text = new MemoryStream();
        bool isNull;
        if (plp)
        {
            isNull = BitConverter.ToUInt64(b, p) == ulong.MaxValue;
            p += 8;
            if (!isNull)
            {
                for (int chunk; (chunk = BitConverter.ToInt32(b, p)) > 0; p += 4 + chunk) text.Write(b, p + 4, chunk);
                p += 4;
            }
        }
        else
        {
            int length = BitConverter.ToUInt16(b, p);
            p += 2;
            isNull = length == 0xFFFF;
            if (!isNull)
            {
                text.Write(b, p, length);
                p += length;
            }
        }
        values[name] = isNull ? null : (unicode ? Encoding.Unicode : Encoding.Latin1).GetString(text.ToArray());
    }

    try
    {
        await using var db = new MySqlConnection(mariaDb);
        await db.OpenAsync();
        bool metadata = proc.Equals("sp_procedure_params_100_managed", StringComparison.OrdinalIgnoreCase);
        var lookup = new MySqlCommand(
            "SELECT p.PARAMETER_NAME, p.PARAMETER_MODE, p.DATA_TYPE, p.CHARACTER_MAXIMUM_LENGTH, p.NUMERIC_PRECISION, p.NUMERIC_SCALE " +
            "FROM information_schema.ROUTINES r LEFT JOIN information_schema.PARAMETERS p " +
            "ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.SPECIFIC_NAME " +
            "WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_TYPE = 'PROCEDURE' AND r.ROUTINE_NAME = @name ORDER BY p.ORDINAL_POSITION", db);
        lookup.Parameters.AddWithValue("@name", metadata ? values["procedure_name"] : proc);
        List<object?[]> parameters;
        await using (var r = await lookup.ExecuteReaderAsync()) parameters = await Rows(r);
        if (metadata)
        {
            // What SqlCommandBuilder.DeriveParameters reads: SQL Server's @RETURN_VALUE row first, then the parameters in order.
            var rows = new List<object?[]>();
            if (parameters.Count > 0) rows.Add(new object?[] { "@RETURN_VALUE", 4, 8, null, 10, 0 });
            foreach (var q in parameters.Where(q => q[0] != null))
            {
                // MariaDB types outside this list are reported as VarChar and lengths are capped
                // at 8000, unlike SQL Server, which reports each parameter's real type and length.
                int type = (string)q[2]! switch { "char" => 3, "int" => 8, "bigint" => 0, "datetime" => 4, "decimal" => 5, _ => 22 };
                rows.Add(new[] { "@" + q[0], (string)q[1]! == "IN" ? 1 : 2, type, q[3] == null ? null : (int)Math.Min(Convert.ToInt64(q[3]), 8000), q[4], q[5] });
            }
            answer.ResultSet(new[] { ("PARAMETER_NAME", 0), ("PARAMETER_TYPE", 2), ("MANAGED_DATA_TYPE", 2), ("CHARACTER_MAXIMUM_LENGTH", 4), ("NUMERIC_PRECISION", 2), ("NUMERIC_SCALE", 2) }, rows);
        }
        else if (parameters.Count == 0)
        {
            answer.Error(2812, $"Could not find stored procedure '{proc}'.", proc);
            return;
        }
        else
        {
            var names = parameters.Where(q => q[0] != null).Select(q => (string)q[0]!).ToList();
            var call = new MySqlCommand($"CALL `{proc}`({string.Join(", ", names.Select((n, i) => "@p" + i))})", db);
            for (int i = 0; i < names.Count; i++) call.Parameters.AddWithValue("@p" + i, values.GetValueOrDefault(names[i]) ?? DBNull.Value);
            await using var r = await call.ExecuteReaderAsync();
            do
            {
                if (r.FieldCount == 0) continue;
                var columns = Enumerable.Range(0, r.FieldCount).Select(i => (r.GetName(i), IntegerSize(r.GetFieldType(i)))).ToArray();
                answer.ResultSet(columns, await Rows(r));
            } while (await r.NextResultAsync());
        }
        // The return status is always 0, whatever the procedure did, unlike SQL Server, which
        // sends the value the procedure returns.
        answer.ReturnStatus();
        answer.Done(0xFE, 0, 0);
    }
    catch (MySqlException e)
    {
        // Other MariaDB errors become number 50000 with MariaDB's message, not SQL Server's own
        // error numbers.
        answer.Error(e.ErrorCode == MySqlErrorCode.StoredProcedureDoesNotExist ? 2812 : 50000, e.Message, proc);
    }
}

// The rows of the reader's current result set.
static async Task<List<object?[]>> Rows(MySqlDataReader r)
{
    var rows = new List<object?[]>();
    while (await r.ReadAsync())
    {
        var row = new object?[r.FieldCount];
        for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
        rows.Add(row);
    }
    return rows;
}

static int IntegerSize(Type t) =>
    t == typeof(long) || t == typeof(ulong) ? 8 :
    t == typeof(int) || t == typeof(uint) || t == typeof(short) || t == typeof(ushort) || t == typeof(sbyte) || t == typeof(byte) ? 4 : 0;

// The tokens of one answer. A column of size 0 is nvarchar(4000); sizes 2, 4 and 8 are integers (INTN).
class Tds
{
    readonly MemoryStream buffer = new();

    public byte[] ToArray() => buffer.ToArray();
    public void Bytes(params byte[] b) => buffer.Write(b);
    void U16(int v) => Bytes((byte)v, (byte)(v >> 8));
    void U32(long v) => Bytes(BitConverter.GetBytes((int)v));
    void Unicode(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    void BVarchar(string s) { Bytes((byte)s.Length); Unicode(s); }

    // A token whose body is preceded by its length (u16).
    void Sized(byte token, Action<Tds> body)
    {
        var inner = new Tds();
        body(inner);
        Bytes(token);
        U16((int)inner.buffer.Length);
        Bytes(inner.ToArray());
    }

    public void Login(string database)
    {
        Sized(0xE3, t => { t.Bytes(0x01); t.BVarchar(database); t.BVarchar("master"); });
        Bytes(0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00);
        Sized(0xAD, t => { t.Bytes(0x01, 0x74, 0x00, 0x00, 0x04); t.BVarchar("Microsoft SQL Server"); t.Bytes(0x0F, 0x00, 0x07, 0xD0); });
        Done(0xFD, 0, 0);
    }

    public void Done(byte token, int status, long rows)
    {
        Bytes(token);
        U16(status);
        U16(token == 0xFF ? 0xC1 : 0);
        Bytes(BitConverter.GetBytes(rows));
    }

    public void ReturnStatus() { Bytes(0x79); U32(0); }

    public void ResultSet(IList<(string Name, int Size)> columns, List<object?[]> rows)
    {
        Bytes(0x81);
        U16(columns.Count);
        foreach (var c in columns)
        {
            Bytes(0, 0, 0, 0, 0x09, 0x00);
            // Every non-integer column, dates and decimals included, goes out as nvarchar text
            // rather than in its SQL Server type.
            if (c.Size == 0) Bytes(0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34);
            else Bytes(0x26, (byte)c.Size);
            BVarchar(c.Name);
        }
        foreach (var row in rows)
        {
            Bytes(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                object? v = row[i];
                if (columns[i].Size > 0)
                {
                    Bytes(v == null ? (byte)0 : (byte)columns[i].Size);
                    if (v != null) Bytes(BitConverter.GetBytes(Convert.ToInt64(v)).Take(columns[i].Size).ToArray());
                }
                else if (v == null) U16(0xFFFF);
                else
                {
                    string s = v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(v, CultureInfo.InvariantCulture)!;
                    U16(s.Length * 2);
                    Unicode(s);
                }
            }
        }
        Done(0xFF, 0x11, rows.Count);
    }

    public void Error(int number, string message, string proc)
    {
        Sized(0xAA, t =>
        {
            t.U32(number);
            t.Bytes(1, 16);
            t.U16(message.Length);
            t.Unicode(message);
            t.BVarchar("stand-in");
            t.BVarchar(proc);
            t.U32(1);
        });
        Done(0xFE, 0x02, 0);
    }
}
