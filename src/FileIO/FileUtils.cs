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
            string ime = filename;
            AppCredentials e = AAA.Authorization.credentials;
            try
            {
                if (path.Substring(path.Length - 1) != "\\")
                    path += "\\"; //dodaj zdesna backslash ako ga vec nije bilo
                dotIndex = filename.LastIndexOf('.');
                // A leading dot or no dot leaves the extension empty and the whole name as the
                // base name.
                if (dotIndex > 0)
                {
                    extension = filename.Substring(dotIndex);
                    ime = filename.Substring(0, dotIndex);
                }
                // Path and name are arguments, not part of the format string, so braces in them
                // are kept as they are.
                ime = string.Format("{0}{1} {2} {3:yyyyMMdd HHmmss}", path, BasicUtils.FileSystemUtils.cleanupFileName(ime),
                    AppCredentials.stationID.ToString(), date);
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
