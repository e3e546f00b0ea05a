/*
 * Reads Active Directory over LDAP and turns search results into a DataTable.
 * GetNamingContextDistinguishedName binds to RootDSE through ADSI with the given credentials,
 * using ADsOpenObjectEx, and reads one naming-context attribute. GetDefaultNamingContext turns
 * that attribute into a full LDAP path. OpenDirectoryEntryObject and OpenDirectorySearcher build
 * the bind and the paged subtree search. GetAllPropertiesandValuesUsingLDAP chains all of these to
 * fill a table with one string column per property name and one row per result. Every step logs
 * its exception and reports failure by returning false or an empty value instead of throwing.
 */
using O365Planning.Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using Pelvera.Office.Application.Logging;
using System.DirectoryServices;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Microsoft.VisualBasic;

namespace O365Planning.Collection
{
    /// <summary>
    /// Has no connection state of its own; every method takes the server and credentials it needs
    /// as arguments.
    /// </summary>
    public class LDAPCollection
    {
        #region Variables

        /// <summary>
        /// Must be set by the caller before GetAllPropertiesandValuesUsingLDAP runs, because that
        /// method writes TotalItemsCount to it.
        /// </summary>
        public O365Planning.Common.StatusUpdater objfrmStatusUpdater;
        /// <summary>
        /// Label written with every error-log entry from this class.
        /// </summary>
        private string strModuleName = "DataBaseTables";

        #endregion

        #region Get_NamingContextDistinguishedName
        /// <summary>
        /// Get Naming Context Distinguished Name
        /// This method performs the following conditions:
        ///      Leads the path structure of the Directory server using ADsOpenObject Method
        ///      Retrieves the distinguishedName for default NamingContext directorySetting Property
        /// </summary>
        /// <param name="strServerName">Directory Server Name into which connection will be established</param>
        /// <param name="strUserName">Directory Server Username on which validation will be established (to be passwed in part of ADsOpenObject)</param>
        /// <param name="strPassword">Directory Server password on which validation will be established (to be passwed in part of ADsOpenObject)</param>
        /// <param name="strNamingContextName">Naming Context Name </param>
        /// <param name="strNamingContextDistinguishedName">Naming Context Distinguished Name</param>
        /// <returns>This method returns a Boolean value about the success of the Query return. If the Query is returns, it will
        /// return the value as TRUE.</returns>
        public bool GetNamingContextDistinguishedName(string strServerName, string strUserName, string strPassword, string strNamingContextName, ref string strNamingContextDistinguishedName)
        {
            bool functionReturnValue = false;


            //Initialize the local parameters
            ActiveDs.IADs objIADs = null;
            string strLDAPPath = null;
            bool blnFunctionReturn = false;
            try
            {
                //Initialize the Function return Value
                blnFunctionReturn = false;
                // The output is cleared first, so a failed bind or lookup always leaves it null.
                strNamingContextDistinguishedName = null;

                //Preparing the BasePath to be traversed for the default NamingContext
                strLDAPPath = "LDAP://" + strServerName + "/" + "RootDSE";
                if (ADsOpenObjectEx(strLDAPPath, strUserName, strPassword, ref objIADs))
                {

                    // strNamingContextName is the attribute read from RootDSE, for example
                    // "defaultNamingContext" when called from GetDefaultNamingContext.
                    strNamingContextDistinguishedName = objIADs.Get(strNamingContextName);
                    blnFunctionReturn = true;

                }

            }
            catch (Exception ex)
            {
                // A failed Get call lands here and returns false with a null distinguished name.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "Create SQL Lite Database", ex.Message);
            blnFunctionReturn = false;
                strNamingContextDistinguishedName = null;
            }

            finally
            {
                functionReturnValue = blnFunctionReturn;
            }

            return functionReturnValue;

        }

