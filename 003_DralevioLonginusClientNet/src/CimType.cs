/*
 * Enumerates value type names with numeric codes; several names are aliases sharing one value,
 * such as Byte and UInt8 both 17, so ToString on such a value may yield either name.
 */
using System;

namespace Dralevio.Longinus.Client.Net {
   [Serializable]
   public enum CimType {
      None = 0,
      SInt16 = 2,
      SInt32 = 3,
      Real32 = 4,
      Real64 = 5,
      OleDateTime = 7,
      String = 8,
      Boolean = 11,
      Object = 13,
      SInt8 = 16,
      UInt8 = 17,
      UInt16 = 18,
      UInt32 = 19,
      SInt64 = 20,
      UInt64 = 21,
      DateTime = 101,
      Reference = 102,
      Char16 = 103,
      Array = 8192,
      Byte = 17,
      SByte = 16,
      Int16 = 2,
      Int32 = 3,
      Int64 = 20,
      Single = 4,
      Double = 5
   }
}
