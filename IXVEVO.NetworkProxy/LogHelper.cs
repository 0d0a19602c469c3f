using System;
using log4net;

namespace IXVEVO.NetworkProxy
{
    /// <summary>
    /// Hands out the log4net logger of a type; the host program configures where it writes.
    /// </summary>
    public static class LogHelper
    {
        public static ILog GetLogger(Type type) => LogManager.GetLogger(type);
    }
}
