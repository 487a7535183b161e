/*
 * Helpers for starting a VNC session and generating passwords. The static constructor creates an
 * auto-reset event. On Windows it is named Global\StartVnc, so another process opening that name
 * sees the signal; on Linux it is unnamed and local to this process; any other platform throws on
 * first use of the class. StartVncSessionAsync only sets that event, releasing one waiter, and
 * completes synchronously.
 */
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Vnc
{
  public static class VncTools
  {
    private static EventWaitHandle mt_StartHandle;

    static VncTools()
    {
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        mt_StartHandle = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\StartVnc");
      else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        mt_StartHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
      else
        throw new PlatformNotSupportedException("This OS platform is not supported");
    }

    public static Task StartVncSessionAsync(CancellationToken cancellationToken)
    {
      mt_StartHandle.Set();
      return Task.CompletedTask;
    }

    /// <summary>
    /// Tries up to 1000 random passwords of charCount characters and returns the first that passes
    /// IsValidPassword; if none does, the last one drawn is returned. charCount must be between 1
    /// and 128.
    /// </summary>
    public static string GeneratePassword(int charCount)
    {
      int lci_RetryCount = 0;
      string ls_Result;
      do
      {
        ls_Result = GenerateRandomPassword(charCount, 0);
        if (IsValidPassword(ls_Result))
          break;
      }
      while (++lci_RetryCount < 1000);
      return ls_Result;
    }

    /// <summary>
    /// Each random byte is reduced modulo 70: 0–9 map to digits, 10–35 to 'A'–'Z', 36–61 to 'a'–'z'
    /// and 62–69 to the eight symbols below. For example, byte 200 gives 60, which maps to 'y';
    /// byte 65 gives 65, symbol index 3, which maps to '@'.
    /// </summary>
    private static string GenerateRandomPassword(int ai_Length, int ai_MinSpecialChars)
    {
      Microsoft.Requires.Range(ai_Length >= 1 && ai_Length <= 128, nameof(ai_Length));
      Microsoft.Requires.Range(ai_MinSpecialChars <= ai_Length && ai_MinSpecialChars >= 0, nameof(ai_MinSpecialChars));

      int lci_Index;
      char[] lct_PasswordChars;
      int lci_SpecialChars;

      byte[] lct_RandomBytes;
      lct_RandomBytes = RandomNumberGenerator.GetBytes(ai_Length);

      lci_SpecialChars = 0;
      lct_PasswordChars = new char[ai_Length];
      for (lci_Index = 0; lci_Index < ai_Length; lci_Index++)
      {
        int lci_CharCode = lct_RandomBytes[lci_Index] % 70;
        if (lci_CharCode < 10)
          lct_PasswordChars[lci_Index] = (char)('0' + lci_CharCode);
        else
          if (lci_CharCode < 36)
          lct_PasswordChars[lci_Index] = (char)('A' + lci_CharCode - 10);
        else
          if (lci_CharCode < 62)
          lct_PasswordChars[lci_Index] = (char)('a' + lci_CharCode - 36);
        else
        {
          lct_PasswordChars[lci_Index] = @"#%+@/=_-"[lci_CharCode - 62];
          lci_SpecialChars += 1;
        }
      }

      if (lci_SpecialChars < ai_MinSpecialChars)
      {
        for (int lci_InsertCount = 0; lci_InsertCount < ai_MinSpecialChars - lci_SpecialChars; lci_InsertCount++)
        {
          do
          {
            lci_Index = RandomNumberGenerator.GetInt32(0, ai_Length);
          } while (!Char.IsLetterOrDigit(lct_PasswordChars[lci_Index]));
          lct_PasswordChars[lci_Index] = @"#%+@/=_-"[RandomNumberGenerator.GetInt32(0, 25)];
        }
      }

      return new string(lct_PasswordChars);
    }

    /// <summary>
    /// Rejects a password in which '&lt;' is followed by a letter, '!', '/' or '?', or '&amp;' is
    /// followed by '#'. These sequences open a tag, declaration, processing instruction or
    /// character reference in HTML or XML. A '&lt;' or '&amp;' in the last position is allowed. For
    /// example, "a&lt;b" fails and "a&lt;1" passes.
    /// </summary>
    private static bool IsValidPassword(string as_Password)
    {
      var lci_Index = 0;

      while (true)
      {
        var nextChar = as_Password.IndexOfAny("<&".ToCharArray(), lci_Index);
        if ((nextChar == -1) || (nextChar == as_Password.Length - 1))
          break;
        switch (as_Password[nextChar])
        {
          case '<':
            if ((as_Password[nextChar + 1] >= 'a' && as_Password[nextChar + 1] <= 'z') ||
              (as_Password[nextChar + 1] >= 'A' && as_Password[nextChar + 1] <= 'Z') ||
              (as_Password[nextChar + 1] == '!' || as_Password[nextChar + 1] == '/' || as_Password[nextChar + 1] == '?'))
              return false;
            break;
          case '&':
            if (as_Password[nextChar + 1] == '#')
              return false;
            break;
        }
        lci_Index = nextChar + 1;
      }

      return true;
    }
  }
}
