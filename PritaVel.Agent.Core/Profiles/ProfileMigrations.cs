/*
 * A pass-through upgrade hook. The store calls Migrate after refusing schema versions above 1 and
 * before checking for profiles, and it currently returns the same instance unchanged.
 */
namespace PritaVel.Agent.Core.Profiles
{
    /// <summary>
    /// Schema upgrade steps. Version 1 is the first release, so there is nothing to migrate yet,
    /// but keeping the seam means a future v1→v2 change never strands existing users' layouts.
    /// </summary>
    public static class ProfileMigrations
    {
        /// <summary>
        /// Brings a loaded document up to the current schema version.
        /// Unknown-but-newer versions are refused by the store before reaching here.
        /// </summary>
        public static ProfilesDocument Migrate(ProfilesDocument doc)
        {
            return doc;
        }
    }
}
