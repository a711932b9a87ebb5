/*
 * Kinds of notification EM pushes, matched by name to the pushed type.
 */
namespace CentralManagement.Common.Enums
{
    public enum CMNotificationTypeEnum
    {
        UPDATE_LOGGER,
        UPLOAD_LOG_FILES,
        UPLOAD_EPISODE_LOG_FILES,
        UPDATE_SPEECH_MAGIC_CLIENT
    }
}
