namespace SLCommonWork.ComWrappers
{
  /// <summary>
  /// Interface IErrInfo provides method for getting error description
  /// </summary>
  public interface IErrInfo
  {
    bool Valid { get; }
    bool WasError { get; }
    /// <summary>
    /// WasError and LastError are separate flags that implementers keep apart.
    /// </summary>
    bool LastError { get; }
    int Result { get; }
    string ErrorReport();
    string ResultReport(string result);
  }
}
