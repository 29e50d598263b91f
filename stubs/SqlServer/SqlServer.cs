// Stand-in for Microsoft SQL Server, for tests and the example site only.
// It speaks the part of TDS that Mono's SqlClient uses (PRELOGIN without encryption, LOGIN7 with any login,
// SQL batches) on 127.0.0.1 and runs each batch for real on SQLite through Mono.Data.Sqlite.
// Stored procedures are kept as "CREATE PROCEDURE name @a [type], @b [type] AS <sql>" and run with
// their values bound as SQLite parameters. Bulk loads (SqlBulkCopy.WriteToServer) are not taken.
// Start: mono SqlServer.exe [--port 14330] [--db FILE] [--script FILE]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

public class SqlServer
{
    class Procedure
    {
        public List<string> Parameters = new List<string>();
        public string Body;
    }

    static SqliteConnection db;
    static Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Main(string[] args)
    {
        int port = 14330;
        string file = ":memory:", script = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--db") file = args[i + 1];
            else if (args[i] == "--script") script = args[i + 1];
        }
        db = new SqliteConnection("Data Source=" + file);
        db.Open();
        if (script != null)
        {
            foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim() == "") continue;
                Run(batch.Trim(), new List<string>());
            }
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    if (type == 0x12) Send(stream, PreLogin());
                    else if (type == 0x10) Send(stream, LoginAck());
                    else if (type == 0x01)
                    {
                        int headers = BitConverter.ToInt32(message, 0);
                        Send(stream, Batch(Encoding.Unicode.GetString(message, headers, message.Length - headers)));
                    }
                    else if (type == 0x06) Send(stream, Done(0x20, 0));
                }
            }
        }
        catch (IOException)
        {
        }
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadFully(stream, header, 8)) return null;
            type = header[0];
            byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFully(stream, payload, payload.Length)) return null;
            message.Write(payload, 0, payload.Length);
            if ((header[1] & 0x01) != 0) return message.ToArray();
        }
    }

    static bool ReadFully(Stream stream, byte[] buffer, int count)
    {
        for (int read = 0, n; read < count; read += n)
        {
            if ((n = stream.Read(buffer, read, count - read)) <= 0) return false;
        }
        return true;
    }

    static void Send(Stream stream, byte[] payload)
    {
        const int chunk = 4096 - 8;
        int offset = 0;
        do
        {
            int length = Math.Min(chunk, payload.Length - offset);
            bool last = offset + length == payload.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 }, 0, 8);
            stream.Write(payload, offset, length);
            offset += length;
        } while (offset < payload.Length);
        stream.Flush();
    }

    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS, terminator, then the option data
        return new byte[] {
            0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
            15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 };
    }

    static byte[] LoginAck()
    {
        MemoryStream m = new MemoryStream();
        EnvChange(m, 1, BVarChar("master"), BVarChar("master"));
        EnvChange(m, 4, BVarChar("4096"), BVarChar("4096"));
        byte[] collation = new byte[6];
        collation[0] = 5;
        Array.Copy(Collation, 0, collation, 1, 5);
        EnvChange(m, 7, collation, new byte[] { 0 });
        byte[] name = BVarChar("SQL Server stand-in");
        m.WriteByte(0xAD);
        WriteUInt16(m, 1 + 4 + name.Length + 4);
        m.WriteByte(1);
        m.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
        m.Write(name, 0, name.Length);
        m.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
        m.Write(Done(0, 0), 0, 13);
        return m.ToArray();
    }

    static void EnvChange(Stream m, byte type, byte[] newValue, byte[] oldValue)
    {
        m.WriteByte(0xE3);
        WriteUInt16(m, 1 + newValue.Length + oldValue.Length);
        m.WriteByte(type);
        m.Write(newValue, 0, newValue.Length);
        m.Write(oldValue, 0, oldValue.Length);
    }

    static byte[] Batch(string sql)
    {
        MemoryStream m = new MemoryStream();
        try
        {
            // All connections share one SQLite connection and one procedure list. An open
            // transaction or a temporary table is therefore seen by every client, unlike SQL
            // Server, where such state belongs to one session.
            lock (db)
            {
                List<string> values = new List<string>();
                Procedure procedure = FindCall(sql, values);
                if (procedure != null)
                {
                    // Every declared parameter must be given, in order, and each value is bound as
                    // a string. SQL Server also accepts fewer arguments where the procedure
                    // declares defaults, and converts each value to the declared parameter type.
                    if (values.Count != procedure.Parameters.Count)
                    {
                        throw new ArgumentException("Procedure expects " + procedure.Parameters.Count + " parameters, " + values.Count + " given.");
                    }
                    Results(m, procedure.Body, procedure.Parameters, values);
                }
                else if (!Define(sql))
                {
                    Results(m, sql, new List<string>(), values);
                }
                else
                {
                    m.Write(Done(0, 0), 0, 13);
                }
            }
        }
        catch (Exception ex)
        {
            m.SetLength(0);
            Error(m, ex.Message);
        }
        return m.ToArray();
    }

    // runs a script line at start: procedures are kept, the rest goes to SQLite
    static void Run(string sql, List<string> values)
    {
        if (!Define(sql)) Results(new MemoryStream(), sql, values, values);
    }

    static bool Define(string sql)
    {
        Match create = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\[[^\]]+\]|[\w.]+)(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (!create.Success) return false;
        Procedure procedure = new Procedure { Body = create.Groups[3].Value.Trim() };
        foreach (Match parameter in Regex.Matches(create.Groups[2].Value, @"@\w+"))
        {
            procedure.Parameters.Add(parameter.Value);
        }
        procedures[Name(create.Groups[1].Value)] = procedure;
        return true;
    }

    static Procedure FindCall(string sql, List<string> values)
    {
        // Only a procedure name followed by quoted string literals counts as a call. SQL Server
        // also takes named arguments, numbers, variables and OUTPUT parameters; here such a call
        // is not matched and goes to SQLite as plain SQL.
        Match call = Regex.Match(sql, @"^\s*(?:EXEC(?:UTE)?\s+)?(\[(?:[^\]]|\]\])+\]|[\w.]+)\s*((?:N?'(?:[^']|'')*'\s*,?\s*)*);?\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Procedure procedure;
        if (!call.Success || !procedures.TryGetValue(Name(call.Groups[1].Value), out procedure)) return null;
        foreach (Match value in Regex.Matches(call.Groups[2].Value, @"'((?:[^']|'')*)'"))
        {
            values.Add(value.Groups[1].Value.Replace("''", "'"));
        }
        return procedure;
    }

    static string Name(string name)
    {
        if (name.StartsWith("[")) name = name.Substring(1, name.Length - 2).Replace("]]", "]");
        return name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
    }

    static void Results(Stream m, string sql, List<string> names, List<string> values)
    {
        using (SqliteCommand command = new SqliteCommand(sql, db))
        {
            for (int i = 0; i < names.Count; i++)
            {
                command.Parameters.AddWithValue(names[i], values[i]);
            }
            List<byte[]> sets = new List<byte[]>();
            // SQLite's own count keeps the last change's rows after a DDL statement: count the difference
            long affected = TotalChanges();
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    MemoryStream set = new MemoryStream();
                    set.WriteByte(0x81);
                    WriteUInt16(set, reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Every column is described with one and the same Unicode text type, and
                        // each value is sent as its invariant-culture text. A client therefore
                        // receives strings where SQL Server would send ints, dates or decimals in
                        // their own types.
                        set.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F }, 0, 9);
                        set.Write(Collation, 0, 5);
                        byte[] name = BVarChar(reader.GetName(i));
                        set.Write(name, 0, name.Length);
                    }
                    long rows = 0;
                    while (reader.Read())
                    {
                        set.WriteByte(0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            if (value == null || value is DBNull)
                            {
                                WriteUInt16(set, 0xFFFF);
                                continue;
                            }
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                            WriteUInt16(set, text.Length);
                            set.Write(text, 0, text.Length);
                        }
                        rows++;
                    }
                    set.Write(Done(0x10, rows), 0, 13);
                    sets.Add(set.ToArray());
                } while (reader.NextResult());
            }
            affected = TotalChanges() - affected;
            if (affected > 0 || sets.Count == 0)
            {
                sets.Add(Done(0x10, affected, 0xC5));
            }
            for (int i = 0; i < sets.Count; i++)
            {
                // every DONE but the last says more results follow
                if (i < sets.Count - 1) sets[i][sets[i].Length - 12] |= 0x01;
                m.Write(sets[i], 0, sets[i].Length);
            }
        }
    }

    static long TotalChanges()
    {
        using (SqliteCommand command = new SqliteCommand("SELECT total_changes()", db))
        {
            return (long)command.ExecuteScalar();
        }
    }

    static void Error(Stream m, string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        byte[] server = BVarChar("stand-in");
        m.WriteByte(0xAA);
        WriteUInt16(m, 4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4);
        // Every failure is reported with the same fixed error number and fields, whatever went
        // wrong. SQL Server sends the number that belongs to the actual error.
        m.Write(BitConverter.GetBytes(50000), 0, 4);
        m.WriteByte(1);
        m.WriteByte(16);
        WriteUInt16(m, message.Length);
        m.Write(text, 0, text.Length);
        m.Write(server, 0, server.Length);
        m.WriteByte(0);
        m.Write(BitConverter.GetBytes(1), 0, 4);
        m.Write(Done(0x02, 0), 0, 13);
    }

    static byte[] Done(int status, long rows, int command = 0xC1)
    {
        MemoryStream m = new MemoryStream();
        m.WriteByte(0xFD);
        WriteUInt16(m, status);
        WriteUInt16(m, command);
        m.Write(BitConverter.GetBytes(rows), 0, 8);
        return m.ToArray();
    }

    static byte[] BVarChar(string value)
    {
        byte[] text = Encoding.Unicode.GetBytes(value);
        byte[] b = new byte[text.Length + 1];
        b[0] = (byte)value.Length;
        text.CopyTo(b, 1);
        return b;
    }

    static void WriteUInt16(Stream m, int value)
    {
        m.WriteByte((byte)value);
        m.WriteByte((byte)(value >> 8));
    }
}
