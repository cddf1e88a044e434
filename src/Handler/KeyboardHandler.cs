using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CefSharp;

namespace ELLANO.JST.Client.Handler
{
    public class KeyboardHandler : IKeyboardHandler
    {
        private class HotKey
        {
            public JstForm Form;
            public Action Action;
            public int KeyCode;
            public CefEventFlags Modifiers;
        }

        private static readonly List<HotKey> hotKeys = new List<HotKey>();
        private readonly JstForm form;

        public KeyboardHandler(JstForm form)
        {
            this.form = form;
        }

        /// <summary>
        /// 注册热键：在浏览器中按下key且修饰键恰好为ctrl、alt、shift时，在窗体的UI线程上执行action
        /// </summary>
        public static void AddHotKey(JstForm form, Action action, Keys key, bool ctrl, bool alt, bool shift)
        {
            hotKeys.Add(new HotKey
            {
                Form = form,
                Action = action,
                KeyCode = (int)key,
                Modifiers = (ctrl ? CefEventFlags.ControlDown : 0) | (alt ? CefEventFlags.AltDown : 0) | (shift ? CefEventFlags.ShiftDown : 0)
            });
        }

        public bool OnPreKeyEvent(IWebBrowser browser, int windowsKeyCode, CefEventFlags modifiers)
        {
            var hotKey = hotKeys.FirstOrDefault(h => h.Form == form && h.KeyCode == windowsKeyCode && h.Modifiers == modifiers);
            if (hotKey == null) return false;
            form.Invoke(hotKey.Action);
            return true;
        }
    }
}
