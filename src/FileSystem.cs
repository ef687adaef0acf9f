/*
 * Makes sure a config file exists, writing the embedded default when it is missing, then parses it
 * into the Settings dictionary of string keys and values. Program.Writer must be set before
 * construction, because the constructor logs through it.
 */
using System.Collections.Generic;
using System.IO;
using Zone_Fix.Properties;

namespace Zone_Fix
{
    internal class FileSystem
    {
        public Dictionary<string, string> Settings = new Dictionary<string, string>();

        public FileSystem()
        {
            Program.Writer.WriteLine(WriteType.Information, false, "Attempting To Initialize FileSystem!");
            if (!File.Exists(Properties.Settings.Default.ConfigFile))
            {
                File.WriteAllBytes(Properties.Settings.Default.ConfigFile, Resources.Config);
            }
            LoadSettings();
            Program.Writer.WriteLine(WriteType.Information, true, "FileSystem Initialized!");
        }

        private void LoadSettings()
        {
            using (StreamReader Reader = new StreamReader(Properties.Settings.Default.ConfigFile)) //Read The Values
            {
                string Line;
                while ((Line = Reader.ReadLine()) != null)
                {
                    // Only lines that begin exactly with a comment marker are skipped; a leading
                    // space stops the match.
                    if (!Line.StartsWith("//") && !Line.StartsWith("#") && !Line.StartsWith(";") && Line != "")
                    {
                        // Example: "Byte_Size: 1024" gives key "Byte_Size" and value "1024". A
                        // line without ": " throws IndexOutOfRangeException, and a repeated key
                        // makes Add throw.
                        string[] Setting = Line.Split(new string[] { ": " }, System.StringSplitOptions.None);
                        Settings.Add(Setting[0], Setting[1]);
                    }
                }
            }
        }
    }
}
