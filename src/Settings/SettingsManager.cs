/*
 * Keeps the user folders and the serial port setting, starting from built-in defaults and merging
 * them with two JSON files under DEFAULT_SETTINGS_PATH. The constructor fills the defaults, then
 * calls ReadSettings. ReadSettings creates the folders, adds an access rule and either writes the
 * defaults out or reads the stored values. CleanupLogFolder then prunes old files from the
 * resulting log folder. SaveComPort and SaveDataDirectory each change one value in memory and
 * rewrite the whole matching file. Failures are logged through DataLogger and are never thrown to
 * the caller.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DallaVel.Settings
{
    public class UserSettings
    {
        public string DataFolder { get; set; }
        public string LogFolder { get; set; }
    }

    public class DeviceSettings
    {
        public string ComPort { get; set; }
    }

    public class SettingsManager
    {
        public const string DEFAULT_SETTINGS_PATH = @"C:\ProgramData\Garvanor\Model30Pneumatonometer";

        public UserSettings UserSettings { get; }
        public DeviceSettings DeviceSettings { get; }

        /// <summary>
        /// Default log and data folders, both inside DEFAULT_SETTINGS_PATH. ReadSettings creates
        /// them, and stored settings may replace them.
        /// </summary>
        private readonly string LOG_PATH = @"C:\ProgramData\Garvanor\Model30Pneumatonometer\Log";
        private readonly string DATA_PATH = @"C:\ProgramData\Garvanor\Model30Pneumatonometer\Data";

        public SettingsManager()
        {
            UserSettings = new UserSettings { DataFolder = DATA_PATH, LogFolder = LOG_PATH };
            DeviceSettings = new DeviceSettings { ComPort = "COM1" };

            // Reading must follow the defaults so that a missing file is written with them.
            // Cleanup must follow reading so it works on the stored log folder.
            ReadSettings();

            CleanupLogFolder();
        }

        public void SaveComPort( string port )
        {
            // The value in memory changes even when the write below fails, so the port is used for
            // this run but is not stored.
            DeviceSettings.ComPort = port;

            string fileSpec = DEFAULT_SETTINGS_PATH + @"\DeviceSettings.json";

            try
            {
                string jsonData = JsonConvert.SerializeObject( DeviceSettings );
                // File.WriteAllText creates or overwrites the file but not its folder.
                // ReadSettings creates that folder when the constructor runs.
                File.WriteAllText( fileSpec, jsonData );
            }
            catch (Exception e )
            {
                Model.DataLogger.Error( "SettingsManager::SaveComPort(), Exception: " + e.Message );
            }
        }

        public void SaveDataDirectory( string dir )
        {
            UserSettings.DataFolder = dir;

            string fileSpec = DEFAULT_SETTINGS_PATH + @"\UserSettings.json";

            try
            {
                string jsonData = JsonConvert.SerializeObject( UserSettings );
                File.WriteAllText( fileSpec, jsonData );
            }
            catch (Exception e )
            {
                Model.DataLogger.Error( "SettingsManager::SaveDataDirectory(), Exception: " + e.Message );
            }
        }

        public void CleanupLogFolder()
        {
            // The text "null" counts as no folder, matching the check in ReadSettings. This early
            // return is logged through DataLogger.
            if( string.IsNullOrEmpty( UserSettings.LogFolder ) || ( UserSettings.LogFolder == "null" ) )
            {
                Model.DataLogger.WriteLine( "SettingsManager::CleanupLogFolder(), UserSettings.LogFolder null or empty.", true );
                return;
            }

            try
            {
                string[] fileList = Directory.GetFiles( UserSettings.LogFolder );
                foreach( string fileName in fileList )
                {
                    var fileInfo = new FileInfo( fileName );
                    // Only files directly in the folder are checked. A file last accessed more
                    // than 30 days before now is deleted, and the first exception stops the rest
                    // of the loop.
                    if( fileInfo.LastAccessTime < System.DateTime.Now.AddDays( -30 ) )
                    {
                        fileInfo.Delete();
                    }
                }
            }
            catch( Exception e )
            {
                Model.DataLogger.WriteLine( "SettingsManager::CleanupLogFolder(), Exception = " + e.Message, true );
            }
        }

        public void ReadSettings()
        {
            // Declared outside the try so the catch can report which file was being handled when
            // the failure occurred.
            string filePath = string.Empty;

            try
            {
                DirectorySecurity ds = Directory.CreateDirectory( DEFAULT_SETTINGS_PATH ).GetAccessControl();
                // Grants everyone full control with InheritOnly, so the rule applies to the
                // subfolders and files inside the folder, not to the folder itself.
                ds.AddAccessRule( new FileSystemAccessRule( new SecurityIdentifier( WellKnownSidType.WorldSid, null ),
                  FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                  PropagationFlags.InheritOnly, AccessControlType.Allow ) );

                Directory.SetAccessControl( DEFAULT_SETTINGS_PATH, ds );

                Directory.CreateDirectory( LOG_PATH );
                Directory.CreateDirectory( DATA_PATH );

                filePath = DEFAULT_SETTINGS_PATH + @"\DeviceSettings.json";

                // A missing file is written from the current values, so a first run stores COM1.
                if( !File.Exists( filePath ) )
                {
                    string jsonData = JsonConvert.SerializeObject(DeviceSettings);
                    File.WriteAllText( filePath, jsonData );
                }
                else
                {
                    using( StreamReader sr = File.OpenText( filePath ) )
                    {
                        var deviceSettings = JsonConvert.DeserializeObject<DeviceSettings>( sr.ReadToEnd() );
                        // Only ComPort is copied into the existing object, so the DeviceSettings
                        // instance the property exposes stays the same. A file without the key
                        // copies null.
                        DeviceSettings.ComPort = deviceSettings.ComPort;
                    }
                 }

                // An exception in the device step jumps to the catch, so this file is then neither
                // read nor written and the user defaults stay.
                filePath = DEFAULT_SETTINGS_PATH + @"\UserSettings.json";

                if( !File.Exists( filePath ) )
                {
                    string jsonData = JsonConvert.SerializeObject(UserSettings);
                    File.WriteAllText( filePath, jsonData );
                }
                else
                {
                    using( StreamReader sr = File.OpenText( filePath ) )
                    {
                        var userSettings = JsonConvert.DeserializeObject<UserSettings>( sr.ReadToEnd() );
                        // A stored "null" text keeps the default path. Every user may write this
                        // file and CleanupLogFolder deletes in the log folder, so a log folder
                        // outside DEFAULT_SETTINGS_PATH keeps the default too.
                        if( userSettings.DataFolder != "null" ) UserSettings.DataFolder = userSettings.DataFolder;
                        // For example, DEFAULT_SETTINGS_PATH + "\Log" passes. A sibling folder
                        // such as DEFAULT_SETTINGS_PATH + "Old" fails, because the prefix test
                        // includes the trailing backslash. Null or empty values are taken as they
                        // stand.
                        if( ( userSettings.LogFolder != "null" ) && ( string.IsNullOrEmpty( userSettings.LogFolder ) ||
                            Path.GetFullPath( userSettings.LogFolder ).StartsWith( DEFAULT_SETTINGS_PATH + @"\", StringComparison.OrdinalIgnoreCase ) ) ) UserSettings.LogFolder = userSettings.LogFolder;
                    }
                 }
            }
            catch( Exception e )
            {
                Model.DataLogger.Error( "SettingsManager::ReadSettings(), filePath = " + filePath + ", Exception: " + e.Message );
            }
        }
    }
}
