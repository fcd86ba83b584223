/*
 * Lists video capture devices through a native library and gathers the video profiles each one
 * reports. The constructor asks the library for the device count and keeps a name and path pair
 * for each device it can read. Find walks those pairs, queries each device's profiles through the
 * per-device Find, and reports begin, progress, each result and end through the inherited notify
 * methods. Abort sets a flag that is checked before each device, so a scan stops between devices
 * rather than during one. Each native call is wrapped so that an exception is logged and treated
 * as a zero count or a failed read.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace Dorvoza {
    public class VCapFinder : Finder {
        /// <summary>
        /// Equals the number of devices kept by the constructor, so it changes only if DevicePaths
        /// is edited or replaced.
        /// </summary>
        override public int Duty { get { return DevicePaths.Count; } }
        override public int Work { get { return m_Work; } }

        /// <summary>
        /// Key is the friendly name and Value is the device path.
        /// </summary>
        public List<KeyValuePair<string, string>> DevicePaths { get; set; }
        [DllImport("Lorbetia5DLL.dll")]
        static extern private int VCap_GetDeviceCount();
        [DllImport("Lorbetia5DLL.dll")]
        static extern private bool VCap_GetFriendryName(int index, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder name);
        [DllImport("Lorbetia5DLL.dll")]
        static extern private bool VCap_GetDevicePath(int index, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder path);
        [DllImport("Lorbetia5DLL.dll")]
        static extern private int VCap_GetProfileCount([MarshalAs(UnmanagedType.LPTStr)] string path);
        /// <summary>
        /// Fills width, height and fps by reference and the fourcc text into the builder; the
        /// return value tells whether the profile was read.
        /// </summary>
        [DllImport("Lorbetia5DLL.dll")]
        static extern private bool VCap_GetProfile([MarshalAs(UnmanagedType.LPTStr)] string path, int index, ref int width, ref int height, ref int fps, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder fourcc);

        public VCapFinder() {
            DevicePaths = new List<KeyValuePair<string, string>>();

            int count = 0;
            // If the call throws, count stays 0 and the list stays empty, so Find sends only its
            // begin and end notifications.
            try {
                count = VCap_GetDeviceCount();
            } catch( Exception e ) { Logging.Log.Debug( "VCap_GetDeviceCount failed: {0}", e.Message ); }

            if( 0 < count ) {
                Logging.Log.Debug( "get friendry names and symbolic links..." );
            }

            for( int i = 0; i < count; i++ ) {
                // Fresh 255-capacity buffers for each device give the native side room to write,
                // and one device's text cannot carry over to the next.
                StringBuilder friendryname = new StringBuilder( 255 );
                StringBuilder symlink = new StringBuilder( 255 );
                bool bf = false, bs = false;
                try {
                    bf = VCap_GetFriendryName( i, friendryname );
                } catch( Exception e ) { Logging.Log.Debug( "VCap_GetFriendryName failed: {0}", e.Message ); }
                try {
                    bs = VCap_GetDevicePath( i, symlink );
                } catch( Exception e ) { Logging.Log.Debug( "VCap_GetDevicePath failed: {0}", e.Message ); }
                // A device is kept only if both reads succeed, so with 3 devices and a failed path
                // read on the second, the list holds 2 entries.
                if( bf && bs ) {
                    DevicePaths.Add( new KeyValuePair<string, string>( friendryname.ToString(), symlink.ToString() ) );
                }
            }
        }
        ~VCapFinder() {
            Abort();
        } 
        public override void Abort() {
            m_Break = true;
        }
        public override void Find() {
            Logging.Log.Debug( "start..." );
            // m_Break is not cleared here, so once Abort has been called, every later Find stops
            // before its first device.
            m_Work = 0;
            NotifyBegin();
            foreach( KeyValuePair<string,string> kv in DevicePaths) {
                if( m_Break ) { break; }
                string model = kv.Key;
                string path = kv.Value;
                // Progress is sent before the query, so the first device reports 0 of Duty done.
                NotifyProgress( Duty, m_Work, model );
                var result = Find( model, path );
                // A result is reported even if it holds no profiles.
                NotifyFound( result );
                ++m_Work;
            }
            Logging.Log.Debug( "...end" );
            NotifyEnd();
        }
        public VCapFindResult Find(string model, string path) {
            Logging.Log.Debug( "find {0}...", model );
            Logging.Log.Debug( "...{0}", path );
            var result = new VCapFindResult( model, path );
            result.CameraType = CameraType.VideoCaptureDevice;
            int count = 0;
            try {
                count = VCap_GetProfileCount( path );
            } catch( Exception e ) { Logging.Log.Debug( "VCap_GetProfileCount failed: {0}", e.Message ); }

            if( 0 < count ) {
                Logging.Log.Debug( "profiles..." );
            } else { Logging.Log.Error( "no profile" ); }
            for( int i = 0; i < count; i++ ) {
                int width = 0, height = 0, fps = 0;
                StringBuilder fourcc = new StringBuilder( 255 );
                bool got = false;
                try {
                    got = VCap_GetProfile( path, i, ref width, ref height, ref fps, fourcc );
                } catch( Exception e ) { Logging.Log.Debug( "VCap_GetProfile failed: {0}", e.Message ); }
                // A profile that could not be read is skipped.
                if( !got ) { continue; }
                Logging.Log.Debug( "...[{0,2}] {1} {2}x{3} {4}fps", i, fourcc.ToString(), width, height, fps );
                var profile = new VideoProfile();
                profile.VideoWidth = width;
                profile.VideoHeight = height;
                // Data size is set to the video size, and BitRate stays at its default of 0.
                profile.DataWidth = width;
                profile.DataHeight = height;
                profile.FrameRate = fps;
                profile.SubType = fourcc.ToString();
                result.AddProfile( profile );
            }
            return result;
        }

        /// <summary>
        /// Counts the devices finished in the current Find.
        /// </summary>
        private int m_Work;
        /// <summary>
        /// Set by Abort and checked before each device in Find.
        /// </summary>
        private bool m_Break;
    }
}
