using System;

namespace SiteRemoteDll.Interop
{
    static class k_Win32Api
    {
        /// HRESULT_FROM_WIN32(ERROR_SUCCESS)
        public const Int32 S_OK = 0;

        //
        // MessageId: S_FALSE
        //
        // MessageText:
        //
        //  S_FALSE
        //
        public const Int32 S_FALSE = 0x00000001;


        //
        // MessageId: E_FAIL
        //
        // MessageText:
        //
        //  Unspecified error.
        //
        public const Int32 E_FAIL = unchecked((Int32)0x80004005);

        //
        // MessageId: E_POINTER
        //
        // MessageText:
        //
        //  Invalid pointer.
        //
        public const Int32 E_POINTER = unchecked((Int32)0x80004003);


        //
        // MessageId: E_UNEXPECTED
        //
        // MessageText:
        //
        //  Catastrophic failure.
        //
        public const Int32 E_UNEXPECTED = unchecked((Int32)0x8000FFFF);

        //
        // MessageId: E_NOINTERFACE
        //
        // MessageText:
        //
        //  No such interface.
        //
        public const Int32 E_NOINTERFACE = unchecked((Int32)0x80004002);


        //
        // MessageId: E_INVALIDARG
        //
        // MessageText:
        //
        //  One or more arguments are invalid.
        //
        public const Int32 E_INVALIDARG = unchecked((Int32)0x80070057);

        //
        // MessageId: E_ABORT
        //
        // MessageText:
        //
        //  Operation aborted.
        //
        public const Int32 E_ABORT = unchecked((Int32)0x80004004);


        //
        // MessageId: E_OUTOFMEMORY
        //
        // MessageText:
        //
        //  Ran out of memory.
        //
        public const Int32 E_OUTOFMEMORY = unchecked((Int32)0x8007000E);

        //
        // MessageId: DISP_E_EXCEPTION
        //
        // MessageText:
        //
        //  Run time exception
        //
        public const Int32 DISP_E_EXCEPTION = unchecked((Int32)0x80020009);


        /// <summary>
        /// Any negative HRESULT is a failure; S_FALSE (1) counts as success.
        /// </summary>
        public static bool FAILED(Int32 ai_Result)
        {
            return ai_Result < S_OK;
        }
    }
}
