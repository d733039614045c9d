using SolviTec.AAA;
using System;
using System.IO;

namespace SolviTec.FileIO  
{
    public class FileUtils
    {
        /// <summary>
        /// Uses the configured data folder as the target directory.
        /// </summary>
        public static string incrementFileName(string filename, DateTime date)
        {            
            return incrementFileName(Preferences.dataPath, filename, date);
        }

        /// <summary>
        /// Builds a free path as "name station yyyyMMdd HHmmss.ext", adding "(0)", "(1)" and so on
        /// while a file of that name exists; returns null if anything throws.
        /// </summary>
        public static string incrementFileName(string path, string filename, DateTime date)
        {
            int dotIndex = 0, i = 0;
            string newFname = null;
            string extension = "";
            string ime = "";
            AppCredentials e = AAA.Authorization.credentials;
            try
            {
                if (path.Substring(path.Length - 1) != "\\")
                    path += "\\"; //dodaj zdesna backslash ako ga vec nije bilo
                dotIndex = filename.LastIndexOf('.');
                // A leading dot or no dot leaves the extension empty and the base name empty as
                // well.
                if (dotIndex > 0)
                {
                    extension = filename.Substring(dotIndex);
                    ime = filename.Substring(0, dotIndex);
                }
                // Path and name are part of the format string, so braces in them can make Format
                // throw, which ends in a null result.
                ime = string.Format(path + BasicUtils.FileSystemUtils.cleanupFileName(ime) + " " 
                    + AppCredentials.stationID.ToString() + " {0:yyyyMMdd HHmmss}", date);
                String newName = ime + extension;
                while (File.Exists(newName))
                {
                    newName = ime + "(" + i++.ToString() + ")" + extension;
                }
                newFname = newName;
            }
            catch (Exception e1)
            {
                newFname = null;
            }
            return newFname;
        }
    }
}
