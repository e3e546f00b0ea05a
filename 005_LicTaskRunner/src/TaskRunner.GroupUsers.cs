/*
 * Collects members of an Azure AD group into a caller-supplied list by reading every page of the
 * group's members, filtering a prepared candidate list against each user member and recursing into
 * nested groups. Two small helpers map an English country name to a two-letter ISO region code and
 * report whether a default proxy address is configured. Each method catches its own exceptions and
 * logs them, so callers get a partial list, an empty code or false instead of an exception. The
 * group walk reads the groupLookup field, and the catch blocks write to the logSource field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Net;
using MailSuite.Support;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;

namespace LicTaskRunner
{
    public partial class TaskRunner : System.Windows.Forms.Form    
    {
        #region Private & Internal Members

        /// <summary>
        /// Load the users of the given group and its nested groups from Azure AD
        /// </summary>
        /// <param name="dpShell"></param>
        /// <param name="finalObjList"></param>
        /// <param name="candidateUsers"></param>
        /// <param name="isGroupUsers"></param>
        /// <param name="strOrgName"></param>
        /// <param name="selectedVal"></param>
        /// <param name="groupName"></param>
        /// <param name="adClient"></param>
        private void LoadUsersFromGroup(Runspace dpShell, ref List<UsersInformation> finalObjList, List<UsersInformation> candidateUsers, bool isGroupUsers, string strOrgName, string selectedVal, string groupName , ActiveDirectoryClient adClient)
        {
            string methodName = "LoadUsersFromSubGroup";
            try
            {
                // The runspace is opened here only when closed, so the recursive calls below find
                // it already open and skip this step.
                if (Convert.ToString(dpShell.RunspaceStateInfo.State) == Convert.ToString(RunspaceState.Closed))
                {
                    dpShell.Open();
                }

                // Reverse lookup on groupLookup: every key whose value equals the display name is
                // collected. Only the first match is used, and selectedId stays empty when none
                // match.
                var query = (from KeyValuePair<string, string> de in groupLookup where de.Value == groupName select de.Key).ToList();
                string selectedId = string.Empty;
                if (query.ToList().Count >0)
                {
                    selectedId = query.ToList()[0];
                }
                var allItems = new List<IDirectoryObject>();
                //Here selectedId is GroupId
                IPagedCollection<IDirectoryObject> pagedCollection = adClient.Groups.GetByObjectId(selectedId.ToString()).Members.ExecuteAsync().Result;

                // Blocks on each page request with Result and appends its items until
                // MorePagesAvailable is false. Setting the collection to null is what ends the
                // loop.
                do
                {
                    foreach (IDirectoryObject directoryObject in pagedCollection.CurrentPage.ToList())
                    {
                        allItems.Add(directoryObject);
                    }
                    if (pagedCollection.MorePagesAvailable)
                    {
                        pagedCollection = pagedCollection.GetNextPageAsync().Result;
                    }
                    else
                    {
                        pagedCollection = null;
                    }
                }
                while (pagedCollection != null);
                
                if (allItems != null
                    && allItems.Count > 0)
                {
                    foreach (IDirectoryObject input in allItems)
                    {
                        if (input is User)
                        {
                            var directoryUser = input as User;
                            GroupMembershipFilter membershipFilter = new GroupMembershipFilter();
                            membershipFilter.groupVal = directoryUser.DisplayName;

                            // With isGroupUsers set, for each directory user, the whole prepared list is filtered
                            // again and every hit is appended, so finalObjList grows per member. Otherwise
                            // users matching none of the members are appended once, at the first member.
                            if (isGroupUsers)
                            {
                                var query1 = from UsersInformation u in candidateUsers where membershipFilter.IsInGroup(u) select u;
                                if (query1.ToList().Count > 0)
                                {
                                    finalObjList.AddRange(query1.ToList());
                                }
                            }
                            else
                            {
                                // A candidate passes only when IsNotInGroup holds for every user
                                // member of this group, checked against all user members rather
                                // than the current one.
                                var query1 = from UsersInformation u in candidateUsers where allItems.OfType<User>().All(m => new GroupMembershipFilter { groupVal = m.DisplayName }.IsNotInGroup(u)) select u;
                                // ReferenceEquals against the first user member makes the add run
                                // once for this group's list, not once per member. A nested group
                                // makes its own recursive call, so the same candidates can be
                                // added again at that level.
                                if (ReferenceEquals(input, allItems.OfType<User>().First()) && query1.ToList().Count > 0)
                                {
                                    finalObjList.AddRange(query1.ToList());
                                }
                            }
                        }
                        else if (input is Group)
                        {
                            string strGroupName = (input as Group).DisplayName;
                            // The recursion passes the nested group's display name, not its id.
                            // That name is turned back into an id through groupLookup, so the
                            // nested group's members are read only if its name appears there as a
                            // value.
                            LoadUsersFromGroup(dpShell, ref finalObjList, candidateUsers, isGroupUsers, strOrgName, selectedVal, strGroupName,adClient);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Nothing is rethrown. Because finalObjList is passed by ref, entries added before
                // the failure stay with the caller.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, methodName, ex.Message);
                // The second entry adds the inner exception's message, or an empty string when
                // there is none.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, methodName, new object[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
            }
        }

        /// <summary>
        /// Get country code for given country
        /// </summary>
        /// <param name="countryName">Name of the country</param>
        /// <returns>country code</returns>
        private string GetCountryCodeByName(string countryName)
        {
            string methodName = "GetCountryCode";
            string sCountryCode = string.Empty;
            try
            {
                // Several specific cultures can share one region, for example en-CA and fr-CA, so
                // the loop stops at the first region that matches.
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
                foreach (var culture in cultures)
                {
                    try
                    {
                        // Building a RegionInfo can throw for some cultures. The inner catch logs
                        // the error and moves on to the next culture instead of ending the search.
                        var region = new RegionInfo(culture.LCID);
                        // The comparison is exact and case-sensitive against the English region
                        // name. "Canada" yields "CA", while "canada" matches nothing and the
                        // method returns an empty string.
                        if (region.EnglishName == countryName)
                        {
                            sCountryCode = region.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", methodName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, methodName, ex.Message);
            }
            return sCountryCode;
        }

        /// <summary>
        /// Check is proxy enables
        /// </summary>
        /// <returns>is proxy enable or not</returns>
        private bool HasDefaultProxy()
        {
            var isProxyEnable = false;
            try
            {
                // When no proxy is configured and Address is null, reading AbsoluteUri throws. The
                // catch then reports false, so false covers both "no proxy" and "lookup failed".
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    isProxyEnable = true;
                }
            }
            catch (Exception)
            {
                isProxyEnable = false;
            }

            return isProxyEnable;
        }
        #endregion

    }
 }
