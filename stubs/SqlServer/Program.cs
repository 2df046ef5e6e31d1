// Заглушка SQL Server (stand-in for SQL Server): not SQL Server, a small TDS server that speaks as much of the
// protocol as System.Data.SqlClient (Mono) and Microsoft.Data.SqlClient (EF Core) use, without TLS, and hands
// every statement on to PostgreSQL through Npgsql. At each start schema.sql is loaded into a fresh database.
// Start: dotnet run -- <port> "<Npgsql connection string>"
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

// Each loopback connection gets its own task running Tds.Serve, which loops reading one
// reassembled TDS message, building the whole reply in memory and sending it back in packets,
// while every connection shares the one NpgsqlDataSource.
var target = new NpgsqlConnectionStringBuilder(args[1]) { SearchPath = "dbo,public" };
using (var admin = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(args[1]) { Database = "postgres" }.ConnectionString))
{
    admin.Open();
    new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{target.Database}\" WITH (FORCE)", admin).ExecuteNonQuery();
    new NpgsqlCommand($"CREATE DATABASE \"{target.Database}\"", admin).ExecuteNonQuery();
}
var database = NpgsqlDataSource.Create(target.ConnectionString);
database.CreateCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"))).ExecuteNonQuery();

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SqlServer: 127.0.0.1,{args[0]} -> PostgreSQL {target.Host}:{target.Port}/{target.Database}");
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => Tds.Serve(client, database));
}

static class Tds
{
    // Latin1_General_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Serve(TcpClient client, NpgsqlDataSource database)
    {
        using var stream = client.GetStream();
        try
        {
            while (true)
            {
                var (type, message) = Read(stream);
                var output = new BinaryWriter(new MemoryStream());
                switch (type)
                {
                    case 0x12: // PRELOGIN: VERSION 16.0, ENCRYPTION NOT_SUP
                        output.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                        break;
                    // Unlike SQL Server, which checks the credentials and fails a bad login, this
                    // stub never reads the login record and always answers with a login
                    // acknowledgement.
                    case 0x10: // LOGIN7: any login is accepted
                        var name = "SqlServer stand-in";
                        output.Write((byte)0xAD);
                        output.Write((ushort)(10 + name.Length * 2));
                        output.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                        WriteName(output, name);
                        output.Write(new byte[] { 16, 0, 0, 0 });
                        output.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                        output.Write(Collation);
                        output.Write((byte)0);
                        Done(output, 0xFD, 0, 0);
                        break;
                    case 0x01: // SQL batch
                        var headers = BitConverter.ToInt32(message, 0);
                        Execute(output, database, Encoding.Unicode.GetString(message, headers, message.Length - headers), new(), false);
                        break;
                    // Every RPC request is treated as sp_executesql, whatever procedure it names:
                    // the first parameter is taken as the statement text, the second (the
                    // declaration list) is dropped, and the rest are bound to it. SQL Server would
                    // instead run the procedure named in the request.
                    case 0x03: // RPC: sp_executesql
                        var input = new BinaryReader(new MemoryStream(message));
                        input.ReadBytes(input.ReadInt32() - 4);
                        var nameLength = input.ReadUInt16();
                        input.ReadBytes(nameLength == 0xFFFF ? 4 : nameLength * 2 + 2);
                        var values = new List<NpgsqlParameter>();
                        while (input.BaseStream.Position < message.Length)
                        {
                            var parameter = Encoding.Unicode.GetString(input.ReadBytes(input.ReadByte() * 2));
                            input.ReadByte();
                            values.Add(new NpgsqlParameter(parameter, ReadValue(input) ?? DBNull.Value));
                        }
                        Execute(output, database, (string)values[0].Value!, values.Skip(2).ToList(), true);
                        break;
                    default:
                        // An attention message only gets a DONE with the attention status here. A
                        // statement is always finished before the next message is read, so nothing
                        // is cancelled, unlike SQL Server, which stops the running batch.
                        Done(output, 0xFD, (ushort)(type == 6 ? 0x20 : 0), 0);
                        break;
                }
                Send(stream, ((MemoryStream)output.BaseStream).ToArray());
            }
        }
        catch (EndOfStreamException)
        {
        }
        catch (IOException)
        {
        }
    }

