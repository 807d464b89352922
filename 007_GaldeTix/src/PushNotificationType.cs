/*
 * Lists push event kinds, numbered 0 to 3 in declaration order.
 */
namespace GaldeTix
{
    public enum PushNotificationType:int{
        GCMRegistration = 0,
        GCMUnregister,
        GCMRegistrationFailed,
        GCMPushMessageReceived
    }
}