        /// <summary>
        /// Open Directory Entry/DSObject using ADSI with the given Credentials
        /// </summary>
        /// <param name="strAdsPath">FQDN for the computer object to be retrieved</param>
        /// <param name="strUserName">Domain\Username for ADsOpenObject Method</param>
        /// <param name="strPassword">Password for ADsOpenObject Method</param>
        /// <returns>Return's a Boolean value specifying the retrieval of Directory Entry</returns>
        public bool ADsOpenObjectEx(string strAdsPath, string strUserName, string strPassword, ref ActiveDs.IADs objIADs)
        {

            bool functionReturnValue = false;


            //Initialize the Local variables
            objIADs = null;
            ActiveDs.IADsOpenDSObject objADsObject = null;

            try
            {
                int lResult = -1;

                // Binding to "LDAP:" returns the provider object, whose OpenDSObject opens any
                // path with explicit credentials.
                objADsObject = Interaction.GetObject("LDAP:", null) as ActiveDs.IADsOpenDSObject;
                lResult = 1;

                // The value 1 is passed as OpenDSObject's authentication-flags argument; a bind
                // failure throws, is logged, and leaves objIADs null with false returned.
                objIADs = (ActiveDs.IADs)objADsObject.OpenDSObject(strAdsPath, strUserName, strPassword, lResult);


                functionReturnValue = true;

            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "ADsOpenObjectEx", ex.Message);

            }

            finally
            {
                // Only the provider reference is released; the opened object stays with the caller
                // through objIADs.
                objADsObject = null;

            }

            return functionReturnValue;

        }
        #endregion

        #region Get_DefaultNamingContext
        /// <summary>
        /// This method performs the following conditions:
        ///      Leads the path structure of the Directory server using ADsOpenObject Method
        ///      Retrieves the distinguishedName for default NamingContext directorySetting Property from the method GetNamingContextDistinguishedName
        /// </summary>
        /// <param name="strServerName">Directory Server Name into which connection will be established</param>
        /// <param name="strUserName">Directory Server Username on which validation will be established (to be passwed in part of ADsOpenObject)</param>
        /// <param name="strPassword">Directory Server password on which validation will be established (to be passwed in part of ADsOpenObject)</param>
        /// <param name="strDefaultNamingContext">Default Naming Context Name </param>
        /// <returns>This method returns a Boolean value about the success of the Query return. If the Query is returns, it will
        /// return the value as True</returns>
        public bool GetDefaultNamingContext(string strServerName, string strUserName, string strPassword, ref string strDefaultNamingContext)
        {
           bool functionReturnValue = false;


            //Initialize the default parameters and setting the return.
            bool blnFunctionReturn = false;

            try
            {
                //Initialize the Local Variables
                string strNamingContextDistinguishedName = "";
                // Cleared first, so any failure returns an empty string rather than an earlier
                // value.
                strDefaultNamingContext = String.Empty;
            // Reads the defaultNamingContext attribute through the RootDSE bind above.
            if (GetNamingContextDistinguishedName(strServerName, strUserName, strPassword, "defaultNamingContext", ref strNamingContextDistinguishedName))
                {
                    strDefaultNamingContext = "LDAP://" + strServerName + "/" + strNamingContextDistinguishedName;
                    blnFunctionReturn = true;

                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "Create SQL Lite Database", ex.Message);
            blnFunctionReturn = false;
                strDefaultNamingContext = string.Empty;
            }

            finally
            {
                functionReturnValue = blnFunctionReturn;
            }

            return functionReturnValue;

        }


        #region Open_DirectoryEntryObject
        /// <summary>
        /// Open Directory Entry Object for the available ADsPath with Username and Password
        /// </summary>
        /// <param name="ADsPath">FQDN of the respective object to be opened</param>
        /// <param name="strUserName">Domain\Username for the ADsPath</param>
        /// <param name="strPassword">Password for the ADsPath</param>
        /// <param name="AuthenticationMode">Authentication Mode for the ADsPath</param>
        /// <param name="objDirectoryEntry">Directory Entry Object to be used for connecting the passed ADsPath</param>
        /// <returns>This method returns a Boolean value about the success of the Query return. If the Query is returns, it will
        /// return the value as True</returns>
        public bool OpenDirectoryEntryObject(string ADsPath, string strUserName, string strPassword, AuthenticationTypes AuthenticationMode, ref DirectoryEntry objDirectoryEntry)
        {

            bool functionReturnValue = false;


            try
            {
                // An empty path returns false without creating an entry, leaving objDirectoryEntry
                // as the caller passed it.
                if (!string.IsNullOrEmpty(ADsPath))
                {
                    // With no user name the entry is created with the process's own credentials,
                    // and strPassword and AuthenticationMode are ignored.
                    if ((string.IsNullOrEmpty(strUserName)))
                    {
                        objDirectoryEntry = new DirectoryEntry(ADsPath);
                    }
                    else
                    {
                        // DirectoryEntry connects on first use, so true here means only that the
                        // object was built; bad credentials surface later, for example at FindAll.
                        objDirectoryEntry = new DirectoryEntry(ADsPath, strUserName, strPassword, AuthenticationMode);
                    }
                    functionReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "Create SQL Lite Database", ex.Message);
                functionReturnValue = false;

            }

            return functionReturnValue;

        }

