/*
 * Starts the proxy by building the shared console writer, settings loader and packet filter,
 * copying settings into static fields, and starting one Listener for each of six zones whose
 * Enabled setting is true. The static fields are read by the networking classes from socket
 * callback threads and are all set before any listener starts. Main then blocks on
 * Console.ReadLine to keep the process alive.
 */
using System;
using System.Text;
using Zone_Fix.Networking;

namespace Zone_Fix
{
    internal class Program
    {
        public static FileSystem System;
        public static ConsoleWriter Writer;
        public static AnalysePacket Analyse;

        public static string BindIP;
        public static string ConnectIP;
        public static int Byte_Size;
        public static int IPLastTime;

        private static void Main(string[] Args)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // On Windows the scrollback is raised to 32766 lines, so long sessions keep their
                // history.
                Console.SetBufferSize(Console.BufferWidth, Int16.MaxValue - 1);
            }
            Console.Title = Properties.Settings.Default.Name;
            // Writer must exist before FileSystem, whose constructor logs through it.
            Writer = new ConsoleWriter();
            System = new FileSystem();
            Analyse = new AnalysePacket();

            // A missing key throws KeyNotFoundException, and a non-numeric value makes
            // Convert.ToInt32 throw, ending startup.
            BindIP = System.Settings["Bind_IP"];
            ConnectIP = System.Settings["Connect_IP"];
            Byte_Size = Convert.ToInt32(System.Settings["Byte_Size"]);
            IPLastTime = Convert.ToInt32(System.Settings["IP_Last_Time"]);

            // Convert.ToBoolean accepts "True" or "False" in any letter case; other text throws
            // FormatException. All zones share ConnectIP and differ only in their two ports.
            if (Convert.ToBoolean(System.Settings["Zone1_Enabled"]))
            {
                Listener TestZone = new Listener();
                TestZone.Name = "Zone #1";
                TestZone.BindPort = Convert.ToInt32(System.Settings["Zone1_Bind_Port"]);
                TestZone.ConnectPort = Convert.ToInt32(System.Settings["Zone1_Connect_Port"]);
                TestZone.Start();
            }

            if (Convert.ToBoolean(System.Settings["Zone2_Enabled"]))
            {
                Listener TestZone = new Listener();
                TestZone.Name = "Zone #2";
                TestZone.BindPort = Convert.ToInt32(System.Settings["Zone2_Bind_Port"]);
                TestZone.ConnectPort = Convert.ToInt32(System.Settings["Zone2_Connect_Port"]);
                TestZone.Start();
            }

            if (Convert.ToBoolean(System.Settings["Zone3_Enabled"]))
            {
                Listener TestZone = new Listener();
                TestZone.Name = "Zone #3";
                TestZone.BindPort = Convert.ToInt32(System.Settings["Zone3_Bind_Port"]);
                TestZone.ConnectPort = Convert.ToInt32(System.Settings["Zone3_Connect_Port"]);
                TestZone.Start();
            }

            if (Convert.ToBoolean(System.Settings["Zone4_Enabled"]))
            {
                Listener TestZone = new Listener();
                TestZone.Name = "Zone #4";
                TestZone.BindPort = Convert.ToInt32(System.Settings["Zone4_Bind_Port"]);
                TestZone.ConnectPort = Convert.ToInt32(System.Settings["Zone4_Connect_Port"]);
                TestZone.Start();
            }

            if (Convert.ToBoolean(System.Settings["Zone5_Enabled"]))
            {
                Listener TestZone = new Listener();
                TestZone.Name = "Zone #5";
                TestZone.BindPort = Convert.ToInt32(System.Settings["Zone5_Bind_Port"]);
                TestZone.ConnectPort = Convert.ToInt32(System.Settings["Zone5_Connect_Port"]);
                TestZone.Start();
            }

            if (Convert.ToBoolean(System.Settings["Zone6_Enabled"]))
            {
                Listener TestZone = new Listener();
                TestZone.Name = "Zone #6";
                TestZone.BindPort = Convert.ToInt32(System.Settings["Zone6_Bind_Port"]);
                TestZone.ConnectPort = Convert.ToInt32(System.Settings["Zone6_Connect_Port"]);
                TestZone.Start();
            }

            // Pressing Enter returns from Main and ends the process along with all listeners.
            Console.ReadLine();
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits and a space, so {0x22, 0x0A} gives "22 0A "
        /// and prefix checks in AnalysePacket see the first byte first; an empty buffer gives an
        /// empty string.
        /// </summary>
        public static string BytesToHex(byte[] Buffer)
        {
            StringBuilder Hex = new StringBuilder();

            foreach (byte Read in Buffer)
            {
                Hex.AppendFormat("{0:X2} ", Read);
            }
            return Hex.ToString();
        }
    }
}
