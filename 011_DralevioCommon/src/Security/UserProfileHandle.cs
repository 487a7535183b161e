/*
 * Loads a user's profile for an access token and holds the profile handle, unloading it with the
 * same token on release. The base default constructor leaves the handle at zero, so it counts as
 * invalid until LoadUserProfile succeeds.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Security.Principal;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Security
{
    // ----------------------------------------------------------------------
    public class UserProfileHandle : CriticalHandleNullIsInvalid
    {
        private k_AccessToken token;

        // --------------------------------------------------------------
        internal UserProfileHandle(k_AccessToken token)
        {
            if ( token == null )
            {
                throw new ArgumentNullException("token");
            }

            // The profile request needs an account name, so the token's user identity is
            // translated to an NTAccount.
            var userAccount = (
                (NTAccount) token.User.Translate(typeof (NTAccount))
            );

            var profInfo = new k_UserEnvApi.PROFILEINFO();
            profInfo.lpUserName = userAccount.ToString();
            profInfo.dwFlags    = k_UserEnvApi.PI_NOUI;

            var success = k_UserEnvApi.LoadUserProfile(
                (IntPtr)token, profInfo
            );
            if ( !success )
            {
                // If the load fails, the handle stays zero, so a later release sees an invalid
                // handle and does nothing.
                throw new Win32Exception();
            }

            handle     = profInfo.hProfile;
            this.token = token;
        }

        // --------------------------------------------------------------
        protected override bool ReleaseHandle()
        {
            if ( IsInvalid )
            {
                return true;
            }

            return k_UserEnvApi.UnloadUserProfile(
                (IntPtr)token, this.handle
            );
        }
    }
}
