/*
 * Contract exposing an SMTP address and a log message formatter.
 */
namespace CalteRo
{
  public interface IEwsPrincipalContext
  {
    string FormatLogMessage(string message);

    string SmtpAddress { get; }
  }
}
