namespace CalteRo
{
 
  /// <summary>
  /// Calendar Processing Mode
  /// </summary>
  /// <see cref="http://technet.microsoft.com/en-us/library/aa996329(v=exchg.141).aspx"/>
  public enum CalendarProcessing
  {
    /// <summary>
    /// Forwards the request to the delegate.
    /// </summary>
    None = 0,

    /// <summary>
    /// Tentatively accepts the meeting. If the meeting has conflicts, it will be declined. If the start time of the meeting is within the processing limit, the resource booking attendant will decline the meeting regardless of processing mode.
    /// </summary>
    AutoUpdate = 1,

    /// <summary>
    /// Automatically accepts or declines the requests.
    /// </summary>
    AutoAccept = 2
  }

}
