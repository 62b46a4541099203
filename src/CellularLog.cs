/*
 * Filters caller-tagged messages against a bit mask of categories and writes the matching ones to
 * NLog at Info level.
 */
using NLog;
using System;
using System.Runtime.CompilerServices;
namespace RenbeLia {
    public static class CellularLog {
        [Flags]
        public enum LoglevelEnum {
            None = 0,
            INFO = 1,
            SIGNAL = 2,
            QMI_DEBUG = 4,
            UIM_DEBUG = 8,
            SERIAL = 16,
            IP_DEBUG = 32,
            CELLULAR_DEBUG = 64,
            DEBUG = 128,
        }
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private static LoglevelEnum loglevel = LoglevelEnum.INFO;
        public static void Log(LoglevelEnum _loglevel, string message,
                                  [CallerLineNumber] int lineNumber = 0,
                                  [CallerMemberName] string caller = null) {
            // HasFlag needs every bit of the argument set in the mask, so with the mask at INFO,
            // INFO passes, SIGNAL or INFO|SIGNAL is dropped, and None always passes.
            if (loglevel.HasFlag(_loglevel)) {
                logger.Info(caller + "(" + lineNumber.ToString() + ") : " + message);
            }
        }
    }
}
