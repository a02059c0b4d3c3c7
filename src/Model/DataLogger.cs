/*
 * Appends text lines to one log file per process run. The file is named from the time the class is
 * first used and sits in the folder given by Path.
 */
using System;
using System.IO;

namespace DallaVel.Model
{
    public static class DataLogger
    {
        private const string DEFAULT_LOG_FILE_PATH = @"C:\Users\Public\Documents";
        /// <summary>
        /// Set once when the class is first used, so every write in one run goes to a file of this
        /// name, even after Path points to another folder.
        /// </summary>
        private static readonly string LOG_FILE_NAME = GetFileName();

        public static string Path { get; set; } = DEFAULT_LOG_FILE_PATH;

        public static void WriteLine( string error, bool timestamp=true )
        {
            // The stamp has the shape [MM/dd/yyyy hh:mm:ss.fffffff], built from the date and time
            // of day, and two spaces follow it.
            string err = ( timestamp ? GetTimeStamp() + ":  " + error : error );

            try
            {
                // Each call opens the file in append mode and closes it again. Any failure is
                // swallowed, so logging never throws.
                using( StreamWriter w = new StreamWriter( Path + "\\" + LOG_FILE_NAME, true ) )
                {
                    w.WriteLine( err );
                }
            }
            catch
            {
            }
        }

        public static void Error( string error )
        {
            WriteLine( "ERROR: " + error, true );
        }

        public static void Info( string info )
        {
            WriteLine( "INFO: " + info, true );
        }

        private static string GetTimeStamp()
        {
            return "[" + DateTime.Now.Date.ToString( "MM/dd/yyyy") + " " + DateTime.Now.TimeOfDay + "]";
        }

        private static string GetFileName()
        {
            return "Model30-Pneumatonometer-" + DateTime.Now.ToString( "yyyy-MM-dd_HH-mm-ss" ) + ".log";
        }
    }
}
