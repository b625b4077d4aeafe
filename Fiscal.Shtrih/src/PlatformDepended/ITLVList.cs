/*
 * Builds tagged values, as text or as a long with a given length, and returns them as bytes.
 */
namespace Fiscal.Shtrih.PlatformDepended
{
    public interface ITLVList
    {
        object PlatformObject { get; }
        void Add(int tagId, string tagValue);
        void Add(int tagId, long tagValue, int len);
        byte[] GetData();
    }
}
