using Newtonsoft.Json;
using Sagede.Core.Logging;
using System;

namespace MiraTra.Sage100.Elroza.Core
{
    public static class TraceLog
    {
        private static readonly object LockObject = new object();

        /// <summary>
        /// Name of the logger area
        /// </summary>
        private static string area = "MiraTra.Sage100.Elroza";

        private static ILogger _logger;

        /// <summary>
        /// Getter for the Logger
        /// </summary>
        public static ILogger Logger
        {
            get
            {
                lock (LockObject)
                {
                    return _logger ?? (_logger = LogManager.GetLogger(area, "TraceLog"));
                }
            }
        }

        /// <summary>
        /// Creates a verbose logentry with a formatted message
        /// </summary>
        public static void LogVerbose(string message, params object[] args)
        {
            Logger.Verbose(area + ": " + string.Format(message, args));
        }


        /// <summary>
        /// Creates a logentry with ex.message and stacktrace content
        /// </summary>
        public static void LogException(Exception ex)
        {
            Logger.Error(area + ": " + string.Format("{0},{1},{2}", ex.Message, Environment.NewLine, ex.StackTrace));
        }

        /// <summary>
        /// Creates an error logentry with the message
        /// </summary>
        public static void LogException(string message)
        {
            Logger.Error(area + ": " + message);
        }

        /// <summary>
        /// Creates a logentry with serialized objectcontent
        /// </summary>
        public static void LogObject<T>(string message, T obj)
        {
            Logger.Verbose(area + ": " + message + " -> " + JsonConvert.SerializeObject(obj, Formatting.Indented,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }

        /// <summary>
        /// Creates a logentry with serialized objectcontent
        /// </summary>
        public static void LogObject<T>(T obj)
        {
            Logger.Verbose(area + ": " + JsonConvert.SerializeObject(obj, Formatting.Indented,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }
    }
}
