/*
 * Loads an XDocument from a URI and saves one to a file name.
 */
using System.Xml.Linq;

namespace Ralnovex.Agent.Adapters.Xml.Linq {
    public interface IXDocumentFactory {
        XDocument Load(string uri);
        void Save(XDocument document, string fileName);
    }
}
