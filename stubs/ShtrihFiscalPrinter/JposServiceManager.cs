// Stand-in for JavaPOS's jpos.loader.JposServiceManager: owns the process's entry registry.
namespace jpos.loader
{
    public class JposServiceManager
    {
        internal readonly jpos.config.JposEntryRegistry Registry = new jpos.config.JposEntryRegistry();

        public jpos.config.JposEntryRegistry getEntryRegistry() => com.shtrih.fiscalprinter.StubJournal.Run("getEntryRegistry", () => Registry);

        public override string ToString() => "JposServiceManager";
    }
}
