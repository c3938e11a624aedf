/*
 * Writes timestamped debug lines to a log file, and optionally to the console, but only while a
 * given registry key exists under HKEY_LOCAL_MACHINE. Init decides debug mode and opens the shared
 * writer, LogDebugMessage and LogWithProductInfo write through that writer, and Flush(true) closes
 * it and turns logging off.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace HP.SSF.Common
{
    public static class DebugLog
    {
        static TextWriter writer;
        static bool echo;

        public static bool IsDebug { get; private set; }

        public static void Init(string debugKey, string logFolder, string logName, bool echoToConsole)
        {
            // Only the key's presence matters. Without it the writer stays null, and every later
            // log call returns early.
            IsDebug = Registry.LocalMachine.OpenSubKey(debugKey) != null;
            if (IsDebug)
            {
                Directory.CreateDirectory(logFolder);
                // The file is opened for appending, so entries from earlier runs are kept.
                // AutoFlush puts each line on disk at once, and the synchronized wrapper lets
                // several threads share the one writer.
                writer = TextWriter.Synchronized(new StreamWriter(Path.Combine(logFolder, logName + ".log"), true) {AutoFlush = true});
                echo = echoToConsole;
            }
        }

        public static void LogDebugMessage(string message)
        {
            if (!IsDebug)
            {
                return;
            }
            // The timestamp uses local time with millisecond precision.
            var line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
            writer.WriteLine(line);
            if (echo)
            {
                Console.WriteLine(line);
            }
        }

        public static void LogWithProductInfo(string entryName, string executingName, string productVersion, bool starting)
        {
            LogDebugMessage(String.Format("{0} ({1}) version {2} {3}", entryName, executingName, productVersion, starting ? "starting" : "stopping"));
        }

        /// <summary>
        /// Flush(false) does nothing. Clearing IsDebug before closing makes later log calls return
        /// instead of writing to the closed writer.
        /// </summary>
        public static void Flush(bool close)
        {
            if (IsDebug && close)
            {
                IsDebug = false;
                writer.Close();
            }
        }
    }
}
