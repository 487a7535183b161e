/*
 * Holds standard COM HRESULT codes and a FAILED test that checks the sign bit.
 */
namespace cct900.Interop
{
    internal static class k_Win32Api
    {
        // https://msdn.microsoft.com/en-us/library/8wbhsy70.aspx
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        /// <summary>
        /// unchecked is needed because hex literals above 0x7FFFFFFF are uint, and the cast keeps
        /// their bits as negative ints.
        /// </summary>
        public const int E_FAIL = unchecked((int) 0x80004005);
        public const int E_POINTER = unchecked((int) 0x80004003);
        public const int E_UNEXPECTED = unchecked((int) 0x8000FFFF);
        public const int E_NOTIMPL = unchecked((int) 0x80004001);
        public const int E_NOINTERFACE = unchecked((int) 0x80004002);
        public const int E_INVALIDARG = unchecked((int) 0x80070057);
        public const int E_ABORT = unchecked((int) 0x80004004);
        public const int E_OUTOFMEMORY = unchecked((int) 0x8007000E);

        public const int DISP_E_EXCEPTION = unchecked((int) 0x80020009);

        /// <summary>
        /// Any HRESULT with its top bit set is negative as an int. E_FAIL gives true, while S_OK
        /// and S_FALSE (1) both give false.
        /// </summary>
        public static bool FAILED(int ai_Result)
        {
            return (ai_Result < 0);
        }

    }
}
