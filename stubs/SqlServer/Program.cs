// Stand-in for Microsoft SQL Server, which can't be had on these machines; it is not SQL Server.
// Usage: dotnet run --project stubs/SqlServer -- <port> <schema.sql>
// It runs the schema into an empty SQLite database and answers TDS on 127.0.0.1:<port> until stopped.
using System;
using System.Threading;
namespace pumaSqlServerStub
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      TdsServer srv = new TdsServer(int.Parse(args[0]), args[1]);
      Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + srv.Port);
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
