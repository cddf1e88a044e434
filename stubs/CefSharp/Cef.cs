// Stand-in for CefSharp's core (the Chromium Embedded Framework), which no registry here serves and
// which does not run on Mono: only the members that the client calls or implements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly CookieManager cookieManager = new CookieManager();
        private static CefSettings settings;

        public static void Initialize(CefSettings cefSettings)
        {
            settings = cefSettings;
        }

        public static void Shutdown()
        {
            settings = null;
        }

        public static CookieManager GetGlobalCookieManager()
        {
            return cookieManager;
        }

        /// <summary>With a verbose log, each load adds a line to debug.log, CEF's own log file.</summary>
        internal static void Log(string message)
        {
            if (settings != null && settings.LogSeverity == LogSeverity.Verbose)
                File.AppendAllText("debug.log", string.Format("[{0:O}:VERBOSE] {1}\n", DateTime.Now, message));
        }
    }

    public enum LogSeverity { Default, Verbose, Disable }

    public class CefSettings
    {
        public LogSeverity LogSeverity { get; set; }
    }

    /// <summary>Holds the cookies that loaded pages set.</summary>
    public class CookieManager
    {
        internal readonly CookieContainer Jar = new CookieContainer();
        internal readonly HashSet<Uri> Loaded = new HashSet<Uri>();

        public void VisitAllCookies(ICookieVisitor visitor)
        {
            var all = new CookieCollection();
            lock (Loaded)
                foreach (var uri in Loaded) all.Add(Jar.GetCookies(uri));
            Visit(all.Cast<Cookie>(), visitor);
        }

        public void VisitUrlCookies(string url, bool includeHttpOnly, ICookieVisitor visitor)
        {
            Visit(Jar.GetCookies(new Uri(url)).Cast<Cookie>().Where(c => includeHttpOnly || !c.HttpOnly), visitor);
        }

        private static void Visit(IEnumerable<Cookie> cookies, ICookieVisitor visitor)
        {
            foreach (var cookie in cookies)
                if (!visitor.Visit(cookie)) return;
        }
    }
}
