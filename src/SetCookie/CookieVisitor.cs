using System.Collections.Generic;
using System.Net;
using CefSharp;

namespace ELLANO.JST.Client.SetCookie
{
    public class CookieVisitor : ICookieVisitor
    {
        /// <summary>
        /// 访问到的Cookie：名称 -> 值，同名的后者替换前者
        /// </summary>
        public readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();

        public bool Visit(Cookie cookie)
        {
            Cookies[cookie.Name] = cookie.Value;
            return true;
        }
    }
}
