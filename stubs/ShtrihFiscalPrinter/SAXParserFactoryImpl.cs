// Stand-in for the JDK's com.sun.org.apache.xerces.internal.jaxp.SAXParserFactoryImpl, which is
// created before SHTRIH-M's driver is opened; here its creation is only journaled.
namespace com.sun.org.apache.xerces.@internal.jaxp
{
    public class SAXParserFactoryImpl
    {
        public SAXParserFactoryImpl()
        {
            com.shtrih.fiscalprinter.StubJournal.Run("SAXParserFactoryImpl", () => { });
        }
    }
}
