/*
 * Distinguishes OAuth token audiences: MsGraph, ExchangeOnline, or Unknown as the zero value.
 */
namespace CalteRo.OAuth
{
  public enum OAuthTokenAudience
  {
    Unknown,
    MsGraph,
    ExchangeOnline
  }
}
