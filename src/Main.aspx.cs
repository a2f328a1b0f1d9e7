/*
 * Serves a page that lists a configured set of vault tables as buttons and shows the selected one
 * as an editable grid. On each load it opens the vault named in the query string, builds the
 * button list from the "Tables" parameter and binds it to the repeater. If a table is selected,
 * its rows are read through a vault table or, when that lookup fails with one specific HResult,
 * through a named query. Deletions and insertions posted in the "Updates" form field are then
 * applied, the data is re-read and bound to the grid, and the vault objects are disposed in
 * reverse order of creation.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using BlueCieloECM.InnoCielo.Meridian.Client;
using BlueCieloECM.InnoCielo.Meridian.Scripting;

namespace TableEditor
{
    public class Main : System.Web.UI.Page
    {
        protected HtmlForm frmMain;
        /// <summary>
        /// Repeater that receives the table list built from the "Tables" query parameter.
        /// </summary>
        protected Repeater rptTables;
        /// <summary>
        /// Grid that receives the selected table's rows plus a trailing blank row marked "*".
        /// </summary>
        protected GridView gvData;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The trailing separator makes a value with only two segments still yield a third
            // element. For example, "SRV\Path" becomes "SRV\Path\", which splits into "SRV",
            // "Path" and "", so index 2 exists as an empty string.
            var sVault = Request.QueryString["Vault"] + '\\';

            var vVaults = sVault.Split('\\');

            var vl = new BCVaultLink();

            // Segment 0 is the machine, with "." meaning the local machine. Segment 2 is the data
            // store, and segment 1 is not used.
            vl.MachineName = vVaults[0] == "." ? System.Environment.MachineName : vVaults[0];
            vl.DataStoreName = vVaults[2];

            var sTables = Request.QueryString["Tables"];

            // Each entry has the form "Name:InternalName[QueryTable]", and the bracketed part is
            // optional.
            var vTables = sTables.Split(',');

            var sTable = Request.QueryString["Table"];

            var repo = vl.CreateVault();

            try
            {
                var sp = new BCServiceProvider(repo);

                try
                {
                    var vs = new BCSMetadata(sp);

                    try
                    {
                        var vault = vs.Vault;

                        try
                        {
                            var myDT = new DataTable();

                            myDT.Columns.Add("Name");
                            myDT.Columns.Add("Style");
                            myDT.Columns.Add("InternalName");
                            myDT.Columns.Add("QueryTable");

                            // One array is reused for every row, because Rows.Add copies the
                            // values into a new DataRow.
                            var oRow = new object[4];

                            foreach (var sTemp in vTables)
                            {
                                // For "Staff:StaffTbl[dbo.Staff]", vTemp is "Staff:StaffTbl" and
                                // "dbo.Staff]". Dropping the last character gives the query table
                                // "dbo.Staff".
                                var vTemp = sTemp.Split('[');
                                var vTemp2 = vTemp[0].Split(':');

                                oRow[0] = vTemp2[0];
                                // The selected table's button gets a different style name so it
                                // can be highlighted.
                                oRow[1] = vTemp2[0] == sTable ? "buttonSelected" : "button";
                                oRow[2] = vTemp2[1];
                                oRow[3] = vTemp.Length > 1 ? vTemp[1].Substring(0, vTemp[1].Length - 1) : "";

                                myDT.Rows.Add(oRow);
                            }

                            rptTables.DataSource = myDT;
                            rptTables.DataBind();

                            if (sTable != null)
                            {
                                Array vFields = null, vValues = null;

                                BCSTable tbl = null;
                                BCSQuery query = null;

                                string sQueryTable = null;

                                var bChanged = false;

                                // Translates the display name from the "Table" parameter into its
                                // internal name. It also builds the query table as a double-quoted
                                // identifier with embedded quotes doubled. If no entry matches,
                                // sTable is kept as given and sQueryTable stays null.
                                foreach (DataRow dr in myDT.Rows)
                                {
                                    if ((string) dr["Name"] == sTable)
                                    {
                                        sQueryTable = "\"" + ((string) dr["QueryTable"]).Replace("\"", "\"\"") + "\"";
                                        sTable = (string) dr["InternalName"];
                                    }
                                }

                                try
                                {
                                    tbl = vault.Table(sTable);

                                    // Empty filter arrays request all rows. vFields comes back
                                    // two-dimensional, with field names at [0, column], and
                                    // vValues is indexed [field, row].
                                    vValues = tbl.GetValues(new string[0], new string[0], new string[0], false, new string[0], out vFields);
                                }
                                catch (Exception ee)
                                {
                                    // Only this HResult makes the name be retried as a query. Any
                                    // other failure is rethrown, so afterwards exactly one of tbl
                                    // and query is non-null.
                                    if (ee.HResult == -2147024809)
                                    {
                                        query = vault.Query(sTable);

                                        vValues = query.GetValues(new string[0], new string[0], new string[0], false, new string[0], out vFields);
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }

                                var myDTData = new DataTable();

                                // The first column holds the row index, and the vault fields
                                // follow in vFields order.
                                myDTData.Columns.Add("#");

                                var vFieldNames = new string[vFields.GetLength(1)];

                                for (var i = 0; i < vFields.GetLength(1); i++)
                                {
                                    myDTData.Columns.Add((string)vFields.GetValue(0, i));
                                    vFieldNames[i] = (string) vFields.GetValue(0, i);
                                }

                                if (Request.Form["Updates"] != null && Request.Form["Updates"] != "")
                                {
                                    var sUpdates = Request.Form["Updates"];
                                    // Entries are separated by "~!~". Each entry is "old~@~new",
                                    // and values inside each half are separated by "~~" in field
                                    // order. An edit sends both halves, a pure delete leaves "new"
                                    // empty, and a pure insert leaves "old" empty.
                                    var vUpdates = sUpdates.Split(new[] { "~!~" }, StringSplitOptions.None);

                                    foreach (var sUpdate in vUpdates)
                                    {
                                        var vUpdate = sUpdate.Split(new[] { "~@~" }, StringSplitOptions.None);
                                        var vDel = vUpdate[0].Split(new[] { "~~" }, StringSplitOptions.None);
                                        var vIns = vUpdate[1].Split(new[] { "~~" }, StringSplitOptions.None);

                                        if (vUpdate[0] != "")
                                        {
                                            // A table that was found directly is changed through
                                            // its own API. A query-backed source is changed with
                                            // SQL against the query table taken from the "Tables"
                                            // entry.
                                            if (tbl != null)
                                            {
                                                tbl.DeleteValues(vFieldNames, vDel.Cast<object>());
                                            }
                                            else
                                            {
                                                // With fields A and B and old values "1" and "x'y",
                                                // this builds DELETE FROM "q" WHERE A='1' AND
                                                // B='x''y'. Single quotes are doubled inside the
                                                // literals.
                                                var delSQL = "DELETE FROM " + sQueryTable + " WHERE ";

                                                for (var j = 0; j < vFields.GetLength(1); j++)
                                                {
                                                    delSQL += (j == 0 ? "" : " AND ") + vFields.GetValue(0, j) + "='" + vDel[j].Replace("'", "''") + "'";
                                                }

                                                // The statement runs against the vault with the
                                                // query's name, prefixed as shown, as the first
                                                // argument.
                                                vault.ExecSQL("$$" + query.Name, delSQL, null);
                                            }

                                            bChanged = true;
                                        }

                                        if (vUpdate[1] != "")
                                        {
                                            if (tbl != null)
                                            {
                                                tbl.AddValues(vFieldNames, vIns.Cast<object>());
                                            }
                                            else
                                            {
                                                // With new values "1" and "x'y", the loop builds
                                                // ('1', 'x''y, and the closing quote and parenthesis
                                                // are appended after it. Values are positional, so
                                                // they must follow the field order.
                                                var insSQL = "INSERT INTO " + sQueryTable + " VALUES (";

                                                for (var j = 0; j < vFields.GetLength(1); j++)
                                                {
                                                    insSQL += (j == 0 ? "'" : "', '") + vIns[j].Replace("'", "''");
                                                }

                                                insSQL += "')";

                                                vault.ExecSQL("$$" + query.Name, insSQL, null);

                                            }

                                            bChanged = true;
                                        }
                                    }
                                }

                                // The data is read again only after a change, so the grid shows
                                // the stored state rather than the pre-update snapshot.
                                if (bChanged)
                                {
                                    if (tbl != null)
                                    {
                                        vValues = tbl.GetValues(new string[0], new string[0], new string[0], false, new string[0], out vFields);
                                    }
                                    else
                                    {
                                        vValues = query.GetValues(new string[0], new string[0], new string[0], false, new string[0], out vFields);
                                    }
                                
                                }

                                
                                // The row count comes from the second dimension of vValues. The
                                // array is reused per row because Rows.Add copies it.
                                var nRow = new object[vFields.GetLength(1) + 1];

                                for (var i = 0; i < vValues.GetLength(1); i++)
                                {
                                    nRow[0] = i;

                                    for (var j = 0; j < nRow.Length - 1; j++)
                                    {
                                        nRow[j + 1] = vValues.GetValue(j, i);
                                    }

                                    myDTData.Rows.Add(nRow);
                                }

                                // The trailing row marked "*" has empty cells in every field
                                // column.
                                nRow[0] = "*";

                                for (var j = 0; j < nRow.Length - 1; j++)
                                {
                                    nRow[j + 1] = "";
                                }

                                myDTData.Rows.Add(nRow);

                                gvData.DataSource = myDTData;
                                gvData.DataBind();

                            }
                        }
                        finally
                        {
                            ((IDisposable)vault)?.Dispose();
                        }
                    }
                    finally
                    {
                        // The finally blocks dispose the vault, the metadata object, the service
                        // provider and the repository, in reverse order of creation, even when an
                        // exception escapes.
                        vs?.Dispose();
                    }
                }
                finally
                {
                    sp?.Dispose();
                }
            }
            finally
            {
                repo?.Dispose();
            }

        }
    }
}
