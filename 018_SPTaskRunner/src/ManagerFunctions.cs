/*
 * Works out which database tables belong to a report, named by its category and ID, and runs a
 * StringTable statement against each of those tables. It also creates a single table from stored
 * definition text when that table is missing, and runs a statement over every table of one SQL
 * Server database. A DBType code picks the provider: 0 drives the OleDbConnection, 1 the
 * SqlConnection, and 2 the SQLiteConnection. Callers pass all three connections, and only the
 * matching one needs to be open. GetTableNames feeds ClearData. ClearData, CheckAndCreateTable and
 * ClearTableContent log failures instead of throwing. GetData hands its arguments to SPTaskRunner
 * and then settles Valuestore.RecipientCollection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using ZalvaVik;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using App.Strings;
namespace SPTaskRunner
{
    /// <summary>
    /// Holds no per-instance state. The instance methods use only their arguments, StringTable,
    /// Common, and the shared Valuestore and SPTaskRunner members, so one instance can serve any
    /// number of calls. Callers must keep the DBType code consistent with the connection they
    /// opened. Each method picks its provider from the code alone and never looks at which
    /// connection object is non-null, apart from the single any-connection test at the top of
    /// CheckAndCreateTable.
    /// </summary>
    public class ManagerFunctions
    {
        #region Private Const
 
        private const string bg = "ManagerFunctions";
        #endregion Private Const


        #region clear database and table functions
        //-----------------------------------------------------------------------------------------------------------------------------------
        public void ClearData(string ReportID, string ReportCategory, string ReportName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            // The whole loop sits inside one try. A failure on any table therefore stops the run
            // for every table after it in the list. Tables already handled keep the effect of
            // their statement, and the error is only written to the log, never passed back to the
            // caller.
            try
            {
                string strSQLStatement = string.Empty;
                // GetTableNames always replaces the list through its out parameter, so TableNames
                // is never null after this call. An unrecognised category or ID gives an empty
                // list, and the method then runs no statement and logs nothing.
                List<string> TableNames = null;
                GetTableNames(ReportID, ReportCategory, ReportName, out TableNames);

                // The DBType code picks one provider branch. 0 goes to OleDb and 1 goes to SQL
                // Server. Any other value, not only 2, falls to the final else branch and is
                // treated as SQLite there.
                if (DBType == Convert.ToInt16(0))
                {
                    // Names are handled in the order GetTableNames added them. Nothing removes
                    // duplicates, so a name listed twice would be processed twice.
                    foreach (string TableName in TableNames)
                    {
                        // A table is touched only if its name is non-empty and the existence check
                        // for this provider confirms the table is there. A report whose tables
                        // were never created therefore passes through with no statement run and no
                        // error. The oledbconn and liteConn arguments are passed to the check
                        // alongside the connection for this branch.
                        if (!(string.IsNullOrEmpty(TableName)) && (Common.DoesTableExistInDatabase(TableName, connection, oledbconn, liteConn, Convert.ToInt16(0))))
                        {
                            // The statement is a StringTable prefix, the bare table name and a
                            // StringTable suffix joined together. The name is inserted exactly as
                            // GetTableNames returned it, with no quoting or bracketing added here.
                            // CommandTimeout 0 removes the provider's time limit, so a
                            // long-running statement on a large table is not cut off.
                            OleDbCommand cmd_CreateTable = new OleDbCommand(StringTable.TextSegment124() + TableName + StringTable.LoadString308(), oledbconn) { CommandTimeout = 0 };
                            // The affected-row count that ExecuteNonQuery returns is discarded.
                            // Success is judged only by the absence of an exception.
                            cmd_CreateTable.ExecuteNonQuery();
                            // Dispose runs only after a successful execution. The connection
                            // itself stays open and remains the caller's to close.
                            cmd_CreateTable.Dispose();
                        }
                    }
                }
                else if (DBType == Convert.ToInt16(1))
                {
                    foreach (string TableName in TableNames)
                    {
                        // Same rule as the OleDb branch, but the existence check is asked about
                        // code 1 and the command goes through the SqlConnection.
                        if (!(string.IsNullOrEmpty(TableName)) && (Common.DoesTableExistInDatabase(TableName, connection, oledbconn, liteConn, Convert.ToInt16(1))))
                        {
                            // The prefix and suffix entries are the same ones used for all three
                            // providers. Their combined text must therefore be valid for OleDb,
                            // SQL Server and SQLite alike.
                            SqlCommand cmd_CreateTable = new SqlCommand(StringTable.TextSegment124() + TableName + StringTable.LoadString308(), connection) { CommandTimeout = 0 };
                            cmd_CreateTable.ExecuteNonQuery();
                            cmd_CreateTable.Dispose();
                        }
                    }
                }
                else
                {
                    foreach (string TableName in TableNames)
                    {
                        // The existence check is asked about code 2 even when DBType held some
                        // value other than 0, 1 or 2. This is how such values end up being handled
                        // as SQLite.
                        if (!(string.IsNullOrEmpty(TableName)) && (Common.DoesTableExistInDatabase(TableName, connection, oledbconn, liteConn, Convert.ToInt16(2))))
                        {
                            // The SQLite command is given the same zero timeout as the other two
                            // branches, and is otherwise built exactly as they are.
                            SQLiteCommand cmd_CreateTable = new SQLiteCommand(StringTable.TextSegment124() + TableName + StringTable.LoadString308(), liteConn) { CommandTimeout = 0 };
                            cmd_CreateTable.ExecuteNonQuery();
                            cmd_CreateTable.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs two StringTable strings and the exception's message only. The stack trace
                // and the table being processed are not recorded. Because nothing is rethrown, the
                // caller cannot tell that processing stopped partway through the list.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt26838Len32(), StringTable.TextSegment125(), ex.Message.ToString());
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------------------
        public static void GetTableNames(string ReportId, string ReportCategory, string ReportName, out List<string> TableNames)
        {
            // Assigned before any test, so every path, including an unknown category, hands back
            // an empty list rather than null.
            TableNames = new List<string>();
            // A null ReportCategory is simply unequal to every value here. It drops through all
            // the branches and leaves the list empty.
            if (ReportCategory == StringTable.TextSegment013() || ReportCategory == StringTable.LoadString326())
            {
                // Some case constants in this method exceed Int32.MaxValue, so ComputeHash must
                // return a type that can hold them. The switch only narrows the candidates; the
                // equality test inside each case makes the decision.
                switch (Fnv1aHasher.ComputeHash(ReportId))
                {
                    // Six cases in this group have this exact shape and add the same two tables in
                    // the same order. Clearing any one of those six reports therefore touches
                    // tables the other five also list.
                    case 39561250:
                        // The full comparison is what actually selects the ID. Without it, any
                        // string that happened to share this hash value would inherit these
                        // tables.
                        if (ReportId == StringTable.TextSegment021())
                        {
                            // Most lists in this group start with this same table. ClearData
                            // processes names in list order, so this shared table is always
                            // handled before the second name.
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        }
                        // Every case ends in break, because C# does not allow control to fall from
                        // one non-empty case into the next.
                        break;
                    case 56338869:
                        if (ReportId == StringTable.TextSegment022())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        }
                        break;
                    case 73116488:
                        if (ReportId == StringTable.TextSegment019())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        }
                        break;
                    case 89894107:
                        if (ReportId == StringTable.TextSegment020())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        }
                        break;
                    case 106671726:
                        if (ReportId == StringTable.TextSegment017())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        }
                        break;
                    case 123449345:
                        if (ReportId == StringTable.TextSegment018())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        }
                        break;
                    // This ID, and the one in the 190559821 case, list only the shared first table
                    // with no second table after it.
                    case 140226964:
                        if (ReportId == StringTable.TextSegment015())
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                        break;
                    // Pairs the shared first table with a different second table from the one the
                    // six cases above use.
                    case 157004583:
                        if (ReportId == StringTable.TextSegment016())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt37604Len24());
                        }
                        break;
                    case 190559821:
                        if (ReportId == StringTable.TextSegment014())
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                        break;
                    case 1432369308:
                        if (ReportId == StringTable.TextSegment032())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt10162Len22());
                        }
                        break;
                    case 1449146927:
                        if (ReportId == StringTable.TextSegment031())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt250Len46());
                        }
                        break;
                    case 1499479784:
                        if (ReportId == StringTable.TextSegment028())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt90858Len42());
                        }
                        break;
                    // The only ID in this group that lists three tables. ClearData handles all
                    // three in the order they are added here.
                    case 1516257403:
                        if (ReportId == StringTable.TextSegment027())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                            TableNames.Add(StringTable.DecodeAt10162Len22());
                        }
                        break;
                    case 1533035022:
                        if (ReportId == StringTable.TextSegment030())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt73578Len46());
                        }
                        break;
                    // This case and the 1566590260, 1616923117 and 1600145498 cases list only the
                    // second shared table. Clearing such a report leaves the first shared table
                    // untouched.
                    case 1549812641:
                        if (ReportId == StringTable.TextSegment029())
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        break;
                    case 1566590260:
                        if (ReportId == StringTable.TextSegment024())
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        break;
                    case 1583367879:
                        if (ReportId == StringTable.TextSegment023())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt8230Len34());
                        }
                        break;
                    // The cases need not be in numeric order. A switch matches on the value alone,
                    // so 1616923117 can appear before 1600145498 without changing behaviour.
                    case 1616923117:
                        if (ReportId == StringTable.TextSegment025())
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        break;
                    case 1600145498:
                        if (ReportId == StringTable.TextSegment026())
                            TableNames.Add(StringTable.DecodeAt31240Len24());
                        break;
                    case 3428361516:
                        if (ReportId == StringTable.TextSegment033())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt18018Len34());
                        }
                        break;
                }
            }
            else if (ReportCategory == StringTable.TextSegment034() || ReportCategory == StringTable.LoadString336())
            {
                switch (Fnv1aHasher.ComputeHash(ReportId))
                {
                    // The only ID in this group whose list holds this table alone. The next three
                    // cases list a different table first and this one second.
                    case 4114300928:
                        if (ReportId == StringTable.TextSegment040())
                            TableNames.Add(StringTable.DecodeAt12148Len36());
                        break;
                    case 4131078547:
                        if (ReportId == StringTable.TextSegment039())
                        {
                            TableNames.Add(StringTable.DecodeAt74328Len30());
                            TableNames.Add(StringTable.DecodeAt12148Len36());
                        }
                        break;
                    case 4147856166:
                        if (ReportId == StringTable.TextSegment038())
                        {
                            TableNames.Add(StringTable.DecodeAt74328Len30());
                            TableNames.Add(StringTable.DecodeAt12148Len36());
                        }
                        break;
                    case 4164633785:
                        if (ReportId == StringTable.TextSegment037())
                        {
                            TableNames.Add(StringTable.DecodeAt74328Len30());
                            TableNames.Add(StringTable.DecodeAt12148Len36());
                        }
                        break;
                    // Pairs the group's usual first table with a table that no other ID in this
                    // method lists.
                    case 4181411404:
                        if (ReportId == StringTable.TextSegment041())
                        {
                            TableNames.Add(StringTable.DecodeAt74328Len30());
                            TableNames.Add(StringTable.DecodeAt16654Len26());
                        }
                        break;
                    // This case and the next list just the group's usual first table and nothing
                    // else.
                    case 4198189023:
                        if (ReportId == StringTable.TextSegment036())
                            TableNames.Add(StringTable.DecodeAt74328Len30());
                        break;
                    case 4214966642:
                        if (ReportId == StringTable.TextSegment035())
                            TableNames.Add(StringTable.DecodeAt74328Len30());
                        break;
                }
            }
            else if (ReportCategory == StringTable.TextSegment042() || ReportCategory == StringTable.LoadString327())
            {
                switch (Fnv1aHasher.ComputeHash(ReportId))
                {
                    case 4047882000:
                        if (ReportId == StringTable.TextSegment045())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt28780Len30());
                        }
                        break;
                    case 4064659619:
                        if (ReportId == StringTable.TextSegment044())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt3018Len28());
                        }
                        break;
                    case 4081437238:
                        if (ReportId == StringTable.TextSegment043())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt41998Len24());
                        }
                        break;
                    // This ID and the one in the 4215658190 case map to the same two tables.
                    // Clearing either report processes the same tables as clearing the other.
                    case 4114992476:
                        if (ReportId == StringTable.TextSegment049())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt42596Len30());
                        }
                        break;
                    case 4131770095:
                        if (ReportId == StringTable.TextSegment048())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt9086Len24());
                        }
                        break;
                    case 4148547714:
                        if (ReportId == StringTable.TextSegment047())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt21604Len22());
                        }
                        break;
                    case 4165325333:
                        if (ReportId == StringTable.TextSegment046())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt62006Len24());
                        }
                        break;
                    // Lists one table, without the shared first table that most of this group
                    // adds.
                    case 4208788556:
                        if (ReportId == StringTable.TextSegment054())
                            TableNames.Add(StringTable.TextSegment058());
                        break;
                    case 4215658190:
                        if (ReportId == StringTable.TextSegment051())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.DecodeAt42596Len30());
                        }
                        break;
                    case 4232435809:
                        if (ReportId == StringTable.TextSegment050())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.TextSegment055());
                        }
                        break;
                    case 4242343794:
                        if (ReportId == StringTable.TextSegment052())
                        {
                            TableNames.Add(StringTable.DecodeAt10334Len28());
                            TableNames.Add(StringTable.TextSegment056());
                        }
                        break;
                    case 4259121413:
                        if (ReportId == StringTable.TextSegment053())
                            TableNames.Add(StringTable.TextSegment057());
                        break;
                }
            }
            else if (ReportCategory == StringTable.TextSegment059() || ReportCategory == StringTable.LoadString330())
            {
                switch (Fnv1aHasher.ComputeHash(ReportId))
                {
                    case 218767991:
                        if (ReportId == StringTable.TextSegment060())
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                        break;
                    case 235545610:
                        if (ReportId == StringTable.TextSegment061())
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                        break;
                    case 134879896:
                        if (ReportId == StringTable.TextSegment062())
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                        break;
                    case 151657515:
                        if (ReportId == StringTable.TextSegment063())
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                        break;
                    case 168435134:
                        if (ReportId == StringTable.TextSegment064())
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                        break;
                    case 185212753:
                        if (ReportId == StringTable.TextSegment065())
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                        break;
                    case 84547039:
                        if (ReportId == StringTable.TextSegment066())
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                        break;
                    // The only ID in this group whose single table is not the group's common one.
                    case 252323229:
                        if (ReportId == StringTable.TextSegment067())
                            TableNames.Add(StringTable.DecodeAt8116Len44());
                        break;
                    // Lists the group's common table and then a second one. Both are processed,
                    // the common one first.
                    case 67769420:
                        if (ReportId == StringTable.TextSegment068())
                        {
                            TableNames.Add(StringTable.DecodeAt26490Len48());
                            TableNames.Add(StringTable.DecodeAt5922Len46());
                        }
                        break;
                }
            }
            else if (ReportCategory == StringTable.TextSegment069() || ReportCategory == StringTable.LoadString334())
            {
                switch (Fnv1aHasher.ComputeHash(ReportId))
                {
                    case 1868468816:
                        if (ReportId == StringTable.TextSegment070())
                            TableNames.Add(StringTable.DecodeAt15008Len36());
                        break;
                    case 1918801673:
                        if (ReportId == StringTable.TextSegment071())
                            TableNames.Add(StringTable.DecodeAt15008Len36());
                        break;
                    case 1952356911:
                        if (ReportId == StringTable.TextSegment072())
                            TableNames.Add(StringTable.DecodeAt15008Len36());
                        break;
                    case 1935579292:
                        if (ReportId == StringTable.TextSegment073())
                            TableNames.Add(StringTable.DecodeAt15008Len36());
                        break;
                    case 1985912149:
                        if (ReportId == StringTable.TextSegment074())
                            TableNames.Add(StringTable.DecodeAt15008Len36());
                        break;
                    case 1969134530:
                        if (ReportId == StringTable.TextSegment075())
                            TableNames.Add(StringTable.DecodeAt15008Len36());
                        break;
                    case 1902024054:
                        if (ReportId == StringTable.TextSegment076())
                            TableNames.Add(StringTable.DecodeAt6854Len32());
                        break;
                }
            }
            else if (ReportCategory == StringTable.TextSegment077() || ReportCategory == StringTable.LoadString332())
            {
                switch (Fnv1aHasher.ComputeHash(ReportId))
                {
                    case 50261526:
                        if (ReportId == StringTable.TextSegment086())
                        {
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                            TableNames.Add(StringTable.DecodeAt66226Len44());
                        }
                        break;
                    case 67039145:
                        if (ReportId == StringTable.TextSegment083())
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                        break;
                    case 150927240:
                        if (ReportId == StringTable.TextSegment084())
                            TableNames.Add(StringTable.DecodeAt67936Len34());
                        break;
                    case 167704859:
                        if (ReportId == StringTable.TextSegment079())
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                        break;
                    case 184482478:
                        if (ReportId == StringTable.TextSegment078())
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                        break;
                    case 218037716:
                        if (ReportId == StringTable.TextSegment082())
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                        break;
                    case 234815335:
                        if (ReportId == StringTable.TextSegment081())
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                        break;
                    case 251592954:
                        if (ReportId == StringTable.TextSegment080())
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                        break;
                    case 268370573:
                        if (ReportId == StringTable.TextSegment085())
                        {
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                            TableNames.Add(StringTable.DecodeAt3836Len34());
                        }
                        break;
                    // Lists only the table that the 268370573 case adds second. Clearing this
                    // report touches that table but not the group's shared one.
                    case 3949233044:
                        if (ReportId == StringTable.TextSegment089())
                            TableNames.Add(StringTable.DecodeAt3836Len34());
                        break;
                    // This case and the next map to identical two-table lists.
                    case 3982788282:
                        if (ReportId == StringTable.TextSegment087())
                        {
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                            TableNames.Add(StringTable.DecodeAt4962Len32());
                        }
                        break;
                    case 3999565901:
                        if (ReportId == StringTable.TextSegment088())
                        {
                            TableNames.Add(StringTable.DecodeAt13514Len38());
                            TableNames.Add(StringTable.DecodeAt4962Len32());
                        }
                        break;
                }
            }
            else if (ReportCategory == StringTable.TextSegment090() || ReportCategory == StringTable.TextSegment091())
            {
                // A null ReportId fails every comparison in this chain and leaves the list empty.
                if (ReportId == StringTable.TextSegment092())
                    TableNames.Add(StringTable.DecodeAt58146Len40());
                else if (ReportId == StringTable.TextSegment093())
                    TableNames.Add(StringTable.DecodeAt15070Len36());
                else if (ReportId == StringTable.TextSegment094())
                    TableNames.Add(StringTable.DecodeAt92618Len34());
                else if (ReportId == StringTable.TextSegment095())
                    TableNames.Add(StringTable.DecodeAt35898Len46());
            }
            else if (ReportCategory == StringTable.TextSegment096() || ReportCategory == StringTable.TextSegment097() || ReportCategory == StringTable.TextSegment098())
            {
                if (ReportId == StringTable.TextSegment099())
                    TableNames.Add(StringTable.DecodeAt55440Len50());
                else if (ReportId == StringTable.TextSegment100())
                    TableNames.Add(StringTable.DecodeAt22778Len36());
                else if (ReportId == StringTable.TextSegment101())
                    TableNames.Add(StringTable.DecodeAt33210Len54());
                else if (ReportId == StringTable.TextSegment102())
                    TableNames.Add(StringTable.DecodeAt28700Len54());
            }
            else if (ReportCategory == StringTable.TextSegment103())
            {
                if (ReportId == StringTable.TextSegment104())
                    TableNames.Add(StringTable.DecodeAt52598Len18());
            }
            else if (ReportCategory == StringTable.TextSegment105())
            {
                if (ReportId == StringTable.TextSegment106())
                    TableNames.Add(StringTable.DecodeAt18418Len26());
            }
            else if (ReportCategory == StringTable.TextSegment107())
            {
                if (ReportId == StringTable.TextSegment108())
                    TableNames.Add(StringTable.DecodeAt8224Len40());
            }
            else if (ReportCategory == StringTable.TextSegment109())
            {
                if (ReportId == StringTable.TextSegment110())
                    TableNames.Add(StringTable.TextSegment111());
            }
            else if (ReportCategory == StringTable.TextSegment112())
            {
                if (ReportId == StringTable.TextSegment113())
                    TableNames.Add(StringTable.TextSegment114());
            }
            else if (ReportCategory == StringTable.TextSegment115() || ReportCategory == StringTable.TextSegment116())
            {
                switch (Fnv1aHasher.ComputeHash(ReportId))
                {
                    case 836634836:
                        if (ReportId == StringTable.LoadString014())
                            TableNames.Add(StringTable.LoadString337());
                        break;
                    case 954348818:
                        if (ReportId == StringTable.TextSegment121())
                            TableNames.Add(StringTable.DecodeAt18418Len54());
                        break;
                    case 1291128349:
                        if (ReportId == StringTable.LoadString012())
                            TableNames.Add(StringTable.LoadString338());
                        break;
                    case 2183687894:
                        if (ReportId == StringTable.LoadString010())
                            TableNames.Add(StringTable.LoadString337());
                        break;
                    case 2640779794:
                        // This ID and the one in the 3792949655 case share the same single table.
                        if (ReportId == StringTable.TextSegment118())
                            TableNames.Add(StringTable.DecodeAt101856Len58());
                        break;
                    case 2859869279:
                        if (ReportId == StringTable.TextSegment120())
                            TableNames.Add(StringTable.DecodeAt18418Len54());
                        break;
                    case 3006647095:
                        if (ReportId == StringTable.LoadString013())
                            TableNames.Add(StringTable.LoadString339());
                        break;
                    case 3221556739:
                        if (ReportId == StringTable.TextSegment122())
                            TableNames.Add(StringTable.LoadString338());
                        break;
                    case 3249827305:
                        if (ReportId == StringTable.TextSegment123())
                            TableNames.Add(StringTable.LoadString339());
                        break;
                    // The only case in this method that lists seven tables. ClearData checks each
                    // one for existence separately, so a missing table is skipped and the rest are
                    // still processed.
                    case 3661610570:
                        if (ReportId == StringTable.LoadString009())
                        {
                            TableNames.Add(StringTable.DecodeAt96298Len52());
                            TableNames.Add(StringTable.DecodeAt23698Len60());
                            TableNames.Add(StringTable.DecodeAt64940Len52());
                            TableNames.Add(StringTable.DecodeAt3146Len46());
                            TableNames.Add(StringTable.DecodeAt21024Len58());
                            TableNames.Add(StringTable.DecodeAt80462Len56());
                            TableNames.Add(StringTable.DecodeAt24994Len56());
                        }
                        break;
                    case 3715358154:
                        if (ReportId == StringTable.LoadString011())
                            TableNames.Add(StringTable.LoadString337());
                        break;
                    case 3792949655:
                        if (ReportId == StringTable.TextSegment119())
                            TableNames.Add(StringTable.DecodeAt101856Len58());
                        break;
                    case 3912981762:
                        if (ReportId == StringTable.TextSegment117())
                            TableNames.Add(StringTable.LoadString337());
                        break;
                }
            }
        }
        /// <summary>
        /// Creates TableName from stored definition text when the existence check reports it
        /// absent. For most tables on SQL Server or SQLite, it also runs a second stored statement
        /// right after. It does nothing if all three connections are null, if the table already
        /// exists, or if the connection matching DBType is not Open. The table is identified by
        /// hashing its name and confirming with an exact match, and the statement text is then
        /// picked by DBType. CallingFunctionName only labels the log entry on failure.
        /// </summary>
        public void CheckAndCreateTable(string TableName, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType, string CallingFunctionName)
        {
            // Both statements start empty. The second one stays empty for DBType 0 and for tables
            // that have no second statement. The execution code below tests for that emptiness to
            // decide whether to run it.
            string strSQLStatement = string.Empty;
            string idxstrSQLStatement = string.Empty;
            try
            {
                // Only requires that some connection be non-null, not the one matching DBType.
                // With DBType 1 and only oledbconn supplied, this test passes. If execution then
                // reaches the State check, reading State on the null SqlConnection throws, and the
                // catch below logs it.
                if ((Connection != null) || (oledbconn != null) || (liteConn != null))
                {
                    // An existing table is left exactly as it is, whatever its columns. The stored
                    // text is applied only when the table is absent, so a changed definition never
                    // reaches a database where the table already exists.
                    if (!(Common.DoesTableExistInDatabase(TableName, Connection, oledbconn, liteConn, DBType)))
                    {
                        // The hash narrows the name to one case, and the == test inside that case
                        // confirms it. Only an exact, case-sensitive match of the name selects a
                        // definition.
                        switch (Fnv1aHasher.ComputeHash(TableName))
                        {
                            // Most cases follow one pattern. DBType 0 gets a table statement only.
                            // DBType 1 and 2 each get their own table statement and share one
                            // second statement. A DBType outside 0 to 2 matches none of the
                            // branches and leaves both strings as they were.
                            case 2054835985:
                                if (TableName == StringTable.DecodeAt10334Len28())
                                {
                                    // The OleDb branch never sets a second statement in any case
                                    // of this switch, so for DBType 0 only the table statement is
                                    // ever run.
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt152170Len1604();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        // SQL Server and SQLite get different table text. The
                                        // second statement assigned next is the same entry for
                                        // both, so that text must be accepted by both engines.
                                        strSQLStatement = StringTable.DecodeAt137350Len1916();
                                        idxstrSQLStatement = StringTable.DecodeAt17834Len122();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt10308Len1616();
                                        idxstrSQLStatement = StringTable.DecodeAt17834Len122();
                                    }
                                }
                                break;
                            case 1550379095:
                                if (TableName == StringTable.DecodeAt74328Len30())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt160456Len1606();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt86552Len1918();
                                        idxstrSQLStatement = StringTable.DecodeAt94720Len124();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt175084Len1618();
                                        idxstrSQLStatement = StringTable.DecodeAt94720Len124();
                                    }
                                }
                                break;
                            case 496895689:
                                if (TableName == StringTable.DecodeAt37604Len24())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt103474Len476();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt82012Len538();
                                        idxstrSQLStatement = StringTable.DecodeAt57996Len118();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt51222Len488();
                                        idxstrSQLStatement = StringTable.DecodeAt57996Len118();
                                    }
                                }
                                break;
                            // GetTableNames never returns this name. This definition is used only
                            // when a caller passes the name in directly.
                            case 2504211698:
                                if (TableName == StringTable.DecodeAt7416Len30())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt154164Len458();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt7390Len510();
                                        idxstrSQLStatement = StringTable.DecodeAt115186Len124();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt164032Len470();
                                        idxstrSQLStatement = StringTable.DecodeAt115186Len124();
                                    }
                                }
                                break;
                            case 1342126945:
                                if (TableName == StringTable.DecodeAt31240Len24())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt139296Len2164();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt43686Len2296();
                                        idxstrSQLStatement = StringTable.DecodeAt119978Len118();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt112384Len2166();
                                        idxstrSQLStatement = StringTable.DecodeAt119978Len118();
                                    }
                                }
                                break;
                            case 105071612:
                                if (TableName == StringTable.DecodeAt8230Len34())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt19026Len488();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt58632Len558();
                                        idxstrSQLStatement = StringTable.DecodeAt156998Len128();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt148232Len488();
                                        idxstrSQLStatement = StringTable.DecodeAt156998Len128();
                                    }
                                }
                                break;
                            case 3021900458:
                                if (TableName == StringTable.DecodeAt10162Len22())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt124864Len1262();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt70752Len1274();
                                        idxstrSQLStatement = StringTable.DecodeAt10100Len116();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt55490Len1244();
                                        idxstrSQLStatement = StringTable.DecodeAt10100Len116();
                                    }
                                }
                                break;
                            case 1653865556:
                                if (TableName == StringTable.DecodeAt18018Len34())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt130696Len1258();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt75204Len1270();
                                        idxstrSQLStatement = StringTable.DecodeAt17956Len128();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt120386Len1240();
                                        idxstrSQLStatement = StringTable.DecodeAt17956Len128();
                                    }
                                }
                                break;
                            case 3562569561:
                                if (TableName == StringTable.DecodeAt90858Len42())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt136624Len452();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt115336Len504();
                                        idxstrSQLStatement = StringTable.DecodeAt96136Len136();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt90832Len464();
                                        idxstrSQLStatement = StringTable.DecodeAt96136Len136();
                                    }
                                }
                                break;
                            case 2419873290:
                                if (TableName == StringTable.DecodeAt250Len46())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt68916Len644();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt39782Len716();
                                        idxstrSQLStatement = StringTable.DecodeAt6386Len140();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt224Len656();
                                        idxstrSQLStatement = StringTable.DecodeAt6386Len140();
                                    }
                                }
                                break;
                            case 4088361094:
                                if (TableName == StringTable.DecodeAt73578Len46())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt155994Len818();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt111428Len810();
                                        idxstrSQLStatement = StringTable.DecodeAt80294Len140();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt73552Len770();
                                        idxstrSQLStatement = StringTable.DecodeAt80294Len140();
                                    }
                                }
                                break;
                            case 4054090259:
                                if (TableName == StringTable.DecodeAt16654Len26())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt38312Len478();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt16628Len540();
                                        idxstrSQLStatement = StringTable.DecodeAt174228Len120();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt170516Len490();
                                        idxstrSQLStatement = StringTable.DecodeAt174228Len120();
                                    }
                                }
                                break;
                            case 3815820033:
                                if (TableName == StringTable.DecodeAt12148Len36())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt146500Len1368();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt83498Len1452();
                                        idxstrSQLStatement = StringTable.DecodeAt19514Len130();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt12122Len1352();
                                        idxstrSQLStatement = StringTable.DecodeAt19514Len130();
                                    }
                                }
                                break;
                            // SQL Server and SQLite use the very same table statement here, as
                            // well as the same second statement, so one text serves both engines.
                            case 1487665645:
                                if (TableName == StringTable.DecodeAt41998Len24())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt133954Len1042();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt89586Len1040();
                                        idxstrSQLStatement = StringTable.DecodeAt41936Len118();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt89586Len1040();
                                        idxstrSQLStatement = StringTable.DecodeAt41936Len118();
                                    }
                                }
                                break;
                            // Defines a table statement only for DBType 1 and 2, and no second
                            // statement for either. GetTableNames never returns this name.
                            case 2186653404:
                                if (TableName == StringTable.DecodeAt34252Len34())
                                {
                                    if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt34226Len1438();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt154756Len1238();
                                    }
                                }
                                break;
                            case 143256618:
                                if (TableName == StringTable.DecodeAt3018Len28())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt97224Len1046();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt132012Len1044();
                                        idxstrSQLStatement = StringTable.DecodeAt2956Len122();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt178034Len1034();
                                        idxstrSQLStatement = StringTable.DecodeAt2956Len122();
                                    }
                                }
                                break;
                            case 981708898:
                                if (TableName == StringTable.DecodeAt28780Len30())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt28754Len1048();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt84974Len1046();
                                        idxstrSQLStatement = StringTable.DecodeAt37746Len124();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt31520Len1036();
                                        idxstrSQLStatement = StringTable.DecodeAt37746Len124();
                                    }
                                }
                                break;
                            case 4041062293:
                                if (TableName == StringTable.DecodeAt62006Len24())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt61980Len1042();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt117684Len1040();
                                        idxstrSQLStatement = StringTable.DecodeAt74370Len118();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt69560Len1030();
                                        idxstrSQLStatement = StringTable.DecodeAt74370Len118();
                                    }
                                }
                                break;
                            case 2429107873:
                                if (TableName == StringTable.DecodeAt21604Len22())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt21578Len1040();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt159392Len1038();
                                        idxstrSQLStatement = StringTable.DecodeAt108354Len116();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt105630Len1028();
                                        idxstrSQLStatement = StringTable.DecodeAt108354Len116();
                                    }
                                }
                                break;
                            case 3315880155:
                                if (TableName == StringTable.DecodeAt9086Len24())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt59284Len1042();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt9060Len1040();
                                        idxstrSQLStatement = StringTable.DecodeAt147868Len118();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt141658Len1030();
                                        idxstrSQLStatement = StringTable.DecodeAt147868Len118();
                                    }
                                }
                                break;
                            case 714141403:
                                if (TableName == StringTable.DecodeAt42596Len30())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt94866Len1146();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt42570Len1076();
                                        idxstrSQLStatement = StringTable.DecodeAt176850Len124();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt171708Len1036();
                                        idxstrSQLStatement = StringTable.DecodeAt176850Len124();
                                    }
                                }
                                break;
                            case 187908554:
                                if (TableName == StringTable.DecodeAt26490Len48())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt122500Len1550();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt52774Len1554();
                                        idxstrSQLStatement = StringTable.DecodeAt167638Len142();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt29802Len1404();
                                        idxstrSQLStatement = StringTable.DecodeAt167638Len142();
                                    }
                                }
                                break;
                            case 3133158798:
                                if (TableName == StringTable.DecodeAt8116Len44())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt98314Len554();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt72892Len558();
                                        idxstrSQLStatement = StringTable.DecodeAt47792Len138();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt40622Len508();
                                        idxstrSQLStatement = StringTable.DecodeAt47792Len138();
                                    }
                                }
                                break;
                            case 699938044:
                                if (TableName == StringTable.DecodeAt5922Len46())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt66596Len680();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt169840Len676();
                                        idxstrSQLStatement = StringTable.DecodeAt136302Len140();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt129398Len616();
                                        idxstrSQLStatement = StringTable.DecodeAt136302Len140();
                                    }
                                }
                                break;
                            case 1610956630:
                                if (TableName == StringTable.DecodeAt15008Len36())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt148818Len1652();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt26878Len1656();
                                        idxstrSQLStatement = StringTable.DecodeAt135912Len130();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt127818Len1496();
                                        idxstrSQLStatement = StringTable.DecodeAt135912Len130();
                                    }
                                }
                                break;
                            case 1513665098:
                                if (TableName == StringTable.DecodeAt6854Len32())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt65344Len542();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt39190Len546();
                                        idxstrSQLStatement = StringTable.DecodeAt15548Len126();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt6828Len496();
                                        idxstrSQLStatement = StringTable.DecodeAt15548Len126();
                                    }
                                }
                                break;
                            case 1451379436:
                                if (TableName == StringTable.DecodeAt13514Len38())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt168178Len1646();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt93070Len1650();
                                        idxstrSQLStatement = StringTable.DecodeAt19668Len132();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt13488Len1520();
                                        idxstrSQLStatement = StringTable.DecodeAt19668Len132();
                                    }
                                }
                                break;
                            case 2643854684:
                                if (TableName == StringTable.DecodeAt67936Len34())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt158648Len614();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt101108Len618();
                                        idxstrSQLStatement = StringTable.DecodeAt72758Len128();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt67910Len558();
                                        idxstrSQLStatement = StringTable.DecodeAt72758Len128();
                                    }
                                }
                                break;
                            case 3997479148:
                                if (TableName == StringTable.DecodeAt3836Len34())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt41130Len806();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt3810Len810();
                                        idxstrSQLStatement = StringTable.DecodeAt150954Len128();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt144002Len730();
                                        idxstrSQLStatement = StringTable.DecodeAt150954Len128();
                                    }
                                }
                                break;
                            case 984286683:
                                if (TableName == StringTable.DecodeAt66226Len44())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt109050Len434();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt92172Len436();
                                        idxstrSQLStatement = StringTable.DecodeAt72606Len138();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt66200Len396();
                                        idxstrSQLStatement = StringTable.DecodeAt72606Len138();
                                    }
                                }
                                break;
                            case 3049659997:
                                if (TableName == StringTable.DecodeAt4962Len32())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt47930Len928();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt4936Len874();
                                        idxstrSQLStatement = StringTable.DecodeAt148106Len126();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt142830Len844();
                                        idxstrSQLStatement = StringTable.DecodeAt148106Len126();
                                    }
                                }
                                break;
                            // This case and the next three give each DBType a table statement
                            // only, with no second statement for any engine.
                            case 2673142978:
                                if (TableName == StringTable.DecodeAt58146Len40())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt104898Len528();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt80524Len506();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt58120Len496();
                                    }
                                }
                                break;
                            case 4167534369:
                                if (TableName == StringTable.DecodeAt15070Len36())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt33724Len386();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt17308Len372();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt15044Len362();
                                    }
                                }
                                break;
                            case 284717098:
                                if (TableName == StringTable.DecodeAt92618Len34())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt177344Len690();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt135010Len660();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt106658Len650();
                                    }
                                }
                                break;
                            case 1085269685:
                                if (TableName == StringTable.DecodeAt35898Len46())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt76474Len874();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt35872Len844();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt179268Len804();
                                    }
                                }
                                break;
                            // This case and the next three define text only for DBType 1 and 2,
                            // and none of them sets a second statement.
                            case 4115148827:
                                if (TableName == StringTable.DecodeAt55440Len50())
                                {
                                    if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt151182Len988();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt100210Len898();
                                    }
                                }
                                break;
                            case 3626150197:
                                if (TableName == StringTable.DecodeAt22778Len36())
                                {
                                    if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt60370Len916();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt22752Len786();
                                    }
                                }
                                break;
                            case 3435335872:
                                if (TableName == StringTable.DecodeAt33210Len54())
                                {
                                    if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt166262Len934();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt119168Len806();
                                    }
                                }
                                break;
                            // Both engines receive the identical statement for this table.
                            case 2056799233:
                                if (TableName == StringTable.DecodeAt28700Len54())
                                {
                                    if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt86134Len418();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt86134Len418();
                                    }
                                }
                                break;
                            // This case and the next give all three engines a short definition and
                            // no second statement.
                            case 2414905803:
                                if (TableName == StringTable.DecodeAt52598Len18())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt68658Len134();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt61490Len144();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt52572Len134();
                                    }
                                }
                                break;
                            case 3132689724:
                                if (TableName == StringTable.DecodeAt18418Len26())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt47398Len142();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt42210Len152();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt33504Len142();
                                    }
                                }
                                break;
                            // Returns to the usual shape: separate table statements per engine,
                            // and one second statement shared by SQL Server and SQLite.
                            case 286314498:
                                if (TableName == StringTable.DecodeAt8224Len40())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt25954Len398();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt8198Len476();
                                        idxstrSQLStatement = StringTable.DecodeAt167464Len134();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt165856Len406();
                                        idxstrSQLStatement = StringTable.DecodeAt167464Len134();
                                    }
                                }
                                break;
                            // This case and the six after it cover the seven tables that
                            // GetTableNames lists for the ID in its 3661610570 case, in the same
                            // order. Only the last of the seven, the 4279131695 case, has no
                            // second statement.
                            case 3618674727:
                                if (TableName == StringTable.DecodeAt96298Len52())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt145022Len454();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt124204Len508();
                                        idxstrSQLStatement = StringTable.DecodeAt96824Len146();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt96272Len468();
                                        idxstrSQLStatement = StringTable.DecodeAt96824Len146();
                                    }
                                }
                                break;
                            case 1539257511:
                                if (TableName == StringTable.DecodeAt23698Len60())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt74550Len462();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt52074Len498();
                                        idxstrSQLStatement = StringTable.DecodeAt31264Len154();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt23672Len468();
                                        idxstrSQLStatement = StringTable.DecodeAt31264Len154();
                                    }
                                }
                                break;
                            case 550554123:
                                if (TableName == StringTable.DecodeAt3146Len46())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt3120Len482();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt165178Len536();
                                        idxstrSQLStatement = StringTable.DecodeAt126494Len140();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt130200Len496();
                                        idxstrSQLStatement = StringTable.DecodeAt126494Len140();
                                    }
                                }
                                break;
                            case 1183914699:
                                if (TableName == StringTable.DecodeAt64940Len52())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt107902Len416();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt91712Len460();
                                        idxstrSQLStatement = StringTable.DecodeAt72240Len146();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt64914Len430();
                                        idxstrSQLStatement = StringTable.DecodeAt72240Len146();
                                    }
                                }
                                break;
                            case 141507707:
                                if (TableName == StringTable.DecodeAt21024Len58())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt46616Len494();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt20998Len548();
                                        idxstrSQLStatement = StringTable.DecodeAt177192Len152();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt172856Len508();
                                        idxstrSQLStatement = StringTable.DecodeAt177192Len152();
                                    }
                                }
                                break;
                            case 3793176644:
                                if (TableName == StringTable.DecodeAt80462Len56())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt150486Len468();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt109512Len524();
                                        idxstrSQLStatement = StringTable.DecodeAt105426Len150();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt98868Len494();
                                        idxstrSQLStatement = StringTable.DecodeAt105426Len150();
                                    }
                                }
                                break;
                            case 4279131695:
                                if (TableName == StringTable.DecodeAt24994Len56())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt56734Len520();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt50088Len582();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt24968Len512();
                                    }
                                }
                                break;
                            // This and the remaining cases set no second statement for any engine,
                            // so only the table statement runs whichever provider is chosen.
                            case 1646539308:
                                if (TableName == StringTable.LoadString337())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt1408Len840();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt145508Len952();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt103950Len832();
                                    }
                                }
                                break;
                            // GetTableNames never returns this name either, so this definition is
                            // reached only through a direct call with the name.
                            case 815583107:
                                if (TableName == StringTable.LoadString015())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt67276Len634();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt36794Len774();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.DecodeAt2248Len634();
                                    }
                                }
                                break;
                            case 292298821:
                                if (TableName == StringTable.DecodeAt101856Len58())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.DecodeAt102420Len580();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.DecodeAt126970Len640();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.TextSegment001();
                                    }
                                }
                                break;
                            case 1715620224:
                                if (TableName == StringTable.DecodeAt18418Len54())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.TextSegment002();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.TextSegment003();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.TextSegment004();
                                    }
                                }
                                break;
                            case 544347051:
                                if (TableName == StringTable.LoadString338())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.TextSegment005();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.TextSegment006();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.TextSegment007();
                                    }
                                }
                                break;
                            case 3950022957:
                                if (TableName == StringTable.LoadString339())
                                {
                                    if (DBType == Convert.ToInt16(0))
                                    {
                                        strSQLStatement = StringTable.TextSegment008();
                                    }
                                    else if (DBType == Convert.ToInt16(1))
                                    {
                                        strSQLStatement = StringTable.TextSegment009();
                                    }
                                    else if (DBType == Convert.ToInt16(2))
                                    {
                                        strSQLStatement = StringTable.TextSegment010();
                                    }
                                }
                                break;
                        }

                        // Execution uses the connection matching DBType and runs only if that
                        // connection is already Open. A closed or broken connection makes the
                        // method return without creating anything and without logging. The method
                        // never opens or closes a connection, so the caller owns each connection's
                        // lifetime.
                        if (DBType == Convert.ToInt16(0))
                        {
                            if (oledbconn.State == ConnectionState.Open)
                            {
                                // The command keeps the provider's default timeout, unlike
                                // ClearData, which sets CommandTimeout to 0. A slow definition
                                // statement can therefore time out, and that failure ends up in
                                // the log.
                                OleDbCommand cmd_CreateTable = new OleDbCommand();
                                cmd_CreateTable.Connection = oledbconn;
                                cmd_CreateTable.CommandText = strSQLStatement;
                                // On the OleDb path only the table statement runs.
                                // idxstrSQLStatement is not consulted here.
                                cmd_CreateTable.ExecuteNonQuery();
                                cmd_CreateTable.Dispose();
                            }
                        }
                        else if (DBType == Convert.ToInt16(1))
                        {
                            // Same Open requirement, applied to the SqlConnection.
                            if (Connection.State == ConnectionState.Open)
                            {
                                SqlCommand cmd_CreateTable = new SqlCommand();
                                cmd_CreateTable.Connection = Connection;
                                cmd_CreateTable.CommandText = strSQLStatement;
                                // If the table statement throws, the second statement is skipped
                                // and the catch logs the error. If only the second statement
                                // throws, the table now exists. A later call then sees the table
                                // and skips both statements, so the second one is not attempted
                                // again.
                                cmd_CreateTable.ExecuteNonQuery();
                                // An empty string means this table has no second statement. The
                                // same command object is reused with new text only when a second
                                // statement exists.
                                if (!string.IsNullOrEmpty(idxstrSQLStatement))
                                {
                                    cmd_CreateTable.CommandText = idxstrSQLStatement;
                                    cmd_CreateTable.ExecuteNonQuery();
                                }
                                // Reached only when every statement succeeded. Otherwise the
                                // exception jumps straight to the catch without passing this line.
                                cmd_CreateTable.Dispose();
                            }
                        }
                        else if (DBType == Convert.ToInt16(2))
                        {
                            // Same Open requirement, applied to the SQLiteConnection, with the
                            // same two-step order as the SQL Server path.
                            if (liteConn.State == ConnectionState.Open)
                            {
                                SQLiteCommand cmd_CreateTable = new SQLiteCommand();
                                cmd_CreateTable.Connection = liteConn;
                                cmd_CreateTable.CommandText = strSQLStatement;
                                // The table statement must succeed before the second statement is
                                // tried. Both run on this one SQLiteCommand in sequence.
                                cmd_CreateTable.ExecuteNonQuery();
                                // Skipped for the tables whose case assigned no second statement.
                                if (!string.IsNullOrEmpty(idxstrSQLStatement))
                                {
                                    cmd_CreateTable.CommandText = idxstrSQLStatement;
                                    cmd_CreateTable.ExecuteNonQuery();
                                }
                                cmd_CreateTable.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log label is a StringTable prefix followed by CallingFunctionName, so the
                // entry names the caller rather than this method. The exception is swallowed, and
                // the caller sees a normal return.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment011() + CallingFunctionName, StringTable.TextSegment012(), ex.Message.ToString());
            }
        }
        /// <summary>
        /// Runs one statement against every table of a SQL Server database, but only when
        /// DatabaseName matches an expected name built from a StringTable prefix and this machine's
        /// name. It opens its own connection with code 1 and never takes the OleDb or SQLite path.
        /// The rows of each table are whatever that statement leaves them as.
        /// </summary>
        public void ClearTableContent(string SqlServerName, string SqlUserName, string SqlPassword, short SqlAuthentication, string DatabaseName)
        {
            // All three start as null and are filled through OpenSQLConnection's out parameters.
            // Only the SqlConnection is used afterwards.
            SqlConnection connection = null;
            OleDbConnection oledbconn = null;
            SQLiteConnection liteConn = null;
            try
            {
                // Compared case-insensitively with invariant culture. With machine name HOST7, the
                // database name must be the StringTable prefix followed by HOST7, in any letter
                // case. Any other name, including null, which string.Compare orders before every
                // other string, makes the method return without connecting.
                if ((string.Compare(DatabaseName, StringTable.DecodeAt25526Len80() + Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    // All three conditions must hold: the open call reports success, the
                    // SqlConnection came back non-null, and it is Open. Because && short-circuits,
                    // connection.State is read only after the null test passes.
                    if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DatabaseName, out connection, out oledbconn, out liteConn, 1, "", "") && connection != null && connection.State == ConnectionState.Open)
                    {
                        // Lists every table in the database, not just the tables of one report as
                        // ClearData does.
                        List<string> TableNames = Common.GetAllTableNamesinDB(connection, oledbconn, liteConn, Convert.ToInt16(1));
                        // Tables are processed in the order the listing returns them. A failure
                        // stops the loop at that table.
                        foreach (string TableName in TableNames)
                        {
                            // Uses the same suffix as ClearData, but a different StringTable
                            // prefix, with the bare table name between them.
                            SqlCommand cmd_CreateTable = new SqlCommand(StringTable.DecodeAt21546Len32() + TableName + StringTable.LoadString308(), connection);
                            cmd_CreateTable.CommandTimeout = 0;
                            // A failure on any table ends the loop. Tables later in the list are
                            // skipped, and only the exception message is logged.
                            cmd_CreateTable.ExecuteNonQuery();
                            cmd_CreateTable.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses the same first log string as ClearData but a different second one, and
                // swallows the exception.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt26838Len32(), StringTable.DecodeAt20094Len34(), ex.Message.ToString());
            }
        }
        #endregion clear database table functions


        /// <summary>
        /// Forwards every argument to SPTaskRunner.GetParameters, adding
        /// Valuestore.accessdblocation, and then settles Valuestore.RecipientCollection. If the run
        /// was cancelled, the collection is replaced by SPTaskRunner.RecipientCollectionCancel even
        /// if it was already set. If not cancelled and the collection is null, it takes
        /// SPTaskRunner.RecipientCollection. If not cancelled and non-null, it is left as
        /// GetParameters left it. There is no catch here, so an exception from GetParameters
        /// reaches the caller.
        /// </summary>
        public void GetData(string TenantName, string Url, string UserName, string Password, string SqlServerName, string SqlUserName, string SqlPassword, Int16 SqlAuthentication, Int16 DBType,
            string ReportId, string ReportCategory, string ReportName, bool AllMailboxes, bool SpecificMailboxes, Dictionary<string, string[]> RecipientCollection, SearchFilter.SearchFilterCollection ItemSearchFilterCollection, Dictionary<Int16, string[]> dicProxy,
            string OthReportTypeValue, DateTime StartDate, DateTime EndDate, string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName, string LicensePlanName, string CurrentLocation, List<string> lstLicensePlan, Dictionary<Int32, string[]> diclicenseplans, bool SendAsPermission, bool FullAccessPermission)
        {

            // The arguments must line up with GetParameters' signature.
            // Valuestore.accessdblocation is inserted between DBType and ReportId, so the two
            // parameter lists are not a one-to-one copy.
            SPTaskRunner.GetParameters(TenantName, Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DBType,
                     Valuestore.accessdblocation, ReportId, ReportCategory, ReportName, AllMailboxes, SpecificMailboxes, RecipientCollection, ItemSearchFilterCollection, dicProxy, OthReportTypeValue, StartDate, EndDate, Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlan, diclicenseplans, SendAsPermission, FullAccessPermission);
            // Read after GetParameters returns, so both the cancel flag and the collection reflect
            // whatever that call set.
            if (Valuestore.RecipientCollection == null || SPTaskRunner.blnCancel)
            {
                // Cancellation takes precedence, and the cancel collection replaces any existing
                // value.
                if (SPTaskRunner.blnCancel)
                {
                    Valuestore.RecipientCollection = SPTaskRunner.RecipientCollectionCancel;
                }
                else
                {
                    // Reached only when not cancelled and the collection is still null. If
                    // SPTaskRunner.RecipientCollection is itself null, Valuestore's collection
                    // stays null.
                    Valuestore.RecipientCollection = SPTaskRunner.RecipientCollection;
                }
            }
        }
    }
}
