using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using CalteRo.OAuth;
using System;
using System.Collections.Generic;

namespace CalteRo
{
  public enum StreamingSubscriptionConnectionStatus
  {
    /// <summary>
    /// All exchange servers are responding
    /// </summary>
    Connected,

    /// <summary>
    /// Some exchange servers are responding
    /// </summary>
    PartiallyConnected,

    /// <summary>
    /// No exchange servers are responding
    /// </summary>
    NotConnected
  }

  /// <summary>
  /// Receives the raw SOAP response text.
  /// </summary>
  public delegate void OnSoapResponseReceived(string soapResponse);

  /// <summary>
  /// Unknown is listed first, so it is the value 0 and the default of an unset field.
  /// </summary>
  public enum ExchangeAccountResolutionStatus
  {
    Unknown,

    /// <summary>
    /// Cannot be determined that account processing should be limited.
    /// </summary>
    /// <remarks>
    /// For example, if Exchange ever determines the account does not exist.
    /// </remarks>
    InvalidAccount,

    Erroneous,
    Resolved
  }

  public interface IExchangeServiceRequestExecutionContext
  {
    void UpdateExchangeService(ExchangeService service);
    void OnExchangeVersionDetermined(ExchangeVersion version);
    string GetContext();

    string GetLastResponse();
  }

  /// <summary>
  /// Settings are looked up per SMTP address or per ExchangeAccount. The bool result reports
  /// whether value was obtained; the refresh variants let the caller ask for settings to be fetched
  /// again.
  /// </summary>
  public interface IExchangeUserSettingsProvider
  {
    Uri AutodiscoverUri { get; }
    void RefreshSettings(IEnumerable<string> smtpAddresses);
    bool HasSettings(string smtpAddress);
    bool TryGetSetting<T>(string smtpAddress, UserSettingName name, out T value);
    bool TryGetSetting<T>(ExchangeAccount account, UserSettingName name, out T value);
    bool TryGetSetting<T>(string smtpAddress, UserSettingName name, bool refresh, out T value);
    bool TryGetSetting<T>(ExchangeAccount account, UserSettingName name, bool refresh, out T value);

    bool Resolve(ExchangeAccount account);
  }


}
