/*
 * Drives each pumaEDevlet entity through save, load, delete and list loading over a real
 * SqlConnection from SqlServerFixture, and checks the ResultInfo text each call returns. Every
 * test in the "SqlServer" collection shares one server and one database, so rows a test commits
 * stay for the others. Keys differ between tests, so leftovers such as IU/1/1 don't change the
 * counts another test checks.
 */
using System.Data.SqlClient;
using pumaEDevlet;
using Xunit;

/// <summary>
/// Each job of the library through a real SqlConnection to the SQL Server stand-in.
/// </summary>
[Collection("SqlServer")]
public class DatabaseTests
{
  private SqlServerFixture m_db;

  public DatabaseTests(SqlServerFixture db)
  {
    m_db = db;
  }

  /// <summary>
  /// Fails the test with the exception text when the call failed, and returns Text so the caller
  /// can compare it with an expected value.
  /// </summary>
  private static string Ok(pumaSistem.ResultInfo ri)
  {
    Assert.True(ri.Success, ri.Exception?.ToString());
    return (ri.Text);
  }

  [Fact]
  public void StokBirim_SaveLoadDelete_InCommittedTransaction()
  {
    using SqlConnection scn = m_db.Open();
    SqlTransaction trn = scn.BeginTransaction();

    // The quote inside the key checks that the key value reaches the database intact.
    ED_StokBirim sb = new ED_StokBirim("A'B") { Isim = "Adet" };
    // The first Save of a new key reports an insert and the next Save of the same key reports an
    // update.
    Assert.Equal("DB.SqlInsert", Ok(sb.Save(scn, trn)));
    sb.Isim = "Adet Birimi";
    Assert.Equal("DB.SqlUpdate", Ok(sb.Save(scn, trn)));
    // After the commit, the calls below pass a null transaction and run on the connection alone.
    trn.Commit();

    Assert.Equal("Adet Birimi", new ED_StokBirim(scn, null, "A'B").Isim);
    // Delete returns the affected row count as text: "1" while the row exists and "0" once it is
    // gone. A load of the missing key leaves Isim as "".
    Assert.Equal("1", Ok(sb.Delete(scn, null)));
    Assert.Equal("0", Ok(sb.Delete(scn, null)));
    Assert.Equal("", new ED_StokBirim(scn, null, "A'B").Isim);
  }

  [Fact]
  public void VergiIstisna_SaveLoadDelete()
  {
    using SqlConnection scn = m_db.Open();

    ED_VergiIstisna vi = new ED_VergiIstisna(301) { Isim = "Mal ihracati" };
    Assert.Equal("DB.SqlInsert", Ok(vi.Save(scn, null)));
    // The dotless ı checks that non-ASCII text survives the nvarchar round trip.
    vi.Isim = "Mal ihracatı";
    Assert.Equal("DB.SqlUpdate", Ok(vi.Save(scn, null)));

    Assert.Equal("Mal ihracatı", new ED_VergiIstisna(scn, null, 301).Isim);
    Assert.Equal("1", Ok(vi.Delete(scn, null)));
    Assert.Equal("0", Ok(vi.Delete(scn, null)));
  }

  [Fact]
  public void NesneVergiIstisna_SaveLoadDelete()
  {
    using SqlConnection scn = m_db.Open();
    SqlTransaction trn = scn.BeginTransaction();

    // 5000000000 is beyond the int range, so NesneID has to travel as a 64-bit value.
    NesneVergiIstisna nvi = new NesneVergiIstisna("F'T", 5000000000, 2) { IstisnaKod = 301, IstisnaBilgi = "ihracat" };
    Assert.Equal("DB.SqlInsert", Ok(nvi.Save(scn, trn)));
    nvi.IstisnaKod = 350;
    nvi.IstisnaBilgi = "diger";
    Assert.Equal("DB.SqlUpdate", Ok(nvi.Save(scn, trn)));

    NesneVergiIstisna loaded = new NesneVergiIstisna(scn, trn, "F'T", 5000000000, 2);
    Assert.Equal(350, loaded.IstisnaKod);
    Assert.Equal("diger", loaded.IstisnaBilgi);
    Assert.Equal(0, new NesneVergiIstisna(scn, trn, "F'T", 5000000000, 3).IstisnaKod);
    Assert.Equal("1", Ok(nvi.Delete(scn, trn)));
    Assert.Equal("0", Ok(nvi.Delete(scn, trn)));
    trn.Commit();
  }

