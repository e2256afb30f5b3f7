/*
 * Notification audience: Everyone (zero, the default) or OwnerOnly.
 */
namespace Lanrinex.Models
{
    public enum NotificationTarget
    {
        Everyone,
        OwnerOnly
    }
}
