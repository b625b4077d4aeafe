// Stand-in for JavaPOS's jpos.loader.JposServiceLoader: hands out the one service manager of the
// process, whose entry registry the driver opens its logical devices from.
namespace jpos.loader
{
    public static class JposServiceLoader
    {
        internal static readonly JposServiceManager Manager = new JposServiceManager();

        public static JposServiceManager getManager() => com.shtrih.fiscalprinter.StubJournal.Run("getManager", () => Manager);
    }
}
