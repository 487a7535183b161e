namespace cct900
{
    /// <summary>
    /// The error codes the driver reports to the cash host through ErrorCode, and their text.
    /// </summary>
    public static class k_SiteCashErrors
    {
        public enum e_Error
        {
            NoError = 0,
            CannotInitDevice,
            DeviceNotConnected
        }

        public static string GetErrorString(e_Error ae_Error)
        {
            switch (ae_Error)
            {
                case e_Error.NoError:
                    return "No error";
                case e_Error.CannotInitDevice:
                    return "Cannot initialize device";
                case e_Error.DeviceNotConnected:
                    return "Device not connected";
            }
            return "Unknown error " + (int)ae_Error;
        }
    }
}
