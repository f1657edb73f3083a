namespace com.jallarel.dotnet.stocksrf.messages
{
    /// <summary>
    /// Message names used by MessagingCenter to allow communication beetwen pages.
    /// </summary>
    public static class MessageNames
    {
        /// <summary>
        /// MessagingCenter keys; the sender and subscriber must use the same string.
        /// </summary>
        public static string Focus = "FOCUS";
        public static string FxKeyPressed = "FX_KEY_PRESSED";
    }
}
