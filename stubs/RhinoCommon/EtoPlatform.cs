// Stands in for the host's Eto platform (the host supplies Eto's platform; none is served here).
// Headless: every Eto handler interface gets a DispatchProxy that keeps what is set and answers
// defaults. A caller drives a control through Eto's callbacks, e.g.
// ((Control.ICallback)((ICallbackSource)control).Callback).OnMouseDown(control, args).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto;
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI
{
    /// <summary>Headless Eto platform: `new Application(new HeadlessPlatform())`.</summary>
    public class HeadlessPlatform : Platform
    {
        public HeadlessPlatform()
        {
            foreach (var type in typeof(Platform).Assembly.GetTypes())
                if (type.IsInterface && type.IsNestedPublic && (type.Name == "IHandler" || typeof(Widget.IHandler).IsAssignableFrom(type)))
                    Add(type, (Func<object>)typeof(HeadlessPlatform).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(type).Invoke(null, null));
        }

        // A Func<T> per handler type, as Platform.Find<T> casts the factory to Func<T>.
        private static Func<T> Factory<T>() where T : class => () => DispatchProxy.Create<T, HandlerProxy>();

        public override string ID => "headless";
    }

    /// <summary>
    /// One handler: property setters store (and raise the widget's On{Name}Changed callback when
    /// the value changes), getters return what was stored or a default, Width and Height follow
    /// Size, Create stores its arguments as properties, Invoke and AsyncInvoke run the action,
    /// Show shows, Close raises Closing and Closed and hides, other calls answer defaults.
    /// </summary>
    internal class HandlerProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private Widget Widget => _values.TryGetValue("Widget", out var w) ? w as Widget : null;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            var parameters = method.GetParameters();
            if (name.StartsWith("set_") && args.Length == 1) { Set(name.Substring(4), parameters[0].ParameterType, args[0]); return null; }
            if (name.StartsWith("get_") && args.Length == 0) return Get(name.Substring(4), method.ReturnType);
            switch (name)
            {
                case "Create":
                    for (int i = 0; i < args.Length; i++)
                        if (args[i] != null) Set(char.ToUpperInvariant(parameters[i].Name[0]) + parameters[i].Name.Substring(1), parameters[i].ParameterType, args[i]);
                    break;
                case "Invoke":
                case "AsyncInvoke":
                    (args[0] as Action)?.Invoke();
                    break;
                case "Show":
                    Set("Visible", typeof(bool), true);
                    break;
                case "Close":
                    if (Raise("OnClosing") is System.ComponentModel.CancelEventArgs c && c.Cancel) break;
                    Set("Visible", typeof(bool), false);
                    Raise("OnClosed");
                    break;
                case "MeasureString":
                    float size = args.OfType<Font>().FirstOrDefault()?.Size ?? (float)Get("Size", typeof(float));
                    if (size <= 0) size = 12;
                    return new SizeF((args[args.Length - 1] as string ?? "").Length * size * 0.6f, size * 1.3f);
            }
            return Default(name, method.ReturnType);
        }

        private object Get(string name, Type type)
        {
            if ((name == "Width" || name == "Height") && type == typeof(int))
            {
                var s = (Size)Get("Size", typeof(Size));
                return name == "Width" ? s.Width : s.Height;
            }
            if (_values.TryGetValue(name, out var v) && (v == null ? !type.IsValueType : type.IsInstanceOfType(v))) return v;
            return Default(name, type);
        }

        private void Set(string name, Type type, object value)
        {
            if ((name == "Width" || name == "Height") && value is int n)
            {
                var s = (Size)Get("Size", typeof(Size));
                (name, type, value) = ("Size", typeof(Size), name == "Width" ? new Size(n, s.Height) : new Size(s.Width, n));
            }
            object old = Get(name, type);
            _values[name] = value;
            if (!Equals(old, value) && name != "Widget") Raise("On" + name + "Changed");
        }

        /// <summary>Calls the widget's callback method `method(widget, args)`; returns the args.</summary>
        private object Raise(string method)
        {
            var widget = Widget;
            var callback = (widget as ICallbackSource)?.Callback;
            var m = callback?.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 2);
            if (m == null) return null;
            var e = Activator.CreateInstance(m.GetParameters()[1].ParameterType);
            m.Invoke(callback, BindingFlags.DoNotWrapExceptions, null, new[] { widget, e }, null);
            return e;
        }

        private object Default(string name, Type type)
        {
            if (type == typeof(void)) return null;
            if (type == typeof(bool) && (name == "Enabled" || name == "RecurseToChildren" || name == "Visible" && !(Widget is Window))) return true;
            if (type == typeof(int) && name == "SelectedIndex") return -1;
            if (type == typeof(string)) return "";
            if (type == typeof(Font)) return SystemFonts.Default();
            if (name == "VisualControls") return (Widget as Container)?.Controls ?? Enumerable.Empty<Control>();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return Array.CreateInstance(type.GetGenericArguments()[0], 0);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
