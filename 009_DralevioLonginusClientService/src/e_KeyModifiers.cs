/*
 * Bit flags for modifier keys, one bit per left or right key, plus names such as Alt (1 + 2) that
 * cover both sides.
 */
namespace Dralevio.Longinus.Client.Service
{
  using System;

  [Flags]
  public enum e_KeyModifiers : int
  {
    AltLeft = 1,
    AltRight = 2,
    ApplicationKey = 4,
    CtrlLeft = 8,
    CtrlRight = 16,
    ShiftLeft = 32,
    ShiftRight = 64,
    WindowsLeft = 128,
    WindowsRight = 256,
    Alt = 3, 
    Ctrl = 24,
    Shift = 96,
    Windows = 384,
  };
}
