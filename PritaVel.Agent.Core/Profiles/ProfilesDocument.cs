/*
 * The button layouts as profiles.json holds them and the phone receives them: a document of
 * profiles, each a grid of pages of buttons, each button with an optional action. Every member is
 * a plain settable property, so CoreJson can read and write the whole tree.
 */
using System.Text.Json;

namespace PritaVel.Agent.Core.Profiles;

/// <summary>Root of profiles.json: every profile, which one is active and default, and the revision.</summary>
public sealed class ProfilesDocument
{
    public int SchemaVersion { get; set; } = 1;
    public long Revision { get; set; }
    public string? DefaultProfileId { get; set; }
    public string? ActiveProfileId { get; set; }
    public List<Profile> Profiles { get; set; } = [];
}

/// <summary>One deck layout: a grid and its pages.</summary>
public sealed class Profile
{
    public required string Id { get; set; }
    public required string Name { get; set; }
    public GridSize? Grid { get; set; }
    public string? Orientation { get; set; }
    /// <summary>Kept as the phone sent them; the Agent only stores them.</summary>
    public List<JsonElement>? AppBindings { get; set; }
    public List<Page> Pages { get; set; } = [];
}

public sealed class Page
{
    public required string Id { get; set; }
    public string Name { get; set; } = "";
    public List<DeckButton> Buttons { get; set; } = [];
}

public sealed class DeckButton
{
    public required string Id { get; set; }
    public required GridPos Pos { get; set; }
    public string? Label { get; set; }
    public string? LabelPosition { get; set; }
    public IconRef? Icon { get; set; }
    public ButtonStyle? Style { get; set; }
    public ActionDefinition? Action { get; set; }
}

/// <summary>Zero-based cell of a button.</summary>
public sealed record GridPos(int Col, int Row);

public sealed record GridSize(int Cols, int Rows);

public sealed class ButtonStyle
{
    public string? Bg { get; set; }
    public string? Tint { get; set; }
}

public sealed class IconRef
{
    public required string Type { get; set; }
    public string? Name { get; set; }
    public string? Hash { get; set; }
}

/// <summary>What a button does; which members count depends on <see cref="Type"/> (see ActionTypes).</summary>
public sealed class ActionDefinition
{
    public required string Type { get; set; }
    public AppTarget? Target { get; set; }
    public string? WindowState { get; set; }
    public string? Url { get; set; }
    public string? Path { get; set; }
    public List<string>? Keys { get; set; }
    public string? Text { get; set; }
    public int? CharDelayMs { get; set; }
    public string? Command { get; set; }
    public int? Level { get; set; }
    public int? Step { get; set; }
    public int? Ms { get; set; }
    public List<ActionDefinition>? Steps { get; set; }
    public bool? ContinueOnError { get; set; }
    public string? To { get; set; }
    public string? PageId { get; set; }
    public string? ProfileId { get; set; }
    public string? Scene { get; set; }
}

/// <summary>The program a launch action starts: a win32 or lnk path, or a uwp AUMID.</summary>
public sealed class AppTarget
{
    public required string Kind { get; set; }
    public string? Path { get; set; }
    public string? Aumid { get; set; }
    public string? WorkingDir { get; set; }
}
