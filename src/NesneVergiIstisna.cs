/*
 * Maps rows of the NesneVergiIstisna table to objects and back. Each row is identified by the
 * three-part key NesneTip, NesneID and KalemNo and carries an IstisnaKod plus text in
 * IstisnaBilgi. NesneVergiIstisna loads one row by key, inserts or updates it depending on whether
 * the key exists, and deletes it, all inside the caller's connection and transaction with a
 * pumaSistem.ResultInfo as result. NesneVergiIstisnaList loads many rows at once and finds one by
 * its full key. ED_VergiIstisna.InUse counts these rows by matching IstisnaKod against its own
 * Kod.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
namespace pumaEDevlet
{
  /// <summary>
  /// The three key parts are read-only and set only by the constructors or Load, so Save and Delete
  /// address the row for the key the object was made with. IstisnaKod and IstisnaBilgi are the
  /// editable values.
  /// </summary>
  public class NesneVergiIstisna
  {
    private string m_strNesneTip;
    private long m_lngNesneID;
    private int m_intKalemNo;
    private int m_intIstisnaKod;
    private string m_strIstisnaBilgi;

    public string NesneTip { get { return m_strNesneTip; } }
    public long NesneID { get { return m_lngNesneID; } }
    public int KalemNo { get { return m_intKalemNo; } }

    public int IstisnaKod
    {
      get { return m_intIstisnaKod; }
      set { m_intIstisnaKod = value; }
    }

    public string IstisnaBilgi
    {
      get { return m_strIstisnaBilgi; }
      set { m_strIstisnaBilgi = value; }
    }

    /// <summary>
    /// KalemNo starts at -1 while the other numeric fields start at 0; a Load that finds no row
    /// keeps these values.
    /// </summary>
    private void Init()
    {
      m_strNesneTip = "";
      m_lngNesneID = 0;
      m_intKalemNo = -1;
      m_intIstisnaKod = 0;
      m_strIstisnaBilgi = "";

    }
    public NesneVergiIstisna()
    {
        Init();
    }
    public NesneVergiIstisna(String NesneTip, long NesneID, int KalemNo)
    {
      Init();
      m_strNesneTip = NesneTip;
      m_lngNesneID = NesneID;
      m_intKalemNo = KalemNo;
    }

    public NesneVergiIstisna(SqlConnection scn, SqlTransaction trn, String NesneTip, long NesneID, int KalemNo)
    {
      Init();
      m_strNesneTip = NesneTip;
      m_lngNesneID = NesneID;
      m_intKalemNo = KalemNo;
      // The string part of the key has its quotes doubled, and the two numeric parts are written
      // as literals. For example, a key of ("F", 12, 3) gives NesneTip='F' and NesneID=12 and
      // KalemNo=3. A missing row leaves the defaults set by Init; a failed select throws its error.
      pumaSistem.ResultInfo ri = Load(scn, trn, "NesneTip='" + m_strNesneTip.ToString().Replace("'", "''") + "' and NesneID=" + m_lngNesneID.ToString() + " and KalemNo=" + m_intKalemNo.ToString());
      if (!ri.Success) { throw (ri.Exception); }
  }

       /// <summary>
       /// Selects from NesneVergiIstisna with the optional where text and copies the first row's
       /// five columns into the fields, leaving a field unchanged when its column is NULL. No row
       /// gives success with "Data.NotFound"; a SqlException from the query gives a failed result
       /// with "DB.SqlSelect".
       /// </summary>
       public pumaSistem.ResultInfo Load(SqlConnection scn, SqlTransaction trn, string SqlWhere)
        {
            string sRI = "";

            string s;
            s = "select * from NesneVergiIstisna";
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
                if (rsc["NesneTip"] != DBNull.Value) { m_strNesneTip = rsc["NesneTip"].ToString(); }
                // Unboxing needs exact column types: NesneID must come back as bigint, and KalemNo
                // and IstisnaKod as int, or the cast throws.
                if (rsc["NesneID"] != DBNull.Value) { m_lngNesneID = (long) rsc["NesneID"]; }
                if (rsc["KalemNo"] != DBNull.Value) { m_intKalemNo = (int) rsc["KalemNo"]; }
                if (rsc["IstisnaKod"] != DBNull.Value) { m_intIstisnaKod = (int) rsc["IstisnaKod"]; }
                if (rsc["IstisnaBilgi"] != DBNull.Value) { m_strIstisnaBilgi = rsc["IstisnaBilgi"].ToString(); }
            }
            else { sRI = "Data.NotFound"; }


            rsc.Close();
            rsc.Dispose();
            return (new pumaSistem.ResultInfo(true, sRI, null));
        }

        /// <summary>
        /// Upserts by the full key. The select passes NesneTip as a parameter and writes the two
        /// numbers as literals, SqlCommandBuilder derives the insert or update command from it, and
        /// one DataRow carrying all five fields is written with Update. For example, key ("F", 12,
        /// 3) gives a select ending in "NesneID=12 and KalemNo=3". No row means "DB.SqlInsert", and
        /// an existing row means "DB.SqlUpdate".
        /// </summary>
        public pumaSistem.ResultInfo Save(SqlConnection scn, SqlTransaction trn)
        {
            string sRI = "";
            bool fUpd = false;

            string s;
            s = "select * from NesneVergiIstisna where NesneTip=@NesneTip and NesneID=" + m_lngNesneID.ToString() + " and KalemNo=" + m_intKalemNo.ToString();

            SqlDataAdapter da = new SqlDataAdapter(s, scn);
            da.SelectCommand.Parameters.AddWithValue("@NesneTip", m_strNesneTip.ToString());
            SqlCommandBuilder cb = new SqlCommandBuilder(da);

            // The select must carry trn before Fill, and each generated command gets it below,
            // because otherwise SqlClient refuses to run a command on a connection with a pending
            // transaction.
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
            // Zero rows selects the insert path with a fresh row of the same schema; otherwise the
            // first row is edited in place and sent as an update.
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
            // The key columns are filled on both paths because a new row has no values until here.
            dr["NesneTip"] = m_strNesneTip;
            dr["NesneID"] = m_lngNesneID;
            dr["KalemNo"] = m_intKalemNo;
            dr["IstisnaKod"] = m_intIstisnaKod;
            dr["IstisnaBilgi"] = m_strIstisnaBilgi;

            // Only a new row is added to dt; an existing row is already in it and counts as
            // modified after the edits.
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
        /// Deletes the row for the full key and returns the number of rows removed as the message,
        /// for example "0" when nothing matched. A SqlException gives a failed result with
        /// "DB.SqlDelete".
        /// </summary>
        public pumaSistem.ResultInfo Delete(SqlConnection scn, SqlTransaction trn)
        {
            int iRC = 0;

            SqlCommand cmd = new SqlCommand("delete from NesneVergiIstisna where NesneTip=@NesneTip and NesneID=" + m_lngNesneID.ToString() + " and KalemNo=" + m_intKalemNo.ToString(), scn, trn);
            cmd.Parameters.AddWithValue("@NesneTip", m_strNesneTip.ToString());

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
  /// A list of NesneVergiIstisna objects loaded in one query and searched by the three-part key.
  /// </summary>
  public class NesneVergiIstisnaList : List<NesneVergiIstisna>
  {
  	public void Init()
    {
      Clear();
    }


        /// <summary>
        /// Empties the list, then runs "select * from NesneVergiIstisna" with optional where and
        /// order by text from the caller. After a failed select the list stays empty. On success
        /// the message is the number of rows as text, for example "0" for an empty result.
        /// </summary>
        public pumaSistem.ResultInfo Load(SqlConnection scn, SqlTransaction trn, string SqlWhere, string SqlOrder)
        {
            this.Init();

            string s;

            s = "select * from NesneVergiIstisna";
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

      NesneVergiIstisna nesneVergiIstisna;
      foreach (DataRow dr in dt.Rows)
      {
        // The key columns are unboxed directly, so each row needs non-NULL values of the exact
        // types string, bigint and int. A NULL IstisnaKod or IstisnaBilgi keeps the default 0 or
        // "".
        nesneVergiIstisna = new NesneVergiIstisna((string) dr["NesneTip"], (long) dr["NesneID"], (int) dr["KalemNo"]);
        if (dr["IstisnaKod"] != DBNull.Value) { nesneVergiIstisna.IstisnaKod = (int) dr["IstisnaKod"]; }
        if (dr["IstisnaBilgi"] != DBNull.Value) { nesneVergiIstisna.IstisnaBilgi = (string) dr["IstisnaBilgi"]; }

        this.Add(nesneVergiIstisna);
      }
      dt.Dispose();

      return (new pumaSistem.ResultInfo(true, sRI, null));
    }

    /// <summary>
    /// Returns the position of the first item whose three key parts all equal the arguments, or -1.
    /// NesneTip is compared with ordinal, case-sensitive string equality, so "f" does not match
    /// "F". The inner call passes the item itself and so resolves to List.IndexOf.
    /// </summary>
    public int IndexOf(string NesneTip, long NesneID, int KalemNo)
    {
      int iIndex = -1;

      bool fFound;
      foreach(NesneVergiIstisna nesneVergiIstisna in this)
      {
        fFound = true;
        if (nesneVergiIstisna.NesneTip != NesneTip) { fFound = false; }
        if (nesneVergiIstisna.NesneID != NesneID) { fFound = false; }
        if (nesneVergiIstisna.KalemNo != KalemNo) { fFound = false; }

        if (fFound) return (this.IndexOf(nesneVergiIstisna));
      }

      return (iIndex);
    }
    /// <summary>
    /// Finds an item by its full key and returns null when none matches, so callers must check for
    /// null; the single-int indexer of List still works by position.
    /// </summary>
    public virtual NesneVergiIstisna this[string NesneTip, long NesneID, int KalemNo]
    {
      get
      {
        int iIndex = this.IndexOf(NesneTip, NesneID, KalemNo);

        if (iIndex < 0) return (null); else return (this[iIndex]);
      }
    }
  }
}
