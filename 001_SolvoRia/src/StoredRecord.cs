/// <summary>
/// Holds one data-file record: its key bytes, its value bytes and its deleted flag.
/// </summary>
sealed internal class StoredRecord
{
  public byte[] KeyBytes;
  public byte[] ValueBytes;
  public bool IsDeleted;
}
