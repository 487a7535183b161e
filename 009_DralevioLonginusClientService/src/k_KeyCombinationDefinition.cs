/*
 * Configuration element describing one key combination as a scan code plus modifier flags.
 */
using System;

using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Service
{
  [ConfigurationElement]
  public class k_KeyCombinationDefinition
  {
    [ConfigurationProperty]
    public int ScanCode { get; set; }

    [ConfigurationProperty]
    public e_KeyModifiers Modifiers { get; set; }

    /// <summary>
    /// Formats as the modifier names joined by " + ", then the scan code in hex; for example,
    /// Modifiers Alt with ScanCode 62 gives "Alt + 0x3e".
    /// </summary>
    public override string ToString()
    {
      var keyCodeString = "0x" + ScanCode.ToString("x");

      if (Modifiers != 0)
      {
        return Modifiers.ToString().Replace(", ", " + ") + " + " + keyCodeString;
      }

      return keyCodeString;
    }
  }
}
