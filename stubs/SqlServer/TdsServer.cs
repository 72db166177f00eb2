// Stand-in for Microsoft SQL Server, which can't be had on these machines; it is not SQL Server.
// It answers TDS 7.4 (MS-TDS) on the loopback address, as much of it as System.Data.SqlClient needs
// for the calls in src/: pre-login without encryption, login, SQL batches, RPC sp_executesql,
// transaction manager requests, and SET FMTONLY / SET NO_BROWSETABLE for the schema that
// SqlCommandBuilder reads. SQLite (Microsoft.Data.Sqlite) runs every statement, on one shared
// in-memory database that lives as long as the stand-in.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;
namespace pumaSqlServerStub
{
  public class TdsServer : IDisposable
  {
    private string m_strDataSource;
    private SqliteConnection m_scnKeep;
    private TcpListener m_lsn;

    public int Port { get { return (((IPEndPoint) m_lsn.LocalEndpoint).Port); } }

    /// <summary>
    /// Runs SchemaFile into a new empty database and listens on 127.0.0.1:Port (0 takes a free port).
    /// </summary>
    public TdsServer(int Port, string SchemaFile)
    {
      m_strDataSource = "Data Source=tds" + Guid.NewGuid().ToString("N") + ";Mode=Memory;Cache=Shared";
      // The in-memory database lives while one connection to it stays open.
      m_scnKeep = new SqliteConnection(m_strDataSource);
      m_scnKeep.Open();
      SqliteCommand cmd = new SqliteCommand(File.ReadAllText(SchemaFile), m_scnKeep);
      cmd.ExecuteNonQuery();
      cmd.Dispose();

      m_lsn = new TcpListener(IPAddress.Loopback, Port);
      m_lsn.Start();
      new Thread(Accept) { IsBackground = true }.Start();
    }

    private void Accept()
    {
      try
      {
        while (true)
        {
          TdsSession ses = new TdsSession(m_lsn.AcceptTcpClient(), m_strDataSource);
          new Thread(ses.Run) { IsBackground = true }.Start();
        }
      }
      catch (SocketException) { }
      catch (ObjectDisposedException) { }
    }

    public void Dispose()
    {
      m_lsn.Stop();
      m_scnKeep.Dispose();
    }
  }

