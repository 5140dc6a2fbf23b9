/*
 * Holds the program's settings and aircraft configurations in one shared instance, loads and saves
 * them as XML files next to the executable, and appends timestamped lines to a log file there. The
 * settings live in a private Parameters object that the public properties read and write through,
 * so when ReadXML replaces that object, every property returns the loaded values. Settings changed
 * before ReadXML are lost when the file exists, and WriteXML has to follow any change that is
 * meant to persist.
 */
using AaoDcsBridge.DcsDefs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace AaoDcsBridge
{
    /// <summary>
    /// The program's settings, its aircraft configurations and its log, shared by the window, the
    /// dialogs and the DCS-BIOS client. Files are kept in the program's own folder.
    /// </summary>
    public class Definitions
    {
        private static Definitions _instance;
        private Definitions() { }

        public static Definitions Instance
        {
            get
            {
                // Created on first access; the private constructor leaves this property as the
                // only way to get an instance.
                if (_instance == null)
                {
                    _instance = new Definitions();
                }
                return _instance;
            }
        }

        private static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string parametersFile = Path.Combine(baseDir, "Parameters.xml");
        private static readonly string configFile = Path.Combine(baseDir, "Configurations.xml");
        private static readonly string logFile = Path.Combine(baseDir, "AaoDcsBridge.log");
        private static readonly object logLock = new object();

        private Parameters parameters = new Parameters();

        public string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Starts with an empty list so configurations can be added before any file is read;
        /// ReadXML replaces the whole database, list included.
        /// </summary>
        public ConfigurationDatabase configDb = new ConfigurationDatabase() { configs = new List<AircraftConfiguration>() };

        public string DcsDocPath { get { return parameters.dcsDocPath; } set { parameters.dcsDocPath = value; } }
        public string DcsReceiveIp { get { return parameters.dcsReceiveIp; } set { parameters.dcsReceiveIp = value; } }
        public int DcsReceivePort { get { return parameters.dcsReceivePort; } set { parameters.dcsReceivePort = value; } }
        public string DcsSendIp { get { return parameters.dcsSendIp; } set { parameters.dcsSendIp = value; } }
        public int DcsSendPort { get { return parameters.dcsSendPort; } set { parameters.dcsSendPort = value; } }

        /// <summary>
        /// A missing file keeps the defaults.
        /// </summary>
        public void ReadXML()
        {
            if (File.Exists(parametersFile))
            {
                parameters = Read<Parameters>(parametersFile);
            }
            if (File.Exists(configFile))
            {
                configDb = Read<ConfigurationDatabase>(configFile);
            }
        }

        public void WriteXML()
        {
            Write(parametersFile, parameters);
            Write(configFile, configDb);
        }

        /// <summary>
        /// Called from the pipe thread and the UI thread alike, so the appends are serialized.
        /// </summary>
        public void logIt(string text)
        {
            lock (logLock)
            {
                // The static lock is shared by every caller. Each entry is one line: local time to
                // the millisecond, a space, then the text.
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
        }

        private static T Read<T>(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                // A file that does not match the type's XML shape makes Deserialize throw, and the
                // exception reaches ReadXML's caller with the earlier values still in place for
                // that file.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        private static void Write<T>(string file, T data)
        {
            // File.Create truncates an existing file, so the whole file is rewritten each time.
            using (FileStream stream = File.Create(file))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, data);
            }
        }
    }
}
