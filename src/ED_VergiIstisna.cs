/*
 * Maps rows of the ED_VergiIstisna table, keyed by an integer Kod with a name in Isim, to objects
 * and back. It also counts how many NesneVergiIstisna rows refer to a given Kod. ED_VergiIstisna
 * loads, upserts and deletes one row inside the caller's connection and transaction, returning a
 * pumaSistem.ResultInfo for each. ED_VergiIstisnaList loads a filtered, ordered set of rows as
 * objects and finds one by Kod. Key values are written straight into the SQL text as numbers
 * rather than passed as parameters, except in the count query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
namespace pumaEDevlet
{
  /// <summary>
  /// Kod can be set only through a constructor or Load, so Save and Delete work on the key the
  /// object was created or loaded with. An object made with the parameterless constructor has key
  /// 0.
  /// </summary>
  public class ED_VergiIstisna
  {
    private int m_intKod;
    private string m_strIsim;

    public int Kod { get { return m_intKod; } }

    public string Isim
    {
      get { return m_strIsim; }
      set { m_strIsim = value; }
    }

    private void Init()
    {
      m_intKod = 0;
      m_strIsim = "";

    }
    public ED_VergiIstisna()
    {
        Init();
    }
    public ED_VergiIstisna(int Kod)
    {
      Init();
      m_intKod = Kod;
    }

    public ED_VergiIstisna(SqlConnection scn, SqlTransaction trn, int Kod)
    {
      Init();
      m_intKod = Kod;
      // The integer key is written into the query as a literal. A missing row leaves Isim as "";
      // a failed select throws its error.
      pumaSistem.ResultInfo ri = Load(scn, trn, "Kod=" + m_intKod.ToString());
      if (!ri.Success) { throw (ri.Exception); }
  }

       /// <summary>
       /// Selects from ED_VergiIstisna with the caller's where text when it is not empty and copies
       /// the first row into the fields. With no row the fields are untouched and the message is
       /// "Data.NotFound"; a SqlException from the query yields a failed result with
       /// "DB.SqlSelect".
       /// </summary>
       public pumaSistem.ResultInfo Load(SqlConnection scn, SqlTransaction trn, string SqlWhere)
        {
            string sRI = "";

            string s;
            s = "select * from ED_VergiIstisna";
            if (SqlWhere != "")
            {
                s += " where " + SqlWhere;
            }
            s = s + ";";

            SqlCommand cmd = new SqlCommand(s, scn, trn);
            SqlDataReader rsc;

            try
            {
                rsc = cmd.ExecuteReader();
            }
            catch (SqlException SqlException)
            {
                cmd.Dispose();
                return (new pumaSistem.ResultInfo(false, "DB.SqlSelect", SqlException));
            }

            
            if (rsc.Read())
            {
                sRI = "Data.Found";
                // The unboxing cast needs Kod to come back as a SQL int, since unboxing requires
                // the exact type.
                if (rsc["Kod"] != DBNull.Value) { m_intKod = (int) rsc["Kod"]; }
                if (rsc["Isim"] != DBNull.Value) { m_strIsim = rsc["Isim"].ToString(); }
            }
            else { sRI = "Data.NotFound"; }


            rsc.Close();
            rsc.Dispose();
            return (new pumaSistem.ResultInfo(true, sRI, null));
        }

        /// <summary>
        /// Selects the row for Kod, then inserts or updates it through commands that
        /// SqlCommandBuilder generates from that select. For example, Kod 5 gives "select * from
        /// ED_VergiIstisna where Kod=5". No row leads to an insert with message "DB.SqlInsert", and
        /// a found row leads to an update with "DB.SqlUpdate".
        /// </summary>
        public pumaSistem.ResultInfo Save(SqlConnection scn, SqlTransaction trn)
        {
            string sRI = "";
            bool fUpd = false;

            string s;
            s = "select * from ED_VergiIstisna where Kod=" + m_intKod.ToString();

            SqlDataAdapter da = new SqlDataAdapter(s, scn);
            SqlCommandBuilder cb = new SqlCommandBuilder(da);

            // The select and each generated command carry trn, which SqlClient requires while the
            // connection has a pending transaction.
            da.SelectCommand.Transaction = trn;
            DataTable dt = new DataTable();
            DataRow dr;

            try
            {
                da.Fill(dt);
            }
            catch (SqlException SqlException)
            {
                dt.Dispose();
                cb.Dispose();
                da.Dispose();

                return (new pumaSistem.ResultInfo(false, "DB.SqlSelect", SqlException));
            }
            if (dt.Rows.Count <= 0)
            {
                sRI = "DB.SqlInsert";
                da.InsertCommand = cb.GetInsertCommand();
                da.InsertCommand.Transaction = trn;

                dr = dt.NewRow();
            }
            else
            {
                sRI = "DB.SqlUpdate";
                fUpd = true;
                da.UpdateCommand = cb.GetUpdateCommand();
                da.UpdateCommand.Transaction = trn;

                dr = dt.Rows[0];
            }
            dr["Kod"] = m_intKod;
            dr["Isim"] = m_strIsim;

            // A new row has to be added to dt for Update to treat it as an insert; an existing row
            // is already there, and its edits make it an update.
            if (!fUpd) dt.Rows.Add(dr);
            try
            {
                da.Update(dt);
                dt.AcceptChanges();
            }
            catch (SqlException SqlException)
            {
                dt.Dispose();
                cb.Dispose();
                da.Dispose();

                return (new pumaSistem.ResultInfo(false, sRI, SqlException));
            }

            dt.Dispose();
            cb.Dispose();
            da.Dispose();

            return (new pumaSistem.ResultInfo(true, sRI, null));
        }

        /// <summary>
        /// Returns the number of NesneVergiIstisna rows whose IstisnaKod is this Kod.
        /// </summary>
        public Int64 InUse(SqlConnection scn, SqlTransaction trn)
     {
      Int64 lRC = 0;

      SqlCommand cmd = new SqlCommand("select count(*) from NesneVergiIstisna where IstisnaKod=@IstisnaKod", scn, trn);
      cmd.Parameters.AddWithValue("@IstisnaKod", m_intKod);
      // SQL Server returns count(*) as int, so the result is unboxed as int and then widened to
      // Int64. A SqlException is not caught here and reaches the caller.
      lRC = (int) cmd.ExecuteScalar();
      cmd.Dispose();

      return lRC;
    }

        /// <summary>
        /// Deletes the row with this Kod and returns the number of rows removed as the message, "0"
        /// when none matched. Only a SqlException makes the result a failure, with "DB.SqlDelete".
        /// </summary>
        public pumaSistem.ResultInfo Delete(SqlConnection scn, SqlTransaction trn)
        {
            int iRC = 0;

            SqlCommand cmd = new SqlCommand("delete from ED_VergiIstisna where Kod=" + m_intKod.ToString(), scn, trn);

            try
            {
                iRC = cmd.ExecuteNonQuery();
            }
            catch (SqlException SqlException)
            {
                cmd.Dispose();
                return (new pumaSistem.ResultInfo(false, "DB.SqlDelete", SqlException));
            }

            cmd.Dispose();

            return (new pumaSistem.ResultInfo(true, iRC.ToString(), null));
        }
    }

  /// <summary>
  /// Holds ED_VergiIstisna objects built by Load; IndexOf(int) finds them by Kod.
  /// </summary>
  public class ED_VergiIstisnaList : List<ED_VergiIstisna>
  {
  	public void Init()
    {
      Clear();
    }


        /// <summary>
        /// Clears the list before querying, so after a failed select the list is empty. The success
        /// message is the number of rows loaded, as text, for example "2" for two rows.
        /// </summary>
        public pumaSistem.ResultInfo Load(SqlConnection scn, SqlTransaction trn, string SqlWhere, string SqlOrder)
        {
            this.Init();

            string s;

            s = "select * from ED_VergiIstisna";
      if (SqlWhere != "")
      {
          s += " where " + SqlWhere;
      }
      if (SqlOrder != "")
      {
          s += " order by " + SqlOrder;
      }
      s = s + ";";

      DataTable dt = new DataTable();

      SqlDataAdapter da = new SqlDataAdapter(s, scn);
      da.SelectCommand.Transaction = trn;

      try
      {
        da.Fill(dt);
      }
            catch (SqlException SqlException)
            {
                dt.Dispose();
                da.Dispose();

                return (new pumaSistem.ResultInfo(false, "DB.SqlSelect", SqlException));
            }
      da.Dispose();


      string sRI = dt.Rows.Count.ToString();

      ED_VergiIstisna ed_VergiIstisna;
      foreach (DataRow dr in dt.Rows)
      {
        // Kod is unboxed directly, so each row must have a non-NULL int Kod; a NULL Isim leaves
        // the constructor's "".
        ed_VergiIstisna = new ED_VergiIstisna((int) dr["Kod"]);
        if (dr["Isim"] != DBNull.Value) { ed_VergiIstisna.Isim = (string) dr["Isim"]; }

        this.Add(ed_VergiIstisna);
      }
      dt.Dispose();

      return (new pumaSistem.ResultInfo(true, sRI, null));
    }

    /// <summary>
    /// Scans in order and returns the position of the first item with this Kod, or -1. Calls with
    /// an int argument pick this overload, while the inner call with an item goes to List.IndexOf
    /// and returns that item's position.
    /// </summary>
    public int IndexOf(int Kod)
    {
      int iIndex = -1;

      bool fFound;
      foreach(ED_VergiIstisna ed_VergiIstisna in this)
      {
        fFound = true;
        if (ed_VergiIstisna.Kod != Kod) { fFound = false; }

        if (fFound) return (this.IndexOf(ed_VergiIstisna));
      }

      return (iIndex);
    }
  }
}
