// Stand-in for the Azure AD Graph client: the paged results of its queries. The pages are read from the
// local tenant folder (TenantStandIn, stubs/README.md), 100 objects a page, as the service pages them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Azure.ActiveDirectory.GraphClient.Extensions
{
    public interface IPagedCollection<TElement>
    {
        IReadOnlyList<TElement> CurrentPage { get; }
        bool MorePagesAvailable { get; }
        Task<IPagedCollection<TElement>> GetNextPageAsync();
    }

    /// <summary>One page of a query: the whole result is read again for each page, from the first object after the previous pages.</summary>
    internal class PagedCollection<TElement> : IPagedCollection<TElement>
    {
        internal const int PageSize = 100;
        readonly Func<List<TElement>> source;
        readonly int skip;
        readonly List<TElement> page;

        PagedCollection(Func<List<TElement>> source, int skip)
        {
            this.source = source;
            this.skip = skip;
            List<TElement> all = source();
            page = all.Skip(skip).Take(PageSize).ToList();
            MorePagesAvailable = skip + PageSize < all.Count;
        }

        internal static Task<IPagedCollection<TElement>> ExecuteAsync(Func<List<TElement>> source, int skip = 0)
        {
            return Task.Run(() => (IPagedCollection<TElement>)new PagedCollection<TElement>(source, skip));
        }

        public IReadOnlyList<TElement> CurrentPage { get { return page; } }
        public bool MorePagesAvailable { get; private set; }

        public Task<IPagedCollection<TElement>> GetNextPageAsync()
        {
            return MorePagesAvailable ? ExecuteAsync(source, skip + PageSize) : Task.FromResult<IPagedCollection<TElement>>(null);
        }
    }
}
