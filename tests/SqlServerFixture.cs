using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

// starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:14331 with a seed script
public class SqlServerFixture : IDisposable
{
    Process server;

    public SqlServerFixture()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string seed = Path.GetTempFileName();
        File.WriteAllText(seed, @"CREATE TABLE t (id INTEGER, name TEXT);
INSERT INTO t VALUES (1, 'a'), (2, 'b');
CREATE TABLE c (p TEXT, v TEXT);
GO
CREATE PROCEDURE [usp_all] AS SELECT id, name FROM t ORDER BY id
GO
CREATE PROCEDURE usp_one @id int AS SELECT name FROM t WHERE id = @id
GO
CREATE PROCEDURE usp_echo @a nvarchar(50), @b nvarchar(50) AS SELECT @a AS a, @b AS b
GO
CREATE PROCEDURE usp_cached @p nvarchar(50) AS SELECT v FROM c WHERE p = @p
GO");
        server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "SqlServer.exe") + "\" --port 14331 --script \"" + seed + "\"") { UseShellExecute = false });
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", 14331).Close(); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        server.Kill();
    }
}