  /// <summary>
  /// One client connection: its own SQLite connection, transaction and SET options.
  /// </summary>
  internal class TdsSession
  {
    private const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    private const int DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10;
    private static readonly byte[] s_abCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static readonly Regex s_rxSet = new Regex(@"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase);
    private static long s_lngTranID;

    private TcpClient m_tcp;
    private NetworkStream m_stm;
    private SqliteConnection m_scn;
    private SqliteTransaction m_trn;
    private long m_lngTranID;
    private bool m_fFmtOnly;
    private bool m_fBrowse;
    private MemoryStream m_msOut;
    private BinaryWriter m_bw;
    // Per column of the current result: 4 for int, 8 for bigint, 0 for nvarchar.
    private byte[] m_abIntLen;
    private bool[] m_afNotNull;

    public TdsSession(TcpClient tcp, string DataSource)
    {
      m_tcp = tcp;
      m_tcp.NoDelay = true;
      m_stm = tcp.GetStream();
      m_scn = new SqliteConnection(DataSource);
      m_scn.Open();
      m_msOut = new MemoryStream();
      m_bw = new BinaryWriter(m_msOut);
    }

    public void Run()
    {
      try
      {
        byte bType;
        byte[] abMsg;
        while ((abMsg = ReadMessage(out bType)) != null)
        {
          BinaryReader br = new BinaryReader(new MemoryStream(abMsg));
          try
          {
            switch (bType)
            {
              case 0x12: PreLogin(); break;
              case 0x10: Login(); break;
              case 0x01: SkipAllHeaders(br); RunBatch(Encoding.Unicode.GetString(br.ReadBytes(abMsg.Length)), null, DONE); WriteDone(DONE, 0, 0, 0); break;
              case 0x03: Rpc(br); break;
              case 0x0E: TransactionManager(br); break;
              default: throw new NotSupportedException("TDS packet type 0x" + bType.ToString("X2") + " is not supported.");
            }
          }
          catch (Exception ex) when (ex is NotSupportedException || ex is SqliteException || ex is InvalidOperationException)
          {
            m_msOut.SetLength(0);
            WriteError(ex.Message);
            WriteDone(DONE, DONE_ERROR, 0, 0);
          }
          Send();
        }
      }
      catch (IOException) { }
      finally
      {
        if (m_trn != null) m_trn.Dispose();
        m_scn.Dispose();
        m_tcp.Dispose();
      }
    }

    /// <summary>
    /// Reads the packets of one message up to the one marked end of message; null when the client
    /// has gone.
    /// </summary>
    private byte[] ReadMessage(out byte Type)
    {
      MemoryStream ms = new MemoryStream();
      byte[] abHeader = new byte[8];
      Type = 0;
      do
      {
        if (m_stm.ReadAtLeast(abHeader, 8, false) < 8) return (null);
        Type = abHeader[0];
        // RESETCONNECTION: a pooled connection is handed to a new caller.
        if ((abHeader[1] & 0x08) != 0) ResetSession();
        byte[] abData = new byte[((abHeader[2] << 8) | abHeader[3]) - 8];
        m_stm.ReadExactly(abData);
        ms.Write(abData);
      } while ((abHeader[1] & 0x01) == 0);

      return (ms.ToArray());
    }

    private void ResetSession()
    {
      m_fFmtOnly = false;
      m_fBrowse = false;
      if (m_trn != null) { m_trn.Dispose(); m_trn = null; }
    }

    /// <summary>
    /// Sends what was written as tabular result packets of at most 4096 bytes.
    /// </summary>
    private void Send()
    {
      byte[] abOut = m_msOut.ToArray();
      m_msOut.SetLength(0);
      int iPos = 0;
      byte bPacket = 1;
      do
      {
        int iLen = Math.Min(4096 - 8, abOut.Length - iPos);
        byte bStatus = (byte) (iPos + iLen == abOut.Length ? 1 : 0);
        m_stm.Write(new byte[] { 0x04, bStatus, (byte) ((iLen + 8) >> 8), (byte) (iLen + 8), 0, 0, bPacket++, 0 });
        m_stm.Write(abOut, iPos, iLen);
        iPos += iLen;
      } while (iPos < abOut.Length);
    }

    private void PreLogin()
    {
      // VERSION at offset 11, 6 bytes; ENCRYPTION at 17, 1 byte: 2 = not supported; terminator.
      m_bw.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
    }

    private void Login()
    {
      // Any user is accepted. LOGINACK: SQL interface, TDS 7.4, program name and version 16.0.
      BinaryWriter bw = NewBody();
      bw.Write((byte) 1);
      bw.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
      WriteBVarChar(bw, "SQL Server stand-in");
      bw.Write(new byte[] { 16, 0, 0, 0 });
      WriteToken(0xAD, bw);
      // ENVCHANGE 7: the default collation, which SqlClient needs to send nvarchar parameters.
      bw = NewBody();
      bw.Write((byte) 7);
      bw.Write((byte) 5);
      bw.Write(s_abCollation);
      bw.Write((byte) 0);
      WriteToken(0xE3, bw);
      WriteDone(DONE, 0, 0, 0);
    }

    private static void SkipAllHeaders(BinaryReader br)
    {
      br.ReadBytes(br.ReadInt32() - 4);
    }

    /// <summary>
    /// sp_executesql: the statement, the parameter declarations, then the values by name.
    /// </summary>
    private void Rpc(BinaryReader br)
    {
      SkipAllHeaders(br);
      ushort uNameLen = br.ReadUInt16();
      if (uNameLen == 0xFFFF) br.ReadUInt16(); else br.ReadBytes(uNameLen * 2);
      br.ReadUInt16();

      string sSql = "";
      List<KeyValuePair<string, object>> lstParams = new List<KeyValuePair<string, object>>();
      for (int iParam = 0; br.BaseStream.Position < br.BaseStream.Length; iParam++)
      {
        string sName = Encoding.Unicode.GetString(br.ReadBytes(br.ReadByte() * 2));
        br.ReadByte();
        object oValue = ReadValue(br);
        if (iParam == 0) sSql = (string) oValue;
        else if (iParam > 1) lstParams.Add(new KeyValuePair<string, object>(sName, oValue));
      }
      // SET options made inside sp_executesql last until it returns, as on SQL Server.
      bool fFmtOnly = m_fFmtOnly, fBrowse = m_fBrowse;
      RunBatch(sSql, lstParams, DONEINPROC);
      m_fFmtOnly = fFmtOnly;
      m_fBrowse = fBrowse;
      WriteDone(DONEPROC, 0, 0, 0);
    }

    /// <summary>
    /// A parameter's TYPE_INFO and value, as SqlClient sends int, bigint, bit and nvarchar.
    /// </summary>
    private static object ReadValue(BinaryReader br)
    {
      byte bType = br.ReadByte();
      if (bType == 0x26 || bType == 0x68)
      {
        br.ReadByte();
        switch (br.ReadByte())
        {
          case 0: return (DBNull.Value);
          case 1: return (br.ReadByte());
          case 2: return (br.ReadInt16());
          case 4: return (br.ReadInt32());
          default: return (br.ReadInt64());
        }
      }
      if (bType == 0xE7 && br.ReadUInt16() != 0xFFFF)
      {
        br.ReadBytes(5);
        ushort uLen = br.ReadUInt16();
        if (uLen == 0xFFFF) return (DBNull.Value);
        return (Encoding.Unicode.GetString(br.ReadBytes(uLen)));
      }
      throw new NotSupportedException("TDS parameter type 0x" + bType.ToString("X2") + " is not supported.");
    }

    /// <summary>
    /// Begin, commit and rollback, answered with the ENVCHANGE that carries the descriptor.
    /// </summary>
    private void TransactionManager(BinaryReader br)
    {
      SkipAllHeaders(br);
      ushort uRequest = br.ReadUInt16();
      BinaryWriter bw = NewBody();
      if (uRequest == 5)
      {
        m_trn = m_scn.BeginTransaction();
        m_lngTranID = Interlocked.Increment(ref s_lngTranID);
        bw.Write((byte) 8);
        bw.Write((byte) 8);
        bw.Write(m_lngTranID);
        bw.Write((byte) 0);
      }
      else if (uRequest == 7 || uRequest == 8)
      {
        if (m_trn == null) throw new InvalidOperationException("No transaction is open.");
        if (uRequest == 7) m_trn.Commit(); else m_trn.Rollback();
        m_trn.Dispose();
        m_trn = null;
        bw.Write((byte) (uRequest == 7 ? 9 : 10));
        bw.Write((byte) 0);
        bw.Write((byte) 8);
        bw.Write(m_lngTranID);
      }
      else throw new NotSupportedException("Transaction manager request " + uRequest + " is not supported.");
      WriteToken(0xE3, bw);
      WriteDone(DONE, 0, 0, 0);
    }

    /// <summary>
    /// Applies the SET FMTONLY and SET NO_BROWSETABLE options in their place and runs the
    /// statements between them.
    /// </summary>
    private void RunBatch(string Sql, List<KeyValuePair<string, object>> Params, byte DoneToken)
    {
      int iPos = 0;
      foreach (Match m in s_rxSet.Matches(Sql))
      {
        RunStatement(Sql.Substring(iPos, m.Index - iPos), Params, DoneToken);
        bool fOn = m.Groups[2].Value.ToUpper() == "ON";
        if (m.Groups[1].Value.ToUpper() == "FMTONLY") m_fFmtOnly = fOn; else m_fBrowse = fOn;
        iPos = m.Index + m.Length;
      }
      RunStatement(Sql.Substring(iPos), Params, DoneToken);
    }

    private void RunStatement(string Sql, List<KeyValuePair<string, object>> Params, byte DoneToken)
    {
      if (Sql.Trim().Trim(';').Trim() == "") return;

      SqliteCommand cmd = new SqliteCommand(Sql, m_scn, m_trn);
      if (Params != null)
      {
        foreach (KeyValuePair<string, object> kv in Params) cmd.Parameters.AddWithValue(kv.Key, kv.Value);
      }
      try
      {
        SqliteDataReader rdr = cmd.ExecuteReader();
        if (rdr.FieldCount > 0)
        {
          WriteColumns(rdr);
          long lRows = 0;
          // Under FMTONLY the answer is the column metadata alone.
          while (!m_fFmtOnly && rdr.Read()) { WriteRow(rdr); lRows++; }
          WriteDone(DoneToken, DONE_MORE | DONE_COUNT, 0xC1, lRows);
        }
        else
        {
          // CurCmd: 0xC3 insert, 0xC4 delete, 0xC5 update.
          string sVerb = Sql.TrimStart().Split(' ')[0].ToLower();
          ushort uCmd = (ushort) (sVerb == "insert" ? 0xC3 : sVerb == "delete" ? 0xC4 : sVerb == "update" ? 0xC5 : 0);
          WriteDone(DoneToken, DONE_MORE | DONE_COUNT, uCmd, rdr.RecordsAffected);
        }
        rdr.Dispose();
      }
      catch (SqliteException ex)
      {
        WriteError(ex.Message);
        WriteDone(DoneToken, DONE_MORE | DONE_ERROR, 0, 0);
      }
      cmd.Dispose();
    }

    /// <summary>
    /// COLMETADATA, and in browse mode TABNAME and COLINFO with the key columns marked.
    /// </summary>
    private void WriteColumns(SqliteDataReader rdr)
    {
      DataTable dtSchema = rdr.GetSchemaTable();
      List<string> lstTables = new List<string>();
      BinaryWriter bwInfo = NewBody();
      m_abIntLen = new byte[rdr.FieldCount];
      m_afNotNull = new bool[rdr.FieldCount];

      m_bw.Write((byte) 0x81);
      m_bw.Write((ushort) rdr.FieldCount);
      for (int i = 0; i < rdr.FieldCount; i++)
      {
        DataRow dr = dtSchema.Rows[i];
        string sType = rdr.GetDataTypeName(i).ToLower();
        string sTable = dr["BaseTableName"] as string ?? "";
        if (sTable != "" && !lstTables.Contains(sTable)) lstTables.Add(sTable);

        m_abIntLen[i] = (byte) (sType.StartsWith("bigint") ? 8 : sType.Contains("int") ? 4 : 0);
        m_afNotNull[i] = Equals(dr["AllowDBNull"], false);
        m_bw.Write((uint) 0);
        // Flags: nullable as declared, and read/write for a table's own column.
        m_bw.Write((ushort) ((m_afNotNull[i] ? 0 : 0x01) | (sTable != "" ? 0x04 : 0)));
        // A not-null int or bigint goes as INT4 or INT8, its values without a length.
        if (m_abIntLen[i] > 0 && m_afNotNull[i]) m_bw.Write((byte) (m_abIntLen[i] == 8 ? 0x7F : 0x38));
        else if (m_abIntLen[i] > 0)
        {
          m_bw.Write((byte) 0x26);
          m_bw.Write(m_abIntLen[i]);
        }
        else
        {
          m_bw.Write((byte) 0xE7);
          m_bw.Write((ushort) 8000);
          m_bw.Write(s_abCollation);
        }
        WriteBVarChar(m_bw, rdr.GetName(i));

        // COLINFO: column, table (0 for an expression), status: 0x04 expression, 0x08 key.
        bwInfo.Write((byte) (i + 1));
        bwInfo.Write((byte) (lstTables.IndexOf(sTable) + 1));
        bwInfo.Write((byte) (sTable == "" ? 0x04 : Equals(dr["IsKey"], true) ? 0x08 : 0));
      }
      if (!m_fBrowse) return;

      BinaryWriter bwTables = NewBody();
      foreach (string sTable in lstTables)
      {
        bwTables.Write((byte) 1);
        WriteUsVarChar(bwTables, sTable);
      }
      WriteToken(0xA4, bwTables);
      WriteToken(0xA5, bwInfo);
    }

    private void WriteRow(SqliteDataReader rdr)
    {
      m_bw.Write((byte) 0xD1);
      for (int i = 0; i < rdr.FieldCount; i++)
      {
        if (m_abIntLen[i] > 0)
        {
          if (rdr.IsDBNull(i)) { m_bw.Write((byte) 0); continue; }
          if (!m_afNotNull[i]) m_bw.Write(m_abIntLen[i]);
          if (m_abIntLen[i] == 8) m_bw.Write(rdr.GetInt64(i)); else m_bw.Write(rdr.GetInt32(i));
        }
        else
        {
          if (rdr.IsDBNull(i)) { m_bw.Write((ushort) 0xFFFF); continue; }
          byte[] ab = Encoding.Unicode.GetBytes(rdr.GetString(i));
          m_bw.Write((ushort) ab.Length);
          m_bw.Write(ab);
        }
      }
    }

    /// <summary>
    /// ERROR of class 16, which SqlClient raises as a SqlException.
    /// </summary>
    private void WriteError(string Message)
    {
      BinaryWriter bw = NewBody();
      bw.Write(50000);
      bw.Write((byte) 1);
      bw.Write((byte) 16);
      WriteUsVarChar(bw, Message);
      WriteBVarChar(bw, "SQL Server stand-in");
      WriteBVarChar(bw, "");
      bw.Write(1);
      WriteToken(0xAA, bw);
    }

    private void WriteDone(byte Token, int Status, ushort CurCmd, long RowCount)
    {
      m_bw.Write(Token);
      m_bw.Write((ushort) Status);
      m_bw.Write(CurCmd);
      m_bw.Write(RowCount);
    }

    private static BinaryWriter NewBody()
    {
      return (new BinaryWriter(new MemoryStream()));
    }

    /// <summary>
    /// A token whose body is preceded by its length in two bytes.
    /// </summary>
    private void WriteToken(byte Token, BinaryWriter Body)
    {
      byte[] ab = ((MemoryStream) Body.BaseStream).ToArray();
      m_bw.Write(Token);
      m_bw.Write((ushort) ab.Length);
      m_bw.Write(ab);
    }

    private static void WriteBVarChar(BinaryWriter bw, string s)
    {
      bw.Write((byte) s.Length);
      bw.Write(Encoding.Unicode.GetBytes(s));
    }

    private static void WriteUsVarChar(BinaryWriter bw, string s)
    {
      bw.Write((ushort) s.Length);
      bw.Write(Encoding.Unicode.GetBytes(s));
    }
  }
}
