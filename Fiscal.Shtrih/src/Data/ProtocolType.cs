/*
 * Protocol choices held in ShtrihSettings; Protocol1, being 0, is that property's default.
 */
namespace Fiscal.Shtrih.Data
{
    public enum ProtocolType
    {
        Protocol1 = 0,
        Protocol2 = 1
    }
}
