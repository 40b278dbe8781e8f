/*
 * Builds once, at type initialization, a frozen case-insensitive table from key names to a
 * virtual-key code, an extended flag and a modifier flag, and exposes lookup and the name list.
 * Aliases share one spec, and because entries are written by indexer, a later name overwrites an
 * earlier one.
 */
using System.Collections.Frozen;

namespace PritaVel.Agent.Core.Actions;

/// <summary>Virtual-key metadata for <c>SendInput</c>.</summary>
public readonly record struct KeySpec(ushort VirtualKey, bool Extended, bool IsModifier);

/// <summary>Frozen, case-insensitive allowlist of key names for hotkeys.</summary>
public static class KeyMap
{
    public static IEnumerable<string> Names => s_keys.Keys;

    /// <summary>
    /// Lookup ignores case, so "ctrl", "Ctrl" and "CTRL" all resolve to the same spec; any unlisted
    /// name returns false.
    /// </summary>
    public static bool TryGet(string name, out KeySpec spec) => s_keys.TryGetValue(name, out spec);

    private static FrozenDictionary<string, KeySpec> Build()
    {
        var d = new Dictionary<string, KeySpec>(StringComparer.OrdinalIgnoreCase);
        // Add registers non-modifier keys and Mod registers modifier keys; both map every alias in
        // the array to one spec.
        void Add(ushort vk, bool ext, string[] names) { foreach (var n in names) d[n] = new KeySpec(vk, ext, false); }
        void Mod(ushort vk, bool ext, string[] names) { foreach (var n in names) d[n] = new KeySpec(vk, ext, true); }

        // Modifiers — generic aliases first, right-hand variants as explicit extras.
        Mod(0x11, false, ["CTRL", "CONTROL"]);
        Mod(0x10, false, ["SHIFT"]);
        Mod(0x12, false, ["ALT"]);
        Mod(0x5B, ext: true, ["WIN", "META", "SUPER"]);
        Mod(0xA3, ext: true, ["RCTRL"]);
        Mod(0xA1, false, ["RSHIFT"]);
        Mod(0xA5, ext: true, ["RALT", "ALTGR"]);

        // Letters and digits use their own character code as the virtual key, so "A" maps to 0x41
        // and "7" maps to 0x37.
        for (char c = 'A'; c <= 'Z'; c++) Add(c, false, [c.ToString()]);
        for (char c = '0'; c <= '9'; c++) Add(c, false, [c.ToString()]);
        // Function keys run consecutively from 0x70, so F1 is 0x70 and F24 is 0x87; numpad digits
        // likewise run from 0x60 to 0x69.
        for (var f = 1; f <= 24; f++) Add((ushort)(0x70 + f - 1), false, [$"F{f}"]);
        for (var n = 0; n <= 9; n++) Add((ushort)(0x60 + n), false, [$"NUMPAD{n}"]);

        Add(0x0D, false, ["ENTER", "RETURN"]);
        Add(0x1B, false, ["ESC", "ESCAPE"]);
        Add(0x09, false, ["TAB"]);
        Add(0x20, false, ["SPACE"]);
        Add(0x08, false, ["BACKSPACE"]);
        Add(0x2E, ext: true, ["DELETE", "DEL"]);
        Add(0x2D, ext: true, ["INSERT", "INS"]);
        Add(0x24, ext: true, ["HOME"]);
        Add(0x23, ext: true, ["END"]);
        Add(0x21, ext: true, ["PAGEUP", "PGUP"]);
        Add(0x22, ext: true, ["PAGEDOWN", "PGDN"]);
        Add(0x26, ext: true, ["UP"]);
        Add(0x28, ext: true, ["DOWN"]);
        Add(0x25, ext: true, ["LEFT"]);
        Add(0x27, ext: true, ["RIGHT"]);
        Add(0x2C, ext: true, ["PRINTSCREEN", "PRTSC"]);
        Add(0x13, false, ["PAUSE"]);
        Add(0x14, false, ["CAPSLOCK"]);
        Add(0x90, ext: true, ["NUMLOCK"]);
        Add(0x91, false, ["SCROLLLOCK"]);
        Add(0x5D, ext: true, ["APPS", "MENU"]);

        Add(0x6A, false, ["MULTIPLY"]);
        Add(0x6B, false, ["ADD"]);
        Add(0x6D, false, ["SUBTRACT"]);
        Add(0x6E, false, ["DECIMAL"]);
        Add(0x6F, ext: true, ["DIVIDE"]);

        Add(0xBA, false, ["SEMICOLON"]);
        Add(0xBB, false, ["EQUALS", "PLUS"]);
        Add(0xBC, false, ["COMMA"]);
        Add(0xBD, false, ["MINUS"]);
        Add(0xBE, false, ["PERIOD"]);
        Add(0xBF, false, ["SLASH"]);
        Add(0xC0, false, ["BACKTICK", "GRAVE"]);
        Add(0xDB, false, ["LBRACKET"]);
        Add(0xDC, false, ["BACKSLASH"]);
        Add(0xDD, false, ["RBRACKET"]);
        Add(0xDE, false, ["QUOTE"]);

        Add(0xB3, ext: true, ["MEDIA_PLAY_PAUSE"]);
        Add(0xB0, ext: true, ["MEDIA_NEXT"]);
        Add(0xB1, ext: true, ["MEDIA_PREV"]);
        Add(0xB2, ext: true, ["MEDIA_STOP"]);
        Add(0xAF, ext: true, ["VOLUME_UP"]);
        Add(0xAE, ext: true, ["VOLUME_DOWN"]);
        Add(0xAD, ext: true, ["VOLUME_MUTE"]);

        // The frozen copy is given the comparer again so that lookups stay case-insensitive.
        return d.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Declared after Build, but static initialization runs Build before any member reads the
    /// table.
    /// </summary>
    private static readonly FrozenDictionary<string, KeySpec> s_keys = Build();
}
