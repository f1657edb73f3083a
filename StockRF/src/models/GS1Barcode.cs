/*
 * Dictionary of GS1 identifiers keyed by their type, holding at most one identifier per type.
 */
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class GS1Barcode : Dictionary<GS1IdentifierType, GS1Identifier>
    {
        public GS1Barcode() : base()
        {
        }

        /// <summary>
        /// The first identifier of each type is kept and later ones are skipped, so duplicates
        /// never make Add throw.
        /// </summary>
        public GS1Barcode(IEnumerable<GS1Identifier> identifiers) : this()
        {
            foreach (var identifier in identifiers)
            {
                if (!this.ContainsKey(identifier.Type))
                {
                    this.Add(identifier.Type, identifier);
                }
            }
        }

        #region GS1 Methods

        /// <summary>
        /// Returns null for a missing type, where the indexer would throw KeyNotFoundException.
        /// </summary>
        public GS1Identifier GetIdentifierBytype(GS1IdentifierType type)
        {
            if (this.TryGetValue(type, out var identifier))
            {
                return identifier;
            }

            return null;
        }

        #endregion
    }
}
