using System;
using System.Collections;
using System.Collections.Generic;
using CredentialManager;

namespace Pelvera.Office.Application.WindowsManagement
{
    /// <summary>
    /// The stored credentials whose target name matches a filter ("*" for all, or a prefix ending
    /// in '*'), read when enumerated. Callers may hold it in a using block.
    /// </summary>
    public class StoredCredentialCache : IEnumerable<StoredCredential>, IDisposable
    {
        private readonly string filter;

        public StoredCredentialCache(string filter)
        {
            this.filter = filter;
        }

        public IEnumerator<StoredCredential> GetEnumerator()
        {
            foreach (Credential credential in CredentialStore.Enumerate(filter))
            {
                yield return StoredCredential.FromStore(credential);
            }
        }

        /// <summary>Nothing is held open between enumerations.</summary>
        public void Dispose()
        {
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
