/*
 * Checks the key lookups of the three list types in memory, with no database: IndexOf gives the
 * position or -1, and the key indexer gives the same object or null.
 */
using pumaEDevlet;
using Xunit;

public class ListLookupTests
{
  [Fact]
  public void StokBirimList_FindsByKod()
  {
    ED_StokBirimList list = new ED_StokBirimList { new ED_StokBirim("AD"), new ED_StokBirim("KG") };

    Assert.Equal(1, list.IndexOf("KG"));
    Assert.Same(list[1], list["KG"]);
    // The Kod match is case-sensitive, so "kg" is not found.
    Assert.Equal(-1, list.IndexOf("kg"));
    Assert.Null(list["LT"]);
  }

  [Fact]
  public void VergiIstisnaList_FindsByKod()
  {
    ED_VergiIstisnaList list = new ED_VergiIstisnaList { new ED_VergiIstisna(301), new ED_VergiIstisna(350) };

    Assert.Equal(1, list.IndexOf(350));
    Assert.Equal(-1, list.IndexOf(999));
  }

  [Fact]
  public void NesneVergiIstisnaList_FindsByAllThreeKeyParts()
  {
    NesneVergiIstisnaList list = new NesneVergiIstisnaList { new NesneVergiIstisna("F", 12, 1), new NesneVergiIstisna("F", 12, 2) };

    Assert.Equal(1, list.IndexOf("F", 12, 2));
    Assert.Same(list[1], list["F", 12, 2]);
    // Each of the three key parts must match: a change to the type, the ID or the line number
    // alone gives -1.
    Assert.Equal(-1, list.IndexOf("S", 12, 2));
    Assert.Equal(-1, list.IndexOf("F", 13, 2));
    Assert.Equal(-1, list.IndexOf("F", 12, 3));
    Assert.Null(list["F", 12, 3]);
  }
}
