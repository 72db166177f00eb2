/*
 * Maps rows of the ED_StokBirim table, keyed by the string Kod with a name in Isim, to objects and
 * back. ED_StokBirim loads one row into its fields. It writes them back with an insert or an
 * update, chosen by whether the key already exists, and it deletes by key. ED_StokBirimList fills
 * itself with one object per selected row and finds items by Kod. Load, Save and Delete run on the
 * caller's connection and transaction and report through a pumaSistem.ResultInfo holding a success
 * flag, a message string and any SqlException, so commit or rollback stays with the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
namespace pumaEDevlet
{
  /// <summary>
  /// Kod is read-only from outside and is set only by the constructors and by Load, so Save and
  /// Delete always act on the key the object was built or loaded with.
  /// </summary>
  public class ED_StokBirim
  {
    private string m_strKod;
    private string m_strIsim;

    public string Kod { get { return m_strKod; } }

    public string Isim
    {
      get { return m_strIsim; }
      set { m_strIsim = value; }
    }

    /// <summary>
    /// Starts both fields as empty strings; the keyed constructors then overwrite Kod.
    /// </summary>
    private void Init()
    {
      m_strKod = "";
      m_strIsim = "";

    }
    public ED_StokBirim()
    {
        Init();
    }
    public ED_StokBirim(String Kod)
    {
      Init();
      m_strKod = Kod;
    }

    public ED_StokBirim(SqlConnection scn, SqlTransaction trn, String Kod)
    {
      Init();
      m_strKod = Kod;
      // A single quote inside Kod is doubled so the literal stays closed. For example, a key of
      // A'B becomes 'A''B'. An empty lookup leaves Isim as ""; a failed one throws its error.
      pumaSistem.ResultInfo ri = Load(scn, trn, "Kod='" + m_strKod.ToString().Replace("'", "''") + "'");
      if (!ri.Success) { throw (ri.Exception); }
  }

       /// <summary>
       /// Runs "select * from ED_StokBirim", adding " where " and SqlWhere when SqlWhere is not
       /// empty, and copies the first returned row into the fields; further rows are ignored. With
       /// no row the fields keep their values, and the result is still a success with message
       /// "Data.NotFound". Only a SqlException from running the query becomes a failed result, with
       /// message "DB.SqlSelect".
       /// </summary>
       public pumaSistem.ResultInfo Load(SqlConnection scn, SqlTransaction trn, string SqlWhere)
        {
            string sRI = "";

            string s;
            s = "select * from ED_StokBirim";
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

            
            // A column holding NULL leaves the matching field as it was rather than overwriting
            // it.
            if (rsc.Read())
            {
                sRI = "Data.Found";
                if (rsc["Kod"] != DBNull.Value) { m_strKod = rsc["Kod"].ToString(); }
                if (rsc["Isim"] != DBNull.Value) { m_strIsim = rsc["Isim"].ToString(); }
            }
            else { sRI = "Data.NotFound"; }


            rsc.Close();
            rsc.Dispose();
            return (new pumaSistem.ResultInfo(true, sRI, null));
        }

        /// <summary>
        /// Upserts this object by Kod. It selects the matching row through a data adapter, lets
        /// SqlCommandBuilder generate an insert or an update command, edits or adds one DataRow and
        /// pushes it with Update. The message is "DB.SqlInsert" or "DB.SqlUpdate" to show which
        /// path ran, whether the write succeeds or fails; a failed select reports "DB.SqlSelect".
        /// </summary>
        public pumaSistem.ResultInfo Save(SqlConnection scn, SqlTransaction trn)
        {
            string sRI = "";
            bool fUpd = false;

            string s;
            s = "select * from ED_StokBirim where Kod=@Kod";

            SqlDataAdapter da = new SqlDataAdapter(s, scn);
            da.SelectCommand.Parameters.AddWithValue("@Kod", m_strKod.ToString());
            SqlCommandBuilder cb = new SqlCommandBuilder(da);

            // The select, and each generated command below, must be given the transaction, because
            // SqlClient rejects a command on a connection with a pending local transaction unless
            // its Transaction is set.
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
            // No matching row means insert: a fresh row with the filled table's schema is used and
            // must be added before Update. Otherwise the first row is edited in place and sent as
            // an update.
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
            dr["Kod"] = m_strKod;
            dr["Isim"] = m_strIsim;

            // Only the new row needs adding; an existing row is already in dt, and its edits mark
            // it modified.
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

        public Int64 InUse(SqlConnection scn, SqlTransaction trn)
     {
      Int64 lRC = 0;
      return lRC;
    }

        /// <summary>
        /// Deletes by Kod through a parameter and returns the affected row count as the message,
        /// for example "1" when the row existed and "0" when it did not; a missing row is still a
        /// success.
        /// </summary>
        public pumaSistem.ResultInfo Delete(SqlConnection scn, SqlTransaction trn)
        {
            int iRC = 0;

            SqlCommand cmd = new SqlCommand("delete from ED_StokBirim where Kod=@Kod", scn, trn);
            cmd.Parameters.AddWithValue("@Kod", m_strKod.ToString());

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
  /// A list of ED_StokBirim rebuilt from the table by Load; lookups by Kod scan it in order.
  /// </summary>
  public class ED_StokBirimList : List<ED_StokBirim>
  {
  	public void Init()
    {
      Clear();
    }


        /// <summary>
        /// Empties the list first, so a failed select leaves it empty rather than holding old
        /// items. The query is "select * from ED_StokBirim" plus optional where and order by
        /// clauses from the caller. The success message is the row count as text, for example "3"
        /// for three rows.
        /// </summary>
        public pumaSistem.ResultInfo Load(SqlConnection scn, SqlTransaction trn, string SqlWhere, string SqlOrder)
        {
            this.Init();

            string s;

            s = "select * from ED_StokBirim";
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

      ED_StokBirim ed_StokBirim;
      foreach (DataRow dr in dt.Rows)
      {
        // Kod is cast straight to string, so every loaded row needs a non-NULL Kod; a NULL Isim
        // keeps the "" set by the constructor.
        ed_StokBirim = new ED_StokBirim((string) dr["Kod"]);
        if (dr["Isim"] != DBNull.Value) { ed_StokBirim.Isim = (string) dr["Isim"]; }

        this.Add(ed_StokBirim);
      }
      dt.Dispose();

      return (new pumaSistem.ResultInfo(true, sRI, null));
    }

    /// <summary>
    /// Returns the position of the first item whose Kod equals the argument, compared as ordinal,
    /// case-sensitive strings, or -1 when none matches or the list is empty. The inner call passes
    /// the found object itself, so it resolves to List.IndexOf and gives that object's position.
    /// </summary>
    public int IndexOf(string Kod)
    {
      int iIndex = -1;

      bool fFound;
      foreach(ED_StokBirim ed_StokBirim in this)
      {
        fFound = true;
        if (ed_StokBirim.Kod != Kod) { fFound = false; }

        if (fFound) return (this.IndexOf(ed_StokBirim));
      }

      return (iIndex);
    }
    /// <summary>
    /// Looks up an item by Kod through IndexOf and returns null instead of throwing when no item
    /// has that key; the int indexer of List still gives access by position.
    /// </summary>
    public virtual ED_StokBirim this[string Kod]
    {
      get
      {
        int iIndex = this.IndexOf(Kod);

        if (iIndex < 0) return (null); else return (this[iIndex]);
      }
    }
  }
}
