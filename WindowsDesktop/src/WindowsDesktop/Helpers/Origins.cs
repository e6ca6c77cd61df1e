namespace WindowsDesktop.Helpers
{
    // The agency id given to analytics events that come from the device itself rather than from an agency.
    public static class Origins
    {
        /// <summary>
        /// Passed as the agency id of the app-opened analytics event on the overview page.
        /// </summary>
        public const int Device = 0;
    }
}
