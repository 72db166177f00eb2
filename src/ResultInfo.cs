using System;
namespace pumaSistem
{
  /// <summary>
  /// The result of one database call: whether it succeeded, its text ("Data.Found",
  /// "Data.NotFound", "DB.SqlInsert", "DB.SqlUpdate", a row count, or the step that failed) and,
  /// on failure, the exception.
  /// </summary>
  public class ResultInfo
  {
    private bool m_fSuccess;
    private string m_strText;
    private Exception m_excException;

    public bool Success { get { return m_fSuccess; } }
    public string Text { get { return m_strText; } }
    public Exception Exception { get { return m_excException; } }

    public ResultInfo(bool Success, string Text, Exception Exception)
    {
      m_fSuccess = Success;
      m_strText = Text;
      m_excException = Exception;
    }
  }
}
