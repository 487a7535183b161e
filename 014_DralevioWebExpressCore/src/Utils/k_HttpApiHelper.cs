/*
 * Grants or removes, through the Windows HTTP Server API, a URL reservation that lets one account
 * listen on a URL prefix. The account name is translated to a SID, and the SID is wrapped in an
 * SDDL string. The key and SDDL pair is then passed to the native configuration calls between
 * HttpInitialize and HttpTerminate. Native failures surface as a Win32Exception carrying the
 * returned error code.
 */
using System;
using System.Security.Principal;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Dralevio.WebExpress.Core.Utils
{
	public static class k_HttpApiHelper
	{
        /// <summary>
        /// The private structs mirror the native layouts field by field, so their field order must
        /// not change; strings are marshalled as wide-character pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct HTTPAPI_VERSION
        {	
	        private short Major;
	        private short Minor;

	        public HTTPAPI_VERSION(short maj, short min)
        	{
		        Major = maj;
		        Minor = min;
	        }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HTTP_SERVICE_CONFIG_URLACL_KEY
        {	
	        [MarshalAs(UnmanagedType.LPWStr)]
	        public string UrlPrefix;
        }
        
        [StructLayout(LayoutKind.Sequential)]
        private struct HTTP_SERVICE_CONFIG_URLACL_PARAM
        {
	        [MarshalAs(UnmanagedType.LPWStr)]
	        public string Sddl;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HTTP_SERVICE_CONFIG_URLACL_SET
        {	
	        public HTTP_SERVICE_CONFIG_URLACL_KEY Key;
	        public HTTP_SERVICE_CONFIG_URLACL_PARAM Param;
        }

        private const int HttpServiceConfigUrlAclInfo = 2;	
        private const int HTTP_INITIALIZE_CONFIG = 0x00000002;

        [DllImport("httpapi.dll", ExactSpelling = true)]
        static extern int HttpSetServiceConfiguration(IntPtr mustBeZero, int configID, [In] ref HTTP_SERVICE_CONFIG_URLACL_SET configInfo, int configInfoLength, IntPtr mustBeZero2);

        [DllImport("httpapi.dll", ExactSpelling = true)]
        static extern int HttpDeleteServiceConfiguration(IntPtr mustBeZero, int configID, [In] ref HTTP_SERVICE_CONFIG_URLACL_SET configInfo, int configInfoLength, IntPtr mustBeZero2);

        [DllImport("httpapi.dll")]
        static extern int HttpInitialize(HTTPAPI_VERSION version, int flags, IntPtr mustBeZero);

        [DllImport("httpapi.dll")]
        static extern int HttpTerminate(int flags, IntPtr mustBeZero);

        public static void ChangeExtensionsAce(string as_UrlPrefix, string as_AccountName, Boolean ab_Remove)
        {
            // Translate throws when the name does not map to a SID.
            var k_Account = new NTAccount(as_AccountName).Translate(typeof(SecurityIdentifier));
            ChangeExtensionsAce(as_UrlPrefix, (SecurityIdentifier)k_Account, ab_Remove);
        }

        public static void ChangeExtensionsAce(string as_UrlPrefix, SecurityIdentifier ak_UserSid, Boolean ab_Remove)
        {
            var k_ConfigInfo = new HTTP_SERVICE_CONFIG_URLACL_SET();
            k_ConfigInfo.Key.UrlPrefix = as_UrlPrefix; //urlrprefix to store in kernel urlacl stroage
            // The SDDL is a DACL with one allow entry granting generic execute to the SID, which
            // the HTTP API reads as the right to listen on the prefix.
            k_ConfigInfo.Param.Sddl = String.Format("D:(A;;GX;;;{0})", ak_UserSid.ToString());

            int k_Result = HttpInitialize(new HTTPAPI_VERSION(1, 0), HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            if (k_Result != 0)
                throw new Win32Exception(k_Result);

            try
            {
                // Any existing reservation for the prefix is deleted first because adding one that
                // already exists fails. The delete result is only checked when removing, so a
                // missing entry does not stop a grant.
                k_Result = HttpDeleteServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref k_ConfigInfo, Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_URLACL_SET)), IntPtr.Zero);
                if (ab_Remove)
                {
                    if (k_Result != 0)
                        throw new Win32Exception(k_Result);
                    return;
                }
                k_Result = HttpSetServiceConfiguration(IntPtr.Zero, HttpServiceConfigUrlAclInfo, ref k_ConfigInfo, Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_URLACL_SET)), IntPtr.Zero);
                if (k_Result != 0)
                    throw new Win32Exception(k_Result);
            }
            finally
            {
                // Runs on every path after a successful HttpInitialize, with the same config flag,
                // so the API's initialization is released even when a call above threw.
                k_Result = HttpTerminate(HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                if (k_Result != 0)
                    throw new Win32Exception(k_Result);
            }
        }
	}
}
