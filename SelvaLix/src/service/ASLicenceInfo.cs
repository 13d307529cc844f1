using PelteLinMySQL.NET;
using System;
using System.Reflection;

namespace SelvaLix.service
{
  /// <summary>
  /// just a dummy class because we build it onw own and have no generator for python...
  /// </summary>
  public class ASLicenceInfo
  {
    private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// win or mac
    /// </summary>
    public string Type { get; set; }
    /// <summary>
    /// so win or mac is licensed and transfer is allowed
    /// </summary>
    public bool Licensed { get; set; }
    public int ActivationState { get; set; }
    /// <summary>
    /// license valid until
    /// </summary>
    public DateTime Expires { get; set; }
    public string Key { get; set; }
    public string CustomerName { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// result of getLicenceInfoMM222
    /// we need double soap requests: 0 -> OK, else: -1 (unknown func), -2 caused an exception
    /// </summary>
    public int Result { get; set; }
    /// <summary>
    /// result of checkModuleStatusMM221
    /// we need 1 or 2 soap requests: 0 -> OK, else: -1 (license expired), -2 caused an exception
    /// </summary>
    public int CheckModuleResult { get; set; }
    private string _serial = string.Empty;
    public string Serial
    {
      get
      {
        return _serial;
      }
      set
      {
        _serial = value;
      }
    }

    /// <summary>
    /// A new instance starts unlicensed, with Result and CheckModuleResult at -1 and an Expires of
    /// MinValue, which IsLicenseExpired treats as unset.
    /// </summary>
    public ASLicenceInfo()
    {
      Type = string.Empty;
      Licensed = false;
      ActivationState = 0;
      Expires = DateTime.MinValue;
      Key = string.Empty;
      CustomerName = string.Empty;
      Email = string.Empty;
      Result = -1;
      CheckModuleResult = -1;
      this.Serial = string.Empty;
    }

    /// <summary>
    /// standard log implementation for a LicenceInfo Instance
    /// </summary>
    /// <param name="idtext"></param>
    public void logMe(string idtext)
    {
      // The serial is logged in plain text along with the other fields.
      log.Debug("LicenceInfo " + idtext + ": Type=" + Type + ", Licensed=" + Licensed.ToString() + ", ActivationState=" + ActivationState.ToString() + ", Expires=" + SWUtil.getDateTimeToISOStr(Expires) + ", Key=" + Key + ", Customer=" + CustomerName + ", EMail=" + Email + ", Result=" + Result.ToString() + ", CMResult=" + CheckModuleResult.ToString() + ", Serial=" + Serial);
    }
  }
}