        #endregion
        #endregion

        #region Open_DirectorySearcher
        /// <summary>
        /// Open Directory Searcher for searching object from a list of objects available in the Active Directory MMC
        /// </summary>
        /// <param name="objDirectoryEntry">DirectoryEntry object where the search has to be performed</param>
        /// <param name="SearchScopeMode">Search Scope for the search operation</param>
        /// <param name="PropertiesToLoad">Loads Necessary Properties needed in search operation</param>
        /// <param name="FilterString">Directory Query Filter value for executing the search query</param>
        /// <param name="objDirectorySearcher">DirectorySearcher object to be used for the search operation</param>
        /// <returns>This method returns a Boolean value about the success of the Query return. If the Query is returns, it will
        /// return the value as TRUE</returns>
        public bool OpenDirectorySearcher(DirectoryEntry objDirectoryEntry, SearchScope SearchScopeMode, string[] PropertiesToLoad, string FilterString, ref DirectorySearcher objDirectorySearcher)
        {
            try
            {

                // The searcher's root is the given entry, so searches start at that entry.
                objDirectorySearcher = new DirectorySearcher(objDirectoryEntry);

                DirectorySearcher directorySearcher = objDirectorySearcher;
                directorySearcher.SearchScope = SearchScopeMode;

                // Null means no property list is added, so the search returns all properties of
                // each result.
                if (PropertiesToLoad != null)
                    directorySearcher.PropertiesToLoad.AddRange(PropertiesToLoad);

                // A non-zero page size makes the search paged, so FindAll can return more results
                // than a single server response allows.
                directorySearcher.PageSize = 1000;
                directorySearcher.Filter = FilterString;
                // Limits how long the server spends building each page.
                directorySearcher.ServerPageTimeLimit = TimeSpan.FromSeconds(10);

                // True means only that the searcher was configured; no search has run yet.
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "Create SQL Lite Database", ex.Message);
                return false;

            }
        }
        #endregion

        #region Import_Directory_Objects
        #region GetAllPropertiesandValuesUsingLDAP

        /// <summary>
        /// Fills ResultedGridview from an LDAP filter run over the whole default naming context.
        /// The caller should pass a table without these property columns, since adding a duplicate
        /// column name throws and ends the fill.
        /// </summary>
        public void GetAllPropertiesandValuesUsingLDAP(string strHostName, string strUserName, string strPassowrd, string strLDAPFilter, ref DataTable ResultedGridview)
        {
            List<string> allpropertylist1 = new List<string>();
            DirectoryEntry objRootDSE = new DirectoryEntry();
            DirectorySearcher objDirectorySearcher = new DirectorySearcher();
            SearchResultCollection objSearchResultCollection = null;

            try
            {




                //Variables for the function
                string strDefaultNamingContext = "";

                //Execute the function
                GetDefaultNamingContext(strHostName, strUserName, strPassowrd, ref strDefaultNamingContext);
                // An empty naming context means the RootDSE bind or lookup failed, so the method
                // returns with the table unchanged.
                if ((!string.IsNullOrEmpty(strDefaultNamingContext)))
                {
                    //Bind to DirectoryEntry
                    if (OpenDirectoryEntryObject(strDefaultNamingContext, strUserName, strPassowrd, AuthenticationTypes.Secure, ref objRootDSE))
                    {
                        //Create Searcher Object
                        if (OpenDirectorySearcher(objRootDSE, System.DirectoryServices.SearchScope.Subtree, null, strLDAPFilter, ref objDirectorySearcher))
                        {
                            //Execute Search
                            objSearchResultCollection = objDirectorySearcher.FindAll();


                            if ((objSearchResultCollection != null))
                            {
                                //Parse all fields into the grid
                                foreach (SearchResult rs in objSearchResultCollection)
                                {

                                    // The first pass collects each distinct property name once, in
                                    // order of first appearance, so columns cover every property
                                    // seen on any result.
                                    foreach (string key in rs.Properties.PropertyNames)
                                    {
                                        if (!(allpropertylist1.Contains(key)))
                                        {
                                            allpropertylist1.Add(key);
                                        }
                                    }
                                }
                                // Every column is typed as string, because each value is stored as
                                // its ToString form.
                                foreach (string str in allpropertylist1)
                                {
                                    ResultedGridview.Columns.Add(str, Type.GetType("System.String"));
                                }
                                //Declaring the variable for columnindex for traversing the columns

                                int intRowIndex = 0;


                                // Fails with an exception, which is logged, if objfrmStatusUpdater
                                // was not set.
                                objfrmStatusUpdater.TotalItemsCount = objSearchResultCollection.Count;

                                foreach (SearchResult rs in objSearchResultCollection)
                                {
                                    // Rows are added and then addressed by intRowIndex, which
                                    // starts at 0 and goes up by one per result.
                                    ResultedGridview.Rows.Add();

                                    for (int intColumnIndex = 0; ResultedGridview.Columns.Count > intColumnIndex; intColumnIndex++)
                                    {
                                        // The caption holds the property name because each column
                                        // was created with that name.
                                        string strPropertyName = ResultedGridview.Columns[intColumnIndex].Caption;

                                        if (rs.Properties.Contains(strPropertyName))
                                        {
                                            if (!Information.IsDBNull(rs.Properties[strPropertyName]))
                                            {
                                                // objectclass has several values; only the last one
                                                // is written, and only when it equals "user"
                                                // ignoring case, so other object classes leave the
                                                // cell empty.
                                                if (strPropertyName == "objectclass")
                                                {
                                                    var listofcount = rs.Properties[strPropertyName];
                                                    // For values such as top, person,
                                                    // organizationalPerson, user, the last value is
                                                    // "user" and is stored.
                                                    if (listofcount[listofcount.Count - 1].ToString().ToLower() == "user")
                                                    {
                                                        ResultedGridview.Rows[intRowIndex][intColumnIndex] = rs.Properties[strPropertyName][listofcount.Count - 1].ToString();
                                                    }

                                                }
                                                else
                                                {
                                                    // Only the first value of a multi-valued property is
                                                    // kept.
                                                    ResultedGridview.Rows[intRowIndex][intColumnIndex] = rs.Properties[strPropertyName][0].ToString();

                                                }
                                            }
                                        }
                                    }

                                    intRowIndex = intRowIndex + 1;
                                }

                                objSearchResultCollection.Dispose();


                            }
                        }
                        objRootDSE.Close();
                        objRootDSE.Dispose();

                    }
                }
                // Success and failure both return nothing; the caller sees a failure only through
                // a table with no columns or no rows.
                return;
            }

            catch (Exception ex)
            {
                // Any failure, including a bind error first raised at FindAll, is logged and the
                // table keeps whatever columns and rows were added before it.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strModuleName, "Create SQL Lite Database", ex.Message);
                return;
            }

            finally
            {
                // The cleanup runs on every exit path, releasing the results, the bound entry and
                // the searcher.
                if (objSearchResultCollection != null)
                {
                    objSearchResultCollection.Dispose();
                    objSearchResultCollection = null;
                }
                if (objRootDSE != null)
                {
                    objRootDSE.Close();
                    objRootDSE.Dispose();
                    objRootDSE = null;
                }
                if (objDirectorySearcher != null)
                {
                    objDirectorySearcher.Dispose();
                    objDirectorySearcher = null;
                }

            }
        }



        #endregion
        #endregion
    }

}
