/*---------------------------------------------------------------------------*/
using System;
/*---------------------------------------------------------------------------*/
namespace SLCommonWork {
  /*-------------------------------------------------------------------------*/
  /// <summary>
  /// Log message data structure.
  /// </summary>
  public struct LogMessage {
    /// <summary>
    /// Number of sent message since service start.
    /// </summary>
    public int    Number;
    /// <summary>
    /// Time of the message.
    /// </summary>
    public DateTime Time;
    /// <summary>
    /// Name of sender application.
    /// </summary>
    public string Owner;
    /// <summary>
    /// Message type.
    /// </summary>
    public string Type;
    /// <summary>
    /// Source of the message.
    /// </summary>
    public string Source;
    /// <summary>
    /// Message text.
    /// </summary>
    public string Message;
  }
  /*-------------------------------------------------------------------------*/
}
/*---------------------------------------------------------------------------*/
