using System;
using System.DirectoryServices;

namespace App.CheckNames
{
    /// <summary>
    /// Searches the directory on a background thread: each result is raised through ResultFound,
    /// and SearchCompleted is raised at the end or once ISThreadStoped is set.
    /// </summary>
    internal class RecipientSearcher
    {
        public delegate void SearchCompletedEventHandler();
        public delegate void ResultFoundEventHandler(SearchResult objResult);

        public event SearchCompletedEventHandler SearchCompleted;
        public event ResultFoundEventHandler ResultFound;

        public string RootPath { get; set; }
        public string FilterString { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool IntegratedAuthentication { get; set; }
        public int PageSize { get; set; }
        public string[] PropertiesToLoad { get; set; }
        public volatile bool ISThreadStoped;

        public void StartSearch()
        {
            try
            {
                using (DirectoryEntry objRoot = this.IntegratedAuthentication ? new DirectoryEntry(this.RootPath, this.UserID, this.Password, AuthenticationTypes.Secure) : new DirectoryEntry(this.RootPath))
                using (DirectorySearcher objSearcher = new DirectorySearcher(objRoot, this.FilterString, this.PropertiesToLoad, SearchScope.Subtree))
                {
                    objSearcher.PageSize = this.PageSize;
                    using (SearchResultCollection objResults = objSearcher.FindAll())
                    {
                        foreach (SearchResult objResult in objResults)
                        {
                            if (this.ISThreadStoped)
                            {
                                break;
                            }

                            this.ResultFound?.Invoke(objResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActivationInfo.WriteToLogFile(ActivationInfo.gstrProductLogFilePath, 0, ex.Message, "RecipientSearcher", "StartSearch");
            }
            finally
            {
                this.SearchCompleted?.Invoke();
            }
        }
    }
}
