using System;
using System.Data.SqlClient;
using pumaSqlServerStub;
using Xunit;

/// <summary>
/// Starts the SQL Server stand-in in-process on a free loopback port, with the library's schema.
/// </summary>
public class SqlServerFixture : IDisposable
{
  private TdsServer m_srv = new TdsServer(0, System.IO.Path.Combine(AppContext.BaseDirectory, "pumaEDevlet.sql"));

  public SqlConnection Open()
  {
    SqlConnection scn = new SqlConnection("Data Source=127.0.0.1," + m_srv.Port + ";User ID=sa;Password=sa");
    scn.Open();
    return (scn);
  }

  public void Dispose()
  {
    m_srv.Dispose();
  }
}

[CollectionDefinition("SqlServer")]
public class SqlServerCollection : ICollectionFixture<SqlServerFixture> { }
