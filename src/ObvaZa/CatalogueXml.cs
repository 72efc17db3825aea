using System;
using System.Collections.Generic;

namespace ObvaZa
{
    /// <summary>
    /// Introduce.xml of a book chapter: the text the looker draws.
    /// </summary>
    [Serializable]
    public class IntroduceXmlRoot
    {
        public IntroduceXml introduce;
    }

    [Serializable]
    public class IntroduceXml
    {
        public string content;
        public List<KeyValueXml> keyValueList = new List<KeyValueXml>();
    }

    /// <summary>
    /// A keyword of the introduction and the comma-separated scene object names it highlights.
    /// </summary>
    [Serializable]
    public class KeyValueXml
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// Catalogue.xml: the books, each a tree of named entries.
    /// </summary>
    [Serializable]
    public class CatalogueXmlRoot
    {
        public List<CatalogueXml> list = new List<CatalogueXml>();

        /// <summary>
        /// One unnamed node holding the books.
        /// </summary>
        public CatalogueXml ToTree()
        {
            return new CatalogueXml() { list = list };
        }
    }

    /// <summary>
    /// A catalogue entry and its children.
    /// </summary>
    [Serializable]
    public class CatalogueXml
    {
        public string name;
        public List<CatalogueXml> list = new List<CatalogueXml>();

        /// <summary>
        /// The first entry named name, depth first from this one; null when there is none.
        /// </summary>
        public CatalogueXml GetTree4Info(string name)
        {
            if (this.name == name)
                return this;
            foreach (CatalogueXml item in list)
            {
                CatalogueXml found = item.GetTree4Info(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
