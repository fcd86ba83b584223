/*
 * Numbers eighteen boolean capability keys from zero to seventeen, with each value set explicitly
 * so that a key's number does not change if members are reordered. The values are consecutive
 * rather than powers of two, so they cannot be combined as bit flags.
 */
namespace Dorvoza
{
    public enum BoolCaps
    {
        RETAIN_EVENT_LIST = 0,
        SAVE_VIDEO_FILE = 1,
        VIDEO_SUB_FOLDER = 2,
        SPOT_DETECT_RECT = 3,
        SPOT_DETECT_ELIPSE = 4,
        SPOT_DETECT_POLYGON = 5,
        IMPORT_EXPORT = 6,
        MAIL_ATTACH_IMAGE = 7,
        LINE_NOTIFICATION = 8,
        LINE_ATTACH_IMAGE = 9,
        COMMANDS = 10,
        NOMOTION_DETECT = 11,
        THUMBNAIL_REFRESH = 12,
        MONITOR_ON_STARTUP = 13,
        MINIMIZE_NOTIFY_ICON = 14,
        REGISTER_STARTUP = 15,
        SERIES_PHOTO = 16,
        IPCAMERA_USER_EXTENSION = 17,
    }
}
