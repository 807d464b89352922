namespace GaldeTix
{
    /// <summary>
    /// A class that stores constants commonly shared between the Application 
    /// and the GCM Broadcast Receiver.
    /// </summary>
    public static class GCMConstants
    {
        /// <summary>
        /// The name of the Google Service Framework installed on all google enabled
        /// Android OS devices.
        /// </summary>
        public const string GSF_PACKAGE = "com.google.android.gsf";
        /// <summary>
        /// Permission the sender must hold for broadcasts to the GCM receiver.
        /// </summary>
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
        /// <summary>
        /// The intent that the C2DM libraries will use to forward the intent to your app.
        /// </summary>
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        /// <summary>
        /// Intent the app sends to ask the Google services for a registration ID.
        /// </summary>
        public const string INTENT_TO_GCM_REGISTRATION = "com.google.android.c2dm.intent.REGISTER";
        /// <summary>
        /// Indicates to you app that the last message you asked the gcm libraries
        /// to send has failed and can be retried.
        /// </summary>
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
        /// <summary>
        /// The intent that the C2DM libraries will use to forward the intent to your app.
        /// </summary>
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
    }
}
