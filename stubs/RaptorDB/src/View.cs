// Stands in for RaptorDB's View<T> (the description of a view over documents of type T): only the members
// the Attain code sets. No views are indexed here.
namespace RaptorDB
{
    public class View<T>
    {
        /// <summary>Name of the view.</summary>
        public string Name { get; set; }

        /// <summary>Description of the view.</summary>
        public string Description { get; set; }

        /// <summary>Whether this view lists the documents of type T first.</summary>
        public bool isPrimaryList { get; set; }

        /// <summary>Whether the view is in use.</summary>
        public bool isActive { get; set; }

        /// <summary>Whether the view is indexed in the background.</summary>
        public bool BackgroundIndexing { get; set; }

        /// <summary>Version of the view; a new version rebuilds its index.</summary>
        public int Version { get; set; }

        /// <summary>The row schema type of the view.</summary>
        public Type Schema { get; set; }

        /// <summary>Columns that are not indexed.</summary>
        public List<string> NoIndexingColumns { get; set; } = new List<string>();

        /// <summary>Columns indexed for full-text search.</summary>
        public List<string> FullTextColumns { get; set; } = new List<string>();

        /// <summary>Turns a document into the view's rows.</summary>
        public MapFunctionDelgate<T> Mapper { get; set; }
    }
}
