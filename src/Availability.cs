/*
 * Maps a license to a fixed table of feature switches and numeric limits, which the rest of the
 * program queries through Get. SetLicense rebuilds both tables from the license's edition and
 * expiry. Pro and Free get every switch and an unlimited camera count, and Lite gets a subset and
 * two cameras. Any other edition, and any expired license, gets no features and one camera. The
 * static Get overloads build a throwaway instance for each query, so every query reevaluates the
 * license.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Logging;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Serialization;

namespace Dorvoza
{
    public class Availability
    {
        /// <summary>
        /// A feature with no entry reads as false through Get, so an instance that never received a
        /// license denies every feature.
        /// </summary>
        private Dictionary<BoolCaps, bool> m_BoolCaps =
            new Dictionary<BoolCaps, bool>();
        /// <summary>
        /// Numeric limits work the same way, with a missing entry reading as 0.
        /// </summary>
        private Dictionary<IntCaps, int> m_IntCaps =
            new Dictionary<IntCaps, int>();
        /// <summary>
        /// Leaves both tables empty until SetLicense is called: every feature query returns false
        /// and CAMERA_COUNT returns 0.
        /// </summary>
        public Availability()
        {

        }

        public Availability(License lic)
        {
            SetLicense(lic);
        }

        public void SetLicense(License lic)
        {
            Edition edition = lic.Edition;
            // Clearing first is required because Dictionary.Add throws on a duplicate key, so a
            // second SetLicense call on the same instance would otherwise fail on its first Add.
            m_BoolCaps.Clear();
            m_IntCaps.Clear();

            // Pro and Free share the full feature set. Expiry is checked inside each condition, so
            // an expired Pro or Free license falls through to the last branch, not to Lite.
            if ((edition.Equals(Edition.Pro) && false == lic.Expired) || (edition.Equals(Edition.Free) && false == lic.Expired))
            {

                m_BoolCaps.Add(BoolCaps.RETAIN_EVENT_LIST, true);
                m_BoolCaps.Add(BoolCaps.SAVE_VIDEO_FILE, true);
                m_BoolCaps.Add(BoolCaps.VIDEO_SUB_FOLDER, true);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_RECT, true);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_ELIPSE, true);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_POLYGON, true);
                m_BoolCaps.Add(BoolCaps.IMPORT_EXPORT, true);
                m_BoolCaps.Add(BoolCaps.MAIL_ATTACH_IMAGE, true);
                m_BoolCaps.Add(BoolCaps.LINE_NOTIFICATION, true);
                m_BoolCaps.Add(BoolCaps.LINE_ATTACH_IMAGE, true);
                m_BoolCaps.Add(BoolCaps.COMMANDS, true);
                m_BoolCaps.Add(BoolCaps.NOMOTION_DETECT, true);
                m_BoolCaps.Add(BoolCaps.THUMBNAIL_REFRESH, true);
                m_BoolCaps.Add(BoolCaps.MONITOR_ON_STARTUP, true);
                m_BoolCaps.Add(BoolCaps.MINIMIZE_NOTIFY_ICON, true);
                m_BoolCaps.Add(BoolCaps.REGISTER_STARTUP, true);
                m_BoolCaps.Add(BoolCaps.SERIES_PHOTO, true);
                m_BoolCaps.Add(BoolCaps.IPCAMERA_USER_EXTENSION, true);        // 20130130 Added.

                // int.MaxValue lets any comparison against the camera count pass, so the number of
                // cameras is effectively unlimited.
                m_IntCaps.Add(IntCaps.CAMERA_COUNT, int.MaxValue);
            }
            else if (edition.Equals(Edition.Lite) && false == lic.Expired)
            {
                // Lite keeps event lists, video saving, rectangle spots, mail images and the tray
                // icon, and turns every other switch off.
                m_BoolCaps.Add(BoolCaps.RETAIN_EVENT_LIST, true);
                m_BoolCaps.Add(BoolCaps.SAVE_VIDEO_FILE, true);
                m_BoolCaps.Add(BoolCaps.VIDEO_SUB_FOLDER, false);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_RECT, true);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_ELIPSE, false);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_POLYGON, false);
                m_BoolCaps.Add(BoolCaps.IMPORT_EXPORT, false);
                m_BoolCaps.Add(BoolCaps.MAIL_ATTACH_IMAGE, true);
                m_BoolCaps.Add(BoolCaps.LINE_NOTIFICATION, false);
                m_BoolCaps.Add(BoolCaps.LINE_ATTACH_IMAGE, false);
                m_BoolCaps.Add(BoolCaps.COMMANDS, false);
                m_BoolCaps.Add(BoolCaps.NOMOTION_DETECT, false);
                m_BoolCaps.Add(BoolCaps.THUMBNAIL_REFRESH, false);
                m_BoolCaps.Add(BoolCaps.MONITOR_ON_STARTUP, false);
                m_BoolCaps.Add(BoolCaps.MINIMIZE_NOTIFY_ICON, true);
                m_BoolCaps.Add(BoolCaps.REGISTER_STARTUP, false);
                m_BoolCaps.Add(BoolCaps.SERIES_PHOTO, false);
                m_BoolCaps.Add(BoolCaps.IPCAMERA_USER_EXTENSION, false);        // 20130130 Added.

                m_IntCaps.Add(IntCaps.CAMERA_COUNT, 2);
            }
            else
            {
                m_BoolCaps.Add(BoolCaps.RETAIN_EVENT_LIST, false);
                m_BoolCaps.Add(BoolCaps.SAVE_VIDEO_FILE, false);
                m_BoolCaps.Add(BoolCaps.VIDEO_SUB_FOLDER, false);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_RECT, false);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_ELIPSE, false);
                m_BoolCaps.Add(BoolCaps.SPOT_DETECT_POLYGON, false);
                m_BoolCaps.Add(BoolCaps.IMPORT_EXPORT, false);
                m_BoolCaps.Add(BoolCaps.MAIL_ATTACH_IMAGE, false);
                m_BoolCaps.Add(BoolCaps.LINE_NOTIFICATION, false);
                m_BoolCaps.Add(BoolCaps.LINE_ATTACH_IMAGE, false);
                m_BoolCaps.Add(BoolCaps.COMMANDS, false);
                m_BoolCaps.Add(BoolCaps.NOMOTION_DETECT, false);
                m_BoolCaps.Add(BoolCaps.THUMBNAIL_REFRESH, false);
                m_BoolCaps.Add(BoolCaps.MONITOR_ON_STARTUP, false);
                m_BoolCaps.Add(BoolCaps.MINIMIZE_NOTIFY_ICON, false);
                m_BoolCaps.Add(BoolCaps.REGISTER_STARTUP, false);
                m_BoolCaps.Add(BoolCaps.SERIES_PHOTO, false);
                m_BoolCaps.Add(BoolCaps.IPCAMERA_USER_EXTENSION, false);        // 20130130 Added.

                m_IntCaps.Add(IntCaps.CAMERA_COUNT, 1);
            }
        }

        /// <summary>
        /// Returns false for a feature SetLicense did not add, rather than throwing
        /// KeyNotFoundException.
        /// </summary>
        public bool Get(BoolCaps cap)
        {
            return ((m_BoolCaps.ContainsKey(cap)) ? (m_BoolCaps[cap]) : (false));
        }
        public int Get(IntCaps cap)
        {
            return ((m_IntCaps.ContainsKey(cap)) ? (m_IntCaps[cap]) : (0));
        }

        /// <summary>
        /// Builds a fresh instance from lic on each call, so the result reflects the license's
        /// current edition and expiry; a null lic throws NullReferenceException inside SetLicense.
        /// </summary>
        public static bool Get(License lic, BoolCaps cap)
        {
            Availability a = new Availability(lic);
            return a.Get(cap);
        }
        public static int Get(License lic, IntCaps cap)
        {
            Availability a = new Availability(lic);
            return a.Get(cap);
        }
    }
}
