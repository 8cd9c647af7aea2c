using System.Web;
using System.Configuration.Provider;

namespace TelleNo.Services.Import
{
    /// <summary>
    /// Summary description for ImportProvider
    /// </summary>
    public abstract class ImportProvider : ProviderBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets whether this Provider is active.
        /// The active Provider is the Provider that is used when loading product 
        /// information.
        /// </summary>
        public abstract bool IsActive { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Import product information using the default destination.
        /// The specifics of the import dependent on the import provider.
        /// </summary>
        public abstract void Import(bool overwriteExisting = false);

        /// <summary>
        /// Import product information using a specific destination.
        /// The specifics of the import dependent on the import provider.
        /// </summary>
        public abstract void Import(int destinationId, bool overwriteExisting = false);

        /// <summary>
        /// Import product information from the source using a specific destination
        /// and a filter based upon a field name in the source database/system. 
        /// This is useful for importing only some records form the source e.g.
        /// importing only one category.
        /// The specifics of the import dependent on the import provider.
        /// </summary>
        public abstract void Import(int destinationId, string sourceFilter, bool overwriteExisting = false);
        
        #endregion

    }
}