    static (byte, byte[]) Read(Stream stream)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(part);
            message.Write(part);
        }
        while ((header[1] & 1) == 0);
        return (header[0], message.ToArray());
    }

    static void Send(Stream stream, byte[] data)
    {
        for (int offset = 0, packet = 1; offset < data.Length || packet == 1; packet++)
        {
            var size = Math.Min(4088, data.Length - offset);
            var last = offset + size == data.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, (byte)packet, 0 });
            stream.Write(data, offset, size);
            offset += size;
        }
    }

    static object? ReadValue(BinaryReader input)
    {
        var type = input.ReadByte();
        switch (type)
        {
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
                var max = input.ReadUInt16();
                input.ReadBytes(5);
                if (max != 0xFFFF)
                {
                    var length = input.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(input.ReadBytes(length));
                }
                if (input.ReadUInt64() == ulong.MaxValue) return null;
                var text = new MemoryStream();
                for (var chunk = input.ReadInt32(); chunk > 0; chunk = input.ReadInt32()) text.Write(input.ReadBytes(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            case 0x26: // INTN
                input.ReadByte();
                return input.ReadByte() switch { 0 => null, 1 => input.ReadByte(), 2 => input.ReadInt16(), 4 => input.ReadInt32(), _ => input.ReadInt64() };
            case 0x6F: // DATETIMN
                input.ReadByte();
                var size = input.ReadByte();
                if (size == 0) return null;
                if (size == 4) return new DateTime(1900, 1, 1).AddDays(input.ReadUInt16()).AddMinutes(input.ReadUInt16());
                return new DateTime(1900, 1, 1).AddDays(input.ReadInt32()).AddTicks(input.ReadUInt32() * 10_000_000L / 300);
            case 0x2A: // DATETIME2N: время в 10^-scale с, затем дни от 0001-01-01
                var scale = input.ReadByte();
                var bytes = input.ReadBytes(input.ReadByte());
                if (bytes.Length == 0) return null;
                long time = 0;
                for (var i = bytes.Length - 4; i >= 0; i--) time = time << 8 | bytes[i];
                var days = bytes[^3] | bytes[^2] << 8 | bytes[^1] << 16;
                return DateTime.MinValue.AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
            default:
                throw new NotSupportedException($"TDS type 0x{type:X2}");
        }
    }

    // T-SQL проекта в PostgreSQL: [имя] -> имя, EXEC dbo.X @a, @b -> SELECT * FROM dbo.X(@a, @b), DATEPART
    static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"\[([^\]]+)\]", "$1");
        sql = Regex.Replace(sql, @"^\s*EXEC\s+([\w.]+)\s*(.*?);?\s*$", "SELECT * FROM $1($2)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"DATEPART\((\w+),", "date_part('$1',", RegexOptions.IgnoreCase);
    }

    static void Execute(BinaryWriter output, NpgsqlDataSource database, string sql, List<NpgsqlParameter> parameters, bool rpc)
    {
        try
        {
            using var command = database.CreateCommand(Translate(sql));
            command.Parameters.AddRange(parameters.ToArray());
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                output.Write((byte)0x81);
                output.Write((ushort)reader.FieldCount);
                var text = new bool[reader.FieldCount];
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    output.Write(0);
                    output.Write((ushort)1);
                    // Only the CLR types in Sizes keep a typed column. Any other type goes out as
                    // NVARCHAR text made by ToString. Decimal is sent as an 8-byte float, so it
                    // can lose precision, where SQL Server would send a DECIMAL column.
                    text[i] = !Sizes.TryGetValue(reader.GetFieldType(i), out var typeInfo);
                    if (text[i])
                    {
                        output.Write((byte)0xE7);
                        output.Write((ushort)8000);
                        output.Write(Collation);
                    }
                    else
                    {
                        output.Write(typeInfo);
                    }
                    WriteName(output, reader.GetName(i));
                }
                long rows = 0;
                for (; reader.Read(); rows++)
                {
                    output.Write((byte)0xD1);
                    for (var i = 0; i < reader.FieldCount; i++) WriteValue(output, text[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                }
                Done(output, (byte)(rpc ? 0xFF : 0xFD), 0x11, rows);
            }
            while (reader.NextResult());
        }
        catch (Exception error)
        {
            output.BaseStream.SetLength(0);
            // Every failure, including a PostgreSQL error, is reported with the fixed error number
            // 50000 and only its message text, where SQL Server would report the real error
            // number.
            var message = error is PostgresException postgres ? postgres.MessageText : error.Message;
            output.Write((byte)0xAA);
            output.Write((ushort)(15 + message.Length * 2));
            output.Write(50000);
            output.Write(new byte[] { 1, 16 });
            output.Write((ushort)message.Length);
            output.Write(Encoding.Unicode.GetBytes(message));
            output.Write(new byte[] { 0, 0 });
            output.Write(0);
            Done(output, 0xFD, 2, 0);
            return;
        }
        if (rpc)
        {
            output.Write((byte)0x79);
            output.Write(0);
        }
        Done(output, (byte)(rpc ? 0xFE : 0xFD), 0, 0);
    }

    // TYPE_INFO столбцов: INTN, BITN, FLTN, DATETIMN, DATEN; прочие - NVARCHAR
    static readonly Dictionary<Type, byte[]> Sizes = new()
    {
        [typeof(short)] = new byte[] { 0x26, 2 },
        [typeof(int)] = new byte[] { 0x26, 4 },
        [typeof(long)] = new byte[] { 0x26, 8 },
        [typeof(bool)] = new byte[] { 0x68, 1 },
        [typeof(float)] = new byte[] { 0x6D, 4 },
        [typeof(double)] = new byte[] { 0x6D, 8 },
        [typeof(decimal)] = new byte[] { 0x6D, 8 },
        [typeof(DateTime)] = new byte[] { 0x6F, 8 },
        [typeof(DateOnly)] = new byte[] { 0x28 },
    };

    static void WriteValue(BinaryWriter output, bool text, object? value)
    {
        if (text)
        {
            var chars = value == null ? null : Encoding.Unicode.GetBytes(value.ToString()!);
            output.Write((ushort)(chars?.Length ?? 0xFFFF));
            output.Write(chars ?? Array.Empty<byte>());
            return;
        }
        byte[] bytes = value switch
        {
            null => Array.Empty<byte>(),
            short v => BitConverter.GetBytes(v),
            int v => BitConverter.GetBytes(v),
            long v => BitConverter.GetBytes(v),
            bool v => BitConverter.GetBytes(v),
            float v => BitConverter.GetBytes(v),
            double v => BitConverter.GetBytes(v),
            decimal v => BitConverter.GetBytes((double)v),
            // DATETIME: дни от 1900-01-01 и время в 1/300 с
            DateTime v => [.. BitConverter.GetBytes((v.Date - new DateTime(1900, 1, 1)).Days), .. BitConverter.GetBytes((uint)(v.TimeOfDay.Ticks * 3 / 100_000))],
            DateOnly v => BitConverter.GetBytes(v.DayNumber)[..3],
            _ => throw new NotSupportedException(value.GetType().Name)
        };
        output.Write((byte)bytes.Length);
        output.Write(bytes);
    }

    static void WriteName(BinaryWriter output, string name)
    {
        output.Write((byte)name.Length);
        output.Write(Encoding.Unicode.GetBytes(name));
    }

    static void Done(BinaryWriter output, byte token, ushort status, long rows)
    {
        output.Write(token);
        output.Write(status);
        output.Write((ushort)0xC1);
        output.Write(rows);
    }
}
