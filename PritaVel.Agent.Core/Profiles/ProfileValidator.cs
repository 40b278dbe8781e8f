/*
 * Checks profile documents and single profiles against fixed limits and formats, collecting every
 * problem as a readable message rather than stopping at the first. ValidateDocument checks the
 * schema version, profile count and duplicate profile ids, then runs ValidateProfile on each
 * profile. ValidateProfile covers ids, names, grid size, page count, button placement, labels,
 * icons and colours. It passes action checks to the given ActionValidator when there is one. An
 * empty list means the input passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PritaVel.Agent.Core.Actions;

namespace PritaVel.Agent.Core.Profiles
{
    /// <summary>
    /// Structural validation for profiles. Malformed files, ids that would escape paths, and
    /// out-of-range geometry must never reach the UI or the pad as trusted data.
    /// </summary>
    public static partial class ProfileValidator
    {
        /// <summary>
        /// All limits are inclusive: 20 profiles, 30 pages, 32-character labels, 40-character
        /// profile and page names, and grids up to 8 cells on each side.
        /// </summary>
        public const int MaxProfiles = 20;
        public const int MaxPagesPerProfile = 30;
        public const int MaxLabelLength = 32;
        public const int MaxProfileNameLength = 40;
        public const int MaxGridSide = 8;

        /// <summary>Ids are generated 'p_…' / 'pg_…' / 'b_…'; the whole alphabet stays path-safe.</summary>
        [GeneratedRegex("^[A-Za-z0-9_-]{1,64}\\z")]
        private static partial Regex IdPattern();

        /// <summary>Only #RRGGBB and #AARRGGBB are accepted.</summary>
        [GeneratedRegex("^#([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})\\z")]
        private static partial Regex ColorPattern();

        /// <summary>SHA-256, lowercase hex.</summary>
        [GeneratedRegex("^[0-9a-f]{64}\\z")]
        private static partial Regex HashPattern();

        /// <summary>
        /// Ordinal, case-sensitive sets, so 'Top' or 'Portrait' is rejected.
        /// </summary>
        private static readonly HashSet<string> s_labelPositions = new(StringComparer.Ordinal) { "top", "bottom", "hidden" };
        private static readonly HashSet<string> s_orientations = new(StringComparer.Ordinal) { "portrait", "landscape", "auto" };
        private static readonly HashSet<string> s_iconTypes = new(StringComparer.Ordinal) { "app", "symbol", "image", "text" };

        public static List<string> ValidateDocument(ProfilesDocument doc, ActionValidator actions)
        {
            // Errors accumulate with no early return, so one call reports every problem across all
            // profiles.
            var errors = new List<string>();
            if (doc.SchemaVersion != 1)
            {
                errors.Add($"schemaVersion {doc.SchemaVersion} is not supported");
            }
            if (doc.Profiles.Count > MaxProfiles)
            {
                errors.Add($"at most {MaxProfiles} profiles are allowed");
            }

            // Ids are compared ordinally, so 'p_a' and 'P_a' are distinct; each repeat after the
            // first adds one message.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var profile in doc.Profiles)
            {
                if (!seen.Add(profile.Id))
                {
                    errors.Add($"duplicate profile id '{profile.Id}'");
                }
                errors.AddRange(ValidateProfile(profile, actions));
            }
            return errors;
        }

        public static List<string> ValidateProfile(Profile profile, ActionValidator actions)
        {
            var errors = new List<string>();
            // Every message starts with this prefix, and the store compares messages from before
            // and after an edit as exact strings.
            var prefix = $"profile '{profile.Id}'";

            if (!IdPattern().IsMatch(profile.Id)) errors.Add($"{prefix}: invalid id");
            if (string.IsNullOrWhiteSpace(profile.Name) || profile.Name.Length > MaxProfileNameLength)
                errors.Add($"{prefix}: name must be 1–{MaxProfileNameLength} characters");

            // Everything below indexes the grid, so a missing or out-of-range grid stops here.
            if (profile.Grid is null ||
                profile.Grid.Cols is < 1 or > MaxGridSide ||
                profile.Grid.Rows is < 1 or > MaxGridSide)
            {
                // For example, a 9×3 grid gives this one message, and page and button checks are
                // skipped.
                errors.Add($"{prefix}: grid must be between 1×1 and {MaxGridSide}×{MaxGridSide}");
                return errors;
            }

            if (profile.Orientation is not null && !s_orientations.Contains(profile.Orientation))
                errors.Add($"{prefix}: unknown orientation '{profile.Orientation}'");
            // Zero pages fails as well as 31.
            if (profile.Pages.Count is > MaxPagesPerProfile or 0)
                errors.Add($"{prefix}: must have 1–{MaxPagesPerProfile} pages");

            var pageIds = new HashSet<string>(StringComparer.Ordinal);
            // Button ids must be unique across the whole profile, while occupied cells are tracked
            // per page.
            var buttonIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (var page in profile.Pages)
            {
                var pagePrefix = $"{prefix} page '{page.Id}'";
                if (!IdPattern().IsMatch(page.Id)) errors.Add($"{pagePrefix}: invalid id");
                if (!pageIds.Add(page.Id)) errors.Add($"{pagePrefix}: duplicate page id");
                if (page.Name.Length > MaxProfileNameLength) errors.Add($"{pagePrefix}: name too long");

                var cells = new HashSet<(int, int)>();
                foreach (var button in page.Buttons)
                {
                    var buttonPrefix = $"{pagePrefix} button '{button.Id}'";
                    if (!IdPattern().IsMatch(button.Id)) errors.Add($"{buttonPrefix}: invalid id");
                    if (!buttonIds.Add(button.Id)) errors.Add($"{buttonPrefix}: duplicate button id");

                    // Positions are zero-based: in a 5×3 grid, columns 0–4 and rows 0–2 are valid,
                    // so (5,0) is outside.
                    if (button.Pos.Col < 0 || button.Pos.Row < 0 ||
                        button.Pos.Col >= profile.Grid.Cols || button.Pos.Row >= profile.Grid.Rows)
                        errors.Add($"{buttonPrefix}: position ({button.Pos.Col},{button.Pos.Row}) is outside the {profile.Grid.Cols}×{profile.Grid.Rows} grid");
                    else if (!cells.Add((button.Pos.Col, button.Pos.Row)))
                        errors.Add($"{buttonPrefix}: another button already uses ({button.Pos.Col},{button.Pos.Row})");

                    // A null label passes, because the lifted comparison with null is false.
                    if (button.Label?.Length > MaxLabelLength) errors.Add($"{buttonPrefix}: label longer than {MaxLabelLength}");
                    if (button.LabelPosition is not null && !s_labelPositions.Contains(button.LabelPosition))
                        errors.Add($"{buttonPrefix}: unknown labelPosition");

                    var icon = button.Icon;
                    if (icon is not null)
                    {
                        if (!s_iconTypes.Contains(icon.Type)) errors.Add($"{buttonPrefix}: unknown icon type");
                        if (icon.Hash is not null && !HashPattern().IsMatch(icon.Hash))
                            errors.Add($"{buttonPrefix}: icon hash is not a SHA-256 hex string");
                    }

                    // Background and tint are optional; only a value that is present must match
                    // the colour pattern.
                    if (button.Style?.Bg is { } bg && !ColorPattern().IsMatch(bg)) errors.Add($"{buttonPrefix}: bg must be #RRGGBB or #AARRGGBB");
                    if (button.Style?.Tint is { } tint && !ColorPattern().IsMatch(tint)) errors.Add($"{buttonPrefix}: tint must be #RRGGBB or #AARRGGBB");

                    // Actions are checked only when a validator is given; the store's load path
                    // passes null.
                    if (button.Action is { } action && actions is not null)
                    {
                        errors.AddRange(actions.Validate(action).Select(e => $"{buttonPrefix}: {e}"));
                    }
                }
            }
            return errors;
        }
    }
}
