/*
 * Notification icon kinds, where None is zero and therefore the default value.
 */
namespace OBDALIO.MocapStudio
{
    public enum NotificationIcon
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Question = 4,
    }
}
