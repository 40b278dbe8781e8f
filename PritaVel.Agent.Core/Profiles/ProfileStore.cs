/*
 * Owns the in-memory profile document and its JSON file, loading it once at construction and
 * replacing it only through copy-and-save mutations. Upsert, Delete and Activate each pass a
 * change delegate to Mutate. Under one lock, Mutate checks the caller's revision, edits a deep
 * clone, bumps the revision and saves it, and only then swaps the clone in and raises Changed.
 * Save copies the current file into a timestamped backup before each write and trims older
 * backups. Loading falls back from the main file to the newest readable backup and then to the
 * starter layout, and records a notice for the UI when a reset happened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using PritaVel.Agent.Core.Actions;
using PritaVel.Agent.Core.Storage;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Core.Profiles
{
    /// <summary>
    /// The single source of truth for button layouts on this PC.
    ///
    /// Every mutation goes through here: the UI never writes profiles.json directly, and phones
    /// never get file-level access — they send commands that this class applies.
    ///
    /// Guarantees:
    ///  • Saves are atomic and never lost: the previous file is copied to backups/ first.
    ///  • Mutations carry the revision the caller based them on. A stale base is rejected with
    ///    CONFLICT so a phone editing offline can't silently clobber a desktop change.
    ///  • A corrupt file never bricks the agent: we fall back to the newest usable backup,
    ///    and only if there is none do we start with the starter profile.
    /// </summary>
    public sealed class ProfileStore
    {
        /// <summary>How many rolling backups to keep.</summary>
        public const int BackupsToKeep = 10;

        private readonly AgentPaths _paths;
        private readonly ActionValidator _actions;
        private readonly ILogger<ProfileStore> _log;
        /// <summary>
        /// Guards reads and replacement of _doc: Snapshot and Mutate take it, and Save is only
        /// called inside it, so two mutations never write or back up at once.
        /// </summary>
        private readonly Lock _gate = new();

        /// <summary>
        /// The committed document; Mutate replaces it as a whole rather than editing it, so a clone
        /// taken under the lock is always a consistent state.
        /// </summary>
        private ProfilesDocument _doc;

        public ProfileStore(AgentPaths paths, ActionValidator actions, ILogger<ProfileStore> log)
        {
            _paths = paths;
            _actions = actions;
            _log = log;
            // Loading runs in the constructor, so disk reads, recovery writes and the starter
            // write finish before the store is usable, and RecoveryNotice is already set by then.
            _doc = Load();
        }

        /// <summary>Raised (after the save succeeded) whenever the document changes.</summary>
        public event Action<long> Changed;

        /// <summary>
        /// Set when the on-disk layout could not be used and the agent fell back to a backup or
        /// a fresh starter layout. The UI shows it once so the reset is never silent.
        /// </summary>
        public string RecoveryNotice { get; private set; }

        public ProfilesDocument Snapshot()
        {
            lock (_gate)
            {
                // A deep copy, so callers can read or alter it without touching the stored
                // document or racing a later mutation.
                return Clone(_doc);
            }
        }

        public StoreResult Upsert(Profile profile, long baseRevision)
        {
            // Runs before any lock is taken and includes action checks through _actions, unlike
            // the load path, which validates without an action validator.
            var own = ProfileValidator.ValidateProfile(profile, _actions);
            if (own.Count > 0)
            {
                // Existing-but-broken profiles may still be edited: only problems that were not
                // already there before the edit are rejected.
                Profile existing;
                lock (_gate)
                {
                    existing = _doc.Profiles.FirstOrDefault(p => p.Id == profile.Id);
                }
                if (existing is not null)
                {
                    // Editing an existing profile: reject only problems the change introduces.
                    var before = ProfileValidator.ValidateProfile(existing, _actions);
                    // Messages are compared as exact strings. For example, a profile already
                    // holding a button at (9,0) in a 5×3 grid can be renamed, because the same
                    // position message appears before and after and is removed. Moving that button
                    // to (8,0) yields a new message and is rejected.
                    own = own.Except(before, StringComparer.Ordinal).ToList();
                }
            }
            if (own.Count > 0)
            {
                // At most ten messages (the BackupsToKeep value) are joined into the reply.
                return StoreResult.Fail("VALIDATION_FAILED", string.Join("; ", own.Take(BackupsToKeep)));
            }

            return Mutate(baseRevision, doc =>
            {
                // A matching id replaces the profile at its current index, so list order is kept;
                // only a new id counts against the 20-profile limit.
                var i = doc.Profiles.FindIndex(p => p.Id == profile.Id);
                if (i >= 0)
                {
                    doc.Profiles[i] = profile;
                }
                else
                {
                    if (doc.Profiles.Count >= ProfileValidator.MaxProfiles)
                    {
                        return StoreResult.Fail("VALIDATION_FAILED", $"At most {ProfileValidator.MaxProfiles} profiles are allowed.");
                    }
                    doc.Profiles.Add(profile);
                }
                // A brand-new document has no active or default profile yet; adopt the first one the user saves.
                doc.ActiveProfileId ??= profile.Id;
                doc.DefaultProfileId ??= profile.Id;
                return StoreResult.Success;
            });
        }

        public StoreResult Delete(string profileId, long baseRevision)
        {
            return Mutate(baseRevision, doc =>
            {
                var i = doc.Profiles.FindIndex(p => p.Id == profileId);
                if (i < 0)
                {
                    return StoreResult.Fail("NOT_FOUND", "That profile no longer exists.");
                }
                // Checked after the not-found test, so a missing id reports NOT_FOUND even when
                // only one profile remains.
                if (doc.Profiles.Count == 1)
                {
                    return StoreResult.Fail("VALIDATION_FAILED", "You can't delete the last profile.");
                }

                doc.Profiles.RemoveAt(i);
                // Example: with profiles A, B and C, active B and default A, deleting B makes A
                // active. Deleting A when it is both active and default makes the first remaining
                // profile, B, both active and default.
                if (doc.ActiveProfileId == profileId)
                {
                    doc.ActiveProfileId = doc.DefaultProfileId != profileId ? doc.DefaultProfileId : doc.Profiles[0].Id;
                }
                if (doc.DefaultProfileId == profileId)
                {
                    doc.DefaultProfileId = doc.Profiles[0].Id;
                }
                return StoreResult.Success;
            });
        }

        /// <summary>
        /// Switches the profile that 'auto' devices (and a fresh connect) will land on.
        /// Deliberately not checking the base revision: activating is a device action, not an edit.
        /// </summary>
        public StoreResult Activate(string profileId)
        {
            // Null skips the conflict check, but Mutate still bumps the revision. An editor
            // holding revision 7 therefore gets CONFLICT on its next Upsert once an Activate has
            // moved the store to 8.
            return Mutate(null, doc =>
            {
                if (doc.Profiles.All(p => p.Id != profileId))
                {
                    return StoreResult.Fail("NOT_FOUND", "That profile no longer exists.");
                }
                doc.ActiveProfileId = profileId;
                return StoreResult.Success;
            });
        }

        /// <summary>
        /// Applies a change to a copy of the document, persists it atomically, and only then
        /// swaps it in / notifies. A failed save leaves the in-memory document untouched.
        /// </summary>
        private StoreResult Mutate(long? baseRevision, Func<ProfilesDocument, StoreResult> change)
        {
            long saved;
            lock (_gate)
            {
                // A null base skips this check; otherwise only an exact match passes. For example,
                // base 5 against stored 6 fails before anything is changed.
                if (baseRevision is { } expectedRevision && expectedRevision != _doc.Revision)
                {
                    return StoreResult.Fail("CONFLICT",
                        $"Profiles changed on the PC (revision {_doc.Revision}, you had {expectedRevision}).");
                }

                // The delegate works on a clone, so a delegate that edits and then returns a
                // failure leaves _doc exactly as it was.
                var next = Clone(_doc);
                var result = change(next);
                if (!result.Ok)
                {
                    return result;
                }
                // Derived from the committed document, so any revision the delegate wrote on the
                // clone is overwritten.
                next.Revision = _doc.Revision + 1;

                try
                {
                    // Saving inside the lock keeps disk and memory in step. Save reads
                    // _doc.Revision to name its backup, and _doc still holds the previous revision
                    // at this point.
                    Save(next);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _log.LogError(ex, "Could not save profiles.json");
                    return StoreResult.Fail("INTERNAL",
                        "The PC couldn't save your buttons (the disk may be full or the file locked). Try again.");
                }

                _doc = next;
                saved = next.Revision;
            }

            // Raised after the lock is released, so handlers run without holding _gate; they
            // receive the new revision number.
            Changed?.Invoke(saved);
            return StoreResult.Success;
        }

        // ------------------------------------------------------------------ persistence

        private ProfilesDocument Load()
        {
            // A readable main file is used even if validation found problems; those are only
            // logged.
            if (TryRead(_paths.ProfilesFile, out var doc, out var why))
            {
                return doc;
            }

            // A missing file skips backups and leaves RecoveryNotice unset, going straight to the
            // starter layout. Only an existing file that can't be used starts recovery, including
            // one refused for a newer schema.
            if (File.Exists(_paths.ProfilesFile))
            {
                _log.LogError("profiles.json is unusable ({Reason}); trying backups", why);
                // The unreadable file is set aside before any rewrite, so the restore or starter
                // write below can't overwrite it; a null result gives a notice without a file
                // name.
                var moved = AtomicFile.Preserve(_paths.ProfilesFile, "corrupt");
                // Say exactly where the unreadable file went — "moved aside" with no path is how
                // users end up losing a layout they thought was gone.
                var corruptNote = moved is null ? "" : $" The old file is kept as {Path.GetFileName(moved)}.";

                // Backups come newest first, so the first one that reads successfully wins and
                // older ones are never tried.
                foreach (var backup in ListBackups())
                {
                    if (TryRead(backup, out doc, out _))
                    {
                        _log.LogWarning("Restored profiles from {Backup}", Path.GetFileName(backup));
                        RecoveryNotice = "Your button layout file couldn't be read, so PritaVel restored the last good copy." + corruptNote;
                        // Put a good copy back in place so the next start is clean.
                        AtomicFile.WriteAllText(_paths.ProfilesFile, Serialize(doc));
                        return doc;
                    }
                }

                // Falls through to the starter layout below, keeping this notice for the UI.
                RecoveryNotice = "Your button layout file couldn't be read and no backup was usable, so PritaVel started fresh." + corruptNote;
            }

            // First run or every copy gone: start with the starter layout.
            doc = StarterProfile.CreateDocument();
            AtomicFile.WriteAllText(_paths.ProfilesFile, Serialize(doc));
            return doc;
        }

        private bool TryRead(string path, out ProfilesDocument doc, out string why)
        {
            doc = null;
            why = null;
            if (!File.Exists(path))
            {
                why = "missing";
                return false;
            }

            try
            {
                // Any exception from reading or parsing lands in the catch below and becomes the
                // reason text used in the log.
                var loaded = JsonSerializer.Deserialize(File.ReadAllText(path), CoreJson.Default.ProfilesDocument);
                if (loaded is null)
                {
                    why = "empty";
                    return false;
                }
                // Versions above 1 are refused before migration; anything at or below 1 is handed
                // to Migrate.
                if (loaded.SchemaVersion > 1)
                {
                    why = $"written by a newer PritaVel (schema {loaded.SchemaVersion})";
                    return false;
                }
                loaded = ProfileMigrations.Migrate(loaded);
                // Checked after migration, so a migration step can't yield a document with no
                // profiles.
                if (loaded.Profiles is null || loaded.Profiles.Count == 0)
                {
                    why = "no profiles";
                    return false;
                }

                // A half-edited profile must not stop the rest from loading, but it is worth
                // saying which profile is subtly broken rather than silently using it.
                var issues = ProfileValidator.ValidateDocument(loaded, null);
                if (issues.Count > 0)
                {
                    _log.LogWarning("{Path} loaded with {Count} problem(s), first: {First}",
                        Path.GetFileName(path), issues.Count, issues[0]);
                }

                doc = loaded;
                return true;
            }
            catch (Exception ex)
            {
                why = ex.Message;
                return false;
            }
        }

        private void Save(ProfilesDocument doc)
        {
            // Creating the folder first lets the copy below succeed on the very first save.
            Directory.CreateDirectory(_paths.ProfilesBackupDir);

            // Keep the previous good file before replacing it.
            if (File.Exists(_paths.ProfilesFile))
            {
                try
                {
                    var stamp = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
                    // The stamp is fixed width, so names sort by time. The revision tag belongs to
                    // the file being replaced: replacing revision 4 writes a name ending in
                    // -r4.json.
                    var backup = Path.Combine(_paths.ProfilesBackupDir, $"profiles-{stamp}-r{_doc.Revision}.json");
                    File.Copy(_paths.ProfilesFile, backup, overwrite: true);

                    // Backups are listed newest first, so skipping ten and deleting the rest keeps
                    // the ten newest, including the one just copied.
                    foreach (var old in ListBackups().Skip(BackupsToKeep))
                    {
                        File.Delete(old);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // A failed backup is not worth blocking the user's edit over.
                    _log.LogWarning(ex, "Could not back up profiles.json");
                }
            }

            // Outside the backup try, so an IO failure here reaches Mutate, which reports INTERNAL
            // and keeps the old document in memory.
            AtomicFile.WriteAllText(_paths.ProfilesFile, Serialize(doc));
        }

        /// <summary>
        /// Ordinal descending order puts the newest first, because names written by Save share the
        /// profiles- prefix followed by the fixed-width stamp.
        /// </summary>
        private IEnumerable<string> ListBackups() =>
            Directory.Exists(_paths.ProfilesBackupDir)
                ? Directory.GetFiles(_paths.ProfilesBackupDir, "profiles-*.json").OrderDescending(StringComparer.Ordinal)
                : Array.Empty<string>();

        private static string Serialize(ProfilesDocument d) => JsonSerializer.Serialize(d, CoreJson.Default.ProfilesDocument);

        /// <summary>
        /// A round trip through the same JSON context used for the file, giving an object graph
        /// that shares nothing with the source.
        /// </summary>
        private static ProfilesDocument Clone(ProfilesDocument d) =>
            JsonSerializer.Deserialize(JsonSerializer.SerializeToUtf8Bytes(d, CoreJson.Default.ProfilesDocument), CoreJson.Default.ProfilesDocument);
    }
}
