using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;

namespace KeyboardLayouts;

/// <summary>
/// The layouts of the X display's core keyboard (XKB): the list is the layout names of the root
/// window's <c>_XKB_RULES_NAMES</c> (as <c>setxkbmap -query</c> shows them), the current layout is
/// the keyboard's locked group, and switching locks another group. The names to show come from
/// the XKB rules' list (<c>/usr/share/X11/xkb/rules/&lt;rules&gt;.lst</c>). Each call opens its own
/// connection to the display, so the worker can be used from any thread.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class LinuxKeyboardLayoutsWorker : IKeyboardLayoutsWorker
{
    private const string RulesFolder = "/usr/share/X11/xkb/rules";
    private const uint XkbUseCoreKbd = 0x0100;
    private const int Success = 0;
    private const nuint XA_STRING = 31;

    private static readonly ConcurrentDictionary<string, LayoutNames> NamesByRules = new();

    private readonly string? _displayName;

    public LinuxKeyboardLayoutsWorker()
        : this(null)
    {
    }

    /// <param name="displayName">The X display, such as <c>:0</c>; null for the one in <c>DISPLAY</c>.</param>
    public LinuxKeyboardLayoutsWorker(string? displayName)
    {
        _displayName = displayName;
    }

    public IReadOnlyList<KeyboardLayout> GetLayouts() => WithDisplay(ReadLayouts) ?? [];

    public KeyboardLayout? GetCurrentLayout()
        => WithDisplay(display =>
        {
            var layouts = ReadLayouts(display);
            return XkbGetState(display, XkbUseCoreKbd, out var state) == Success && state.Group < layouts.Count
                ? layouts[state.Group]
                : null;
        });

    public bool TrySetCurrentLayout(KeyboardLayout layout)
    {
        ArgumentNullException.ThrowIfNull(layout);
        return WithDisplay(display =>
        {
            var group = ReadLayouts(display).ToList().FindIndex(l => l.Id == layout.Id);
            if (group < 0 || XkbLockGroup(display, XkbUseCoreKbd, (uint)group) == 0)
            {
                return false;
            }

            XSync(display, 0);
            return true;
        });
    }

    /// <summary>The result of the action on a new connection; the default when the display can't be opened or Xlib can't be loaded.</summary>
    private T? WithDisplay<T>(Func<SafeDisplayHandle, T> action)
    {
        SafeDisplayHandle display;
        try
        {
            display = XLib.XOpenDisplay(_displayName);
        }
        catch (Exception e) when (e is InvalidOperationException or DllNotFoundException or EntryPointNotFoundException)
        {
            return default;
        }

        using (display)
        {
            return action(display);
        }
    }

    private static IReadOnlyList<KeyboardLayout> ReadLayouts(SafeDisplayHandle display)
    {
        // rules, model, layouts, variants, options; the layouts and variants are comma lists that
        // go together by position.
        var names = ReadRulesNames(display);
        if (names.Length < 3 || string.IsNullOrEmpty(names[2]))
        {
            return [];
        }

        var layouts = names[2].Split(',');
        var variants = names.Length > 3 ? names[3].Split(',') : [];
        var layoutNames = NamesByRules.GetOrAdd(string.IsNullOrEmpty(names[0]) ? "evdev" : names[0], LayoutNames.Read);
        return layouts.Select((layout, i) =>
        {
            var variant = i < variants.Length ? variants[i] : "";
            var id = variant.Length == 0 ? layout : $"{layout}({variant})";
            return new KeyboardLayout(id, layoutNames.Find(layout, variant) ?? id);
        }).ToList();
    }

    private static string[] ReadRulesNames(SafeDisplayHandle display)
    {
        var property = XInternAtom(display, "_XKB_RULES_NAMES", 1);
        if (property == 0)
        {
            return [];
        }

        var root = XLib.XDefaultRootWindow(display).Value.Value;
        if (XGetWindowProperty(display, root, property, 0, 1024, 0, XA_STRING, out _, out var format, out var count, out _, out var data) != Success
            || data == 0)
        {
            return [];
        }

        try
        {
            return format == 8 ? Marshal.PtrToStringUTF8(data, (int)count).Split('\0') : [];
        }
        finally
        {
            XFree(data);
        }
    }

    [DllImport("libX11.so.6")]
    private static extern int XkbGetState(SafeDisplayHandle display, uint deviceSpec, out XkbStateRec state);

    [DllImport("libX11.so.6")]
    private static extern int XkbLockGroup(SafeDisplayHandle display, uint deviceSpec, uint group);

    [DllImport("libX11.so.6")]
    private static extern int XSync(SafeDisplayHandle display, int discard);

    [DllImport("libX11.so.6")]
    private static extern nuint XInternAtom(SafeDisplayHandle display, [MarshalAs(UnmanagedType.LPUTF8Str)] string atomName, int onlyIfExists);

    [DllImport("libX11.so.6")]
    private static extern int XGetWindowProperty(SafeDisplayHandle display, nuint window, nuint property, nint longOffset, nint longLength,
        int delete, nuint requestedType, out nuint actualType, out int actualFormat, out nuint itemCount, out nuint bytesAfter, out nint data);

    [DllImport("libX11.so.6")]
    private static extern int XFree(nint data);

    /// <summary>XKB's <c>XkbStateRec</c>.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XkbStateRec
    {
        public byte Group;
        public byte LockedGroup;
        public short BaseGroup;
        public short LatchedGroup;
        public byte Mods;
        public byte BaseMods;
        public byte LatchedMods;
        public byte LockedMods;
        public byte CompatState;
        public byte GrabMods;
        public byte CompatGrabMods;
        public byte LookupMods;
        public byte CompatLookupMods;
        public ushort PtrButtons;
    }

    /// <summary>The names of the layouts and variants in an XKB rules list (<c>! layout</c> and <c>! variant</c> sections).</summary>
    private sealed class LayoutNames
    {
        private readonly Dictionary<string, string> _layouts = new(StringComparer.Ordinal);
        private readonly Dictionary<(string Layout, string Variant), string> _variants = new();

        public static LayoutNames Read(string rules)
        {
            var names = new LayoutNames();
            var path = Path.Combine(RulesFolder, Path.GetFileName(rules) + ".lst");
            if (!File.Exists(path))
            {
                return names;
            }

            var section = "";
            foreach (var line in File.ReadLines(path))
            {
                if (line.StartsWith('!'))
                {
                    section = line.TrimStart('!').Trim();
                    continue;
                }

                // "  us              English (US)" and "  intl            us: English (US, intl., with dead keys)"
                var trimmed = line.Trim();
                var split = trimmed.IndexOfAny([' ', '\t']);
                if (split < 0)
                {
                    continue;
                }

                var key = trimmed[..split];
                var text = trimmed[split..].Trim();
                if (section == "layout")
                {
                    names._layouts.TryAdd(key, text);
                }
                else if (section == "variant" && text.IndexOf(": ", StringComparison.Ordinal) is var colon and > 0)
                {
                    names._variants.TryAdd((text[..colon], key), text[(colon + 2)..]);
                }
            }

            return names;
        }

        public string? Find(string layout, string variant)
            => variant.Length > 0 && _variants.TryGetValue((layout, variant), out var name)
                ? name
                : _layouts.GetValueOrDefault(layout);
    }
}
