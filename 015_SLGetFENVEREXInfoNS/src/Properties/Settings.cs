using System.Configuration;

namespace SLGetFENVEREXInfoNS.Properties
{
  /// <summary>
  /// Where the snapshots travel: the receiver (SLGetFENVEREXInfoService) listens at this address and
  /// the sender (019's FenverexInfoMgr) sends to it. The default is this machine's loopback.
  /// </summary>
  public sealed class Settings : ApplicationSettingsBase
  {
    private static readonly Settings s_default = (Settings)Synchronized(new Settings());

    public static Settings Default
    {
      get { return s_default; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("http://localhost:4766/SLGetFENVEREXInfo/")]
    public string FenverexInfoAddress
    {
      get { return (string)this["FenverexInfoAddress"]; }
      set { this["FenverexInfoAddress"] = value; }
    }
  }
}
