/*
 * Configuration element for remote access restriction, key blocking and an offline password stored
 * in encoded form. SetOfflinePassword encodes with EncryptPassword, IsOfflinePasswordMatch encodes
 * the candidate the same way and compares strings, and GetOfflinePassword reverses the encoding
 * through DecryptPassword.
 */
using System;
using System.Globalization;

using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Service
{
  [ConfigurationElement]
  public class k_RemoteClientConfigSecuritySettings
  {
    private const string ms_XORSeed_ = "!vä9\"2§f_$:";

    [ConfigurationProperty]
    public bool IsAccessRestricted { get; set; }

    [ConfigurationProperty]
    public string OfflinePassword { get; set; }

    [ConfigurationProperty]
    public k_KeyBlockingSettings KeyBlocking { get; set; }

    private string EncryptPassword(string as_Password)
    {
      if (string.IsNullOrEmpty(as_Password))
      {
        return string.Empty;
      }

      // A fixed seed gives the same start index on every call, so one password always encodes to
      // the same string, which is what matching by string comparison relies on.
      var li_Start = new Random(0).Next(11);
      string ls_Ret = li_Start.ToString("x1");
      for (int i = 0; i < as_Password.Length; i++)
      {
        // Each character is XORed with a seed character and written as four hex digits, so a
        // 3-character password encodes to 1 + 12 = 13 characters.
        ls_Ret += (as_Password[i] ^ ms_XORSeed_[li_Start % 11]).ToString("x4");

        ++li_Start;
      }

      return ls_Ret;
    }

    private string DecryptPassword(string as_Password)
    {
      if (string.IsNullOrEmpty(as_Password))
      {
        return string.Empty;
      }

      int li_Start;
      if (int.TryParse(as_Password.Substring(0, 1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out li_Start) == false)
      {
        return string.Empty;
      }
      // Start indexes above 10 are never produced by encoding, so such input decodes to empty.
      if (li_Start >= 11)
      {
        return string.Empty;
      }

      string ls_Ret = string.Empty;
      // Reads 4-digit groups from position 1; trailing digits that do not fill a whole group are
      // dropped.
      for (int i = 1; i + 3 < as_Password.Length; i += 4)
      {
        ls_Ret += (Convert.ToChar(int.Parse(as_Password.Substring(i, 4), NumberStyles.HexNumber) ^ ms_XORSeed_[li_Start % 11])).ToString();
        ++li_Start;
      }

      return ls_Ret;
    }

    public string GetOfflinePassword()
    {
      return DecryptPassword(OfflinePassword);
    }

    public bool IsOfflinePasswordMatch(string as_Password)
    {
      // A missing stored password counts as empty, so a null or empty candidate, which encodes to
      // empty, then matches.
      if (OfflinePassword == null)
      {
        OfflinePassword = string.Empty;
      }

      return EncryptPassword(as_Password).Equals(OfflinePassword);
    }

    public void SetOfflinePassword(string as_NewPassword)
    {
      OfflinePassword = EncryptPassword(as_NewPassword);
    }
  }
}
