// A stand-in for SQL Server, used because SQL Server cannot run on this machine.
// It speaks enough TDS 7.4 for Microsoft.Data.SqlClient (Encrypt=False), EF Core's SQL Server provider and Dapper,
// rewrites the T-SQL they send into SQLite and keeps one SQLite file per database name (<dataDir>/<name lower-case>.db).
//
//   dotnet run --project stubs/SqlServer -- <port> <dataDir> [dbname=script.sql ...]
//
// Each dbname=script.sql runs the T-SQL script (batches separated by GO lines) against database dbname before the
// port opens; a failing batch stops the program with exit code 1. "listening on 127.0.0.1:<port>" is printed when ready.
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

if (args.Length < 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServer <port> <dataDir> [dbname=script.sql ...]");
    return 2;
}
SQLitePCL.Batteries_V2.Init();
string dataDir = Path.GetFullPath(args[1]);
Directory.CreateDirectory(dataDir);

foreach (var arg in args.Skip(2))
{
    int eq = arg.IndexOf('=');
    if (eq <= 0) { Console.Error.WriteLine($"script argument must be dbname=path.sql: {arg}"); return 2; }
    string db = arg[..eq], file = arg[(eq + 1)..];
    using var session = new Session(dataDir, db);
    foreach (var batch in TSql.SplitGo(File.ReadAllText(file)))
    {
        var err = session.RunBatch(batch, new Ctx { W = new TokenWriter() });
        if (err != null)
        {
            Console.Error.WriteLine($"{file} ({db}): {err}\n--- batch ---\n{batch.Trim()}");
            return 1;
        }
    }
    Console.WriteLine($"ran {file} on {db}");
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}, data in {dataDir}");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(new TdsConnection(client, dataDir).Run) { IsBackground = true }.Start();
}
