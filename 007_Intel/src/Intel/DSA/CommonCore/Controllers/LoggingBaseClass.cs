/*
 * Writes "Start" and "End" information entries through Global.Logging, tagged with a type and the
 * caller's member name, which CallerMemberName fills in at compile time. The static overloads take
 * the type explicitly. The protected instance overloads pass GetType(), so a derived class logs
 * its own runtime type. The object overloads log an empty string for null and otherwise the
 * value's ToString().
 */
using Intel.DSA.CommonCore.Controllers;
using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Controllers
{
    public class LoggingBaseClass
    {
        public static void TraceMethodStart(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            // Skips logging when no logger is set or the logger reports itself inactive.
            if (Global.Logging != null && Global.Logging.IsActive)
            {
                Global.Logging.TraceInformation("Start", data, type, callingMemberName);
            }
        }

        protected void TraceMethodStart(string data = "", [CallerMemberName] string callingMemberName = "")
        {
            TraceMethodStart(GetType(), data, callingMemberName);
        }

        public static void TraceMethodEnd(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            if (Global.Logging != null && Global.Logging.IsActive)
            {
                Global.Logging.TraceInformation("End", data, type, callingMemberName);
            }
        }
        public static void TraceMethodEnd(Type type, object data, [CallerMemberName] string callingMemberName = "")
        {
            // A string argument binds to the string overload, so any other object, or null, comes
            // here.
            TraceMethodEnd(type, data == null ? string.Empty : data.ToString(), callingMemberName);
        }


        protected void TraceMethodEnd(string data = "", [CallerMemberName] string callingMemberName = "")
        {
            TraceMethodEnd(GetType(), data, callingMemberName);
        }

        protected void TraceMethodEnd(object data, [CallerMemberName] string callingMemberName = "")
        {
            TraceMethodEnd(GetType(), data == null ? string.Empty : data.ToString(), callingMemberName);
        }
    }
}
