/*
 * Holds RepositoryItem objects keyed by Uuid. Add keeps the first item for a Uuid and ignores
 * later ones, and Get returns null for an unknown Uuid.
 */
using System.Collections.Generic;

namespace mset.NSDeviceRepository
{
    class Repository
    {
        public void Add(RepositoryItem item)
        {
            if (!repo.ContainsKey(item.Uuid))
            {
                repo.Add(item.Uuid, item);
            }
        }

        public RepositoryItem Get(string uuid)
        {
            if (repo.ContainsKey(uuid))
            {
                return repo[uuid];
            }
            return null;
        }

        Dictionary<string, RepositoryItem> repo { get; set; } = new Dictionary<string, RepositoryItem>();
    }
}
