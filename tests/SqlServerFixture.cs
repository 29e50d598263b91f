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
        server = Start("SqlServer.exe", "--port 14331 --script \"" + seed + "\"", 14331);
    }

    // starts a stand-in of the test's folder with mono and waits until it listens on the port
    public static Process Start(string exe, string args, int port)
    {
        Process started = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args) { UseShellExecute = false });
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", port).Close(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        return started;
    }

    public void Dispose()
    {
        server.Kill();
    }
}