  [Fact]
  public void VergiIstisna_InUse_CountsLinesWithThatCode()
  {
    using SqlConnection scn = m_db.Open();
    SqlTransaction trn = scn.BeginTransaction();

    ED_VergiIstisna vi = new ED_VergiIstisna(777);
    // InUse counts NesneVergiIstisna rows that carry code 777: 0 before and 1 after IU/1/1 is
    // saved. No ED_VergiIstisna row 777 is ever saved.
    Assert.Equal(0, vi.InUse(scn, trn));
    Ok(new NesneVergiIstisna("IU", 1, 1) { IstisnaKod = 777 }.Save(scn, trn));
    Assert.Equal(1, vi.InUse(scn, trn));
    trn.Commit();
  }

  [Fact]
  public void Lists_LoadWithWhereAndOrder()
  {
    using SqlConnection scn = m_db.Open();
    foreach (string sKod in new[] { "L1", "L3", "L2" }) Ok(new ED_StokBirim(sKod) { Isim = "Birim " + sKod }.Save(scn, null));
    foreach (int iKod in new[] { 901, 903, 902 }) Ok(new ED_VergiIstisna(iKod) { Isim = "Istisna " + iKod }.Save(scn, null));
    foreach (int iKalem in new[] { 1, 3, 2 }) Ok(new NesneVergiIstisna("L", 7, iKalem) { IstisnaKod = 900 + iKalem, IstisnaBilgi = "Kalem " + iKalem }.Save(scn, null));

    ED_StokBirimList sbl = new ED_StokBirimList();
    // The where and order strings go in as raw SQL. Of L1, L2 and L3, the filter drops L2, and
    // descending order leaves L3 then L1, so Text is "2".
    Assert.Equal("2", Ok(sbl.Load(scn, null, "Kod like 'L%' and Kod <> 'L2'", "Kod desc")));
    Assert.Equal(new[] { "L3", "L1" }, sbl.ConvertAll(x => x.Kod));
    Assert.Equal("Birim L3", sbl["L3"].Isim);

    ED_VergiIstisnaList vil = new ED_VergiIstisnaList();
    Assert.Equal("3", Ok(vil.Load(scn, null, "Kod >= 901 and Kod <= 903", "Kod desc")));
    Assert.Equal(new[] { 903, 902, 901 }, vil.ConvertAll(x => x.Kod));
    // The int indexer is positional: index 1 in the order 903, 902, 901 is 902.
    Assert.Equal("Istisna 902", vil[1].Isim);

    NesneVergiIstisnaList nvil = new NesneVergiIstisnaList();
    Assert.Equal("3", Ok(nvil.Load(scn, null, "NesneTip='L' and NesneID=7", "KalemNo")));
    Assert.Equal(new[] { 1, 2, 3 }, nvil.ConvertAll(x => x.KalemNo));
    Assert.Equal(7, nvil[2].NesneID);
    Assert.Equal(903, nvil[2].IstisnaKod);
    Assert.Equal("Kalem 3", nvil[2].IstisnaBilgi);
  }

  [Fact]
  public void RefusedWhere_FailsWithSqlException()
  {
    using SqlConnection scn = m_db.Open();

    // An unknown column makes the load fail without throwing: Success is false, Text names the
    // select step, and the exception is the SqlException.
    pumaSistem.ResultInfo ri = new ED_StokBirim().Load(scn, null, "NoSuchColumn = 1");
    Assert.False(ri.Success);
    Assert.Equal("DB.SqlSelect", ri.Text);
    Assert.IsType<SqlException>(ri.Exception);

    // The list starts with one item and is empty after the failed load, so Load empties it even
    // when the query fails.
    NesneVergiIstisnaList nvil = new NesneVergiIstisnaList { new NesneVergiIstisna("X", 1, 1) };
    ri = nvil.Load(scn, null, "NoSuchColumn = 1", "");
    Assert.False(ri.Success);
    Assert.Empty(nvil);
  }
}
