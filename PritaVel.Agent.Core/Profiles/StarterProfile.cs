/*
 * Builds the document used on first run or when no saved copy can be read. It holds one 5×3
 * landscape profile with a single page of fifteen buttons, set as both default and active. Every
 * button is made by Btn, which gives it a symbol icon, a bottom label and a background colour. The
 * layout therefore meets the validator's id, colour, label and position rules.
 */
namespace PritaVel.Agent.Core.Profiles
{
    /// <summary>
    /// The layout a fresh PritaVel install shows: a useful 5×3 deck with the launcher shortcuts,
    /// a media remote, and basic system controls.
    /// </summary>
    public static class StarterProfile
    {
        public static ProfilesDocument CreateDocument()
        {
            // Ids follow the p_/pg_/b_ scheme, and the positions fill all fifteen cells exactly
            // once: columns 0–4 across rows 0–2.
            var profile = new Profile
            {
                Id = "p_main",
                Name = "Main",
                Grid = new GridSize(5, 3),
                Orientation = "landscape",
                AppBindings = [],
                Pages =
                [
                    new Page
                    {
                        Id = "pg_home",
                        Name = "Home",
                        Buttons =
                        [
                            Btn("b_explorer", 0, 0, "Files",      "folder_open",        "#2B4C7E", new ActionDefinition { Type = "launch", Target = new AppTarget { Kind = "win32", Path = @"C:\Windows\explorer.exe" } }),
                            Btn("b_browser",  1, 0, "Browser",    "public",             "#1F5F5B", new ActionDefinition { Type = "openUrl", Url = "https://www.google.com" }),
                            Btn("b_calc",     2, 0, "Calculator", "calculate",          "#4A3B6B", new ActionDefinition { Type = "launch", Target = new AppTarget { Kind = "uwp", Aumid = "Microsoft.WindowsCalculator_8wekyb3d8bbwe!App" } }),
                            Btn("b_taskmgr",  3, 0, "Task Mgr",   "monitoring",         "#5B3A29", new ActionDefinition { Type = "hotkey", Keys = ["CTRL", "SHIFT", "ESC"] }),
                            Btn("b_snip",     4, 0, "Snip",       "screenshot_region",  "#3D3D3D", new ActionDefinition { Type = "system", Command = "screenshot" }),

                            Btn("b_prev",     0, 1, "Previous",   "skip_previous",      "#1E1E2E", new ActionDefinition { Type = "media",  Command = "previous" }),
                            Btn("b_play",     1, 1, "Play/Pause", "play_pause",         "#1E1E2E", new ActionDefinition { Type = "media",  Command = "playPause" }),
                            Btn("b_next",     2, 1, "Next",       "skip_next",          "#1E1E2E", new ActionDefinition { Type = "media",  Command = "next" }),
                            Btn("b_desktop",  3, 1, "Desktop",    "desktop_windows",    "#3D3D3D", new ActionDefinition { Type = "system", Command = "showDesktop" }),
                            Btn("b_lock",     4, 1, "Lock",       "lock",               "#6B2B2B", new ActionDefinition { Type = "system", Command = "lock" }),

                            Btn("b_voldown",  0, 2, "Vol −",      "volume_down",        "#1E1E2E", new ActionDefinition { Type = "volume", Command = "down", Step = 5 }),
                            Btn("b_mute",     1, 2, "Mute",       "volume_off",         "#1E1E2E", new ActionDefinition { Type = "volume", Command = "mute" }),
                            Btn("b_volup",    2, 2, "Vol +",      "volume_up",          "#1E1E2E", new ActionDefinition { Type = "volume", Command = "up", Step = 5 }),
                            Btn("b_copy",     3, 2, "Copy",       "content_copy",       "#2E3B2E", new ActionDefinition { Type = "hotkey", Keys = ["CTRL", "C"] }),
                            Btn("b_paste",    4, 2, "Paste",      "content_paste",      "#2E3B2E", new ActionDefinition { Type = "hotkey", Keys = ["CTRL", "V"] }),
                        ],
                    },
                ],
            };

            // Revision starts at 1, so the first successful edit saves revision 2, and the backup
            // of this layout made then is tagged r1.
            return new ProfilesDocument
            {
                Revision = 1,
                DefaultProfileId = profile.Id,
                ActiveProfileId = profile.Id,
                Profiles = [profile],
            };
        }

        /// <summary>
        /// Shared defaults keep every button alike; only the id, cell, text, symbol name, colour
        /// and action vary.
        /// </summary>
        private static DeckButton Btn(string id, int col, int row, string label, string symbol, string bg, ActionDefinition action)
        {
            return new DeckButton
            {
                Id = id,
                Pos = new GridPos(col, row),
                Label = label,
                LabelPosition = "bottom",
                Icon = new IconRef { Type = "symbol", Name = symbol },
                Style = new ButtonStyle { Bg = bg },
                Action = action,
            };
        }
    }
}
