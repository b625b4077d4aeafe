/*
 * Keeps IJposEntry objects under string keys; entries can be added with or without an explicit
 * key, and Load and Save take no arguments.
 */
namespace Fiscal.Shtrih.PlatformDepended
{
    public interface IJposEntryRegistry
    {
        object PlatformObject { get; }
        void AddJposEntry(string p0, IJposEntry p1);
        void AddJposEntry(IJposEntry p0);
        IJposEntry GetJposEntry(string p0);
        bool HasJposEntry(string p0);
        void Load();
        void ModifyJposEntry(string p0, IJposEntry p1);
        void RemoveJposEntry(string p0);
        void RemoveJposEntry(IJposEntry p0);
        void Save();
    }
}
