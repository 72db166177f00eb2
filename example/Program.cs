// Example: what a caller of pumaEDevlet does. Usage: dotnet run --project example -- "<connection string>"
using System;
using System.Data.SqlClient;
using pumaEDevlet;

public static class Program
{
  /// <summary>
  /// Prints the step name, Success and Text, and the exception message only when one is set. A
  /// failed call returns its ResultInfo instead of throwing, so this line is the only place its
  /// failure shows.
  /// </summary>
  private static void Print(string What, pumaSistem.ResultInfo ri)
  {
    Console.WriteLine(What + ": " + ri.Success + " " + ri.Text + (ri.Exception == null ? "" : " " + ri.Exception.Message));
  }

  public static void Main(string[] args)
  {
    // The connection string must be given as the first argument. A run without it fails here with
    // IndexOutOfRangeException.
    SqlConnection scn = new SqlConnection(args[0]);
    scn.Open();
    // Every save, load, list and delete below gets this transaction as trn. Nothing becomes
    // permanent before the Commit at the end.
    SqlTransaction trn = scn.BeginTransaction();

    Print("Save ED_StokBirim KG", new ED_StokBirim("KG") { Isim = "Kilogram" }.Save(scn, trn));
    Print("Save ED_StokBirim AD", new ED_StokBirim("AD") { Isim = "Adet" }.Save(scn, trn));
    Print("Save ED_VergiIstisna 301", new ED_VergiIstisna(301) { Isim = "Mal ihracatı" }.Save(scn, trn));
    Print("Save ED_VergiIstisna 350", new ED_VergiIstisna(350) { Isim = "Diğerleri" }.Save(scn, trn));
    // This row is keyed by type, ID and line number. Its codes 301 and 350 are the tax exemption
    // codes saved just above.
    Print("Save NesneVergiIstisna F/1/1", new NesneVergiIstisna("F", 1, 1) { IstisnaKod = 301, IstisnaBilgi = "İhracat" }.Save(scn, trn));
    Print("Save NesneVergiIstisna F/1/2", new NesneVergiIstisna("F", 1, 2) { IstisnaKod = 350, IstisnaBilgi = "Diğer" }.Save(scn, trn));

    // The loading constructors get the same connection and transaction, so they see the rows saved
    // above before the commit.
    ED_StokBirim sb = new ED_StokBirim(scn, trn, "KG");
    ED_VergiIstisna vi = new ED_VergiIstisna(scn, trn, 301);
    NesneVergiIstisna nvi = new NesneVergiIstisna(scn, trn, "F", 1, 2);
    Console.WriteLine("Loaded: " + sb.Kod + " " + sb.Isim + "; " + vi.Kod + " " + vi.Isim + "; "
      + nvi.NesneTip + "/" + nvi.NesneID + "/" + nvi.KalemNo + " " + nvi.IstisnaKod + " " + nvi.IstisnaBilgi);

    ED_StokBirimList sbl = new ED_StokBirimList();
    // An empty where string loads every row; "Kod" is the sort order. On success, Text is the
    // number of rows loaded.
    Print("ED_StokBirimList", sbl.Load(scn, trn, "", "Kod"));
    foreach (ED_StokBirim x in sbl) Console.WriteLine("  " + x.Kod + " " + x.Isim);
    ED_VergiIstisnaList vil = new ED_VergiIstisnaList();
    Print("ED_VergiIstisnaList", vil.Load(scn, trn, "", "Kod"));
    foreach (ED_VergiIstisna x in vil) Console.WriteLine("  " + x.Kod + " " + x.Isim);
    NesneVergiIstisnaList nvil = new NesneVergiIstisnaList();
    Print("NesneVergiIstisnaList", nvil.Load(scn, trn, "", "NesneTip, NesneID, KalemNo"));
    foreach (NesneVergiIstisna x in nvil) Console.WriteLine("  " + x.NesneTip + "/" + x.NesneID + "/" + x.KalemNo + " " + x.IstisnaKod + " " + x.IstisnaBilgi);

    // After these deletes, the commit keeps AD, 350 and F/1/1 from the saves above.
    Print("Delete ED_StokBirim KG", sb.Delete(scn, trn));
    Print("Delete ED_VergiIstisna 301", vi.Delete(scn, trn));
    Print("Delete NesneVergiIstisna F/1/2", nvi.Delete(scn, trn));

    trn.Commit();
    scn.Close();
  }
}
