/*
 * Lets a signed-in user pick rows from a query result with check boxes and hands the picked values
 * back through a shared settings object. Page_Load takes the clMultipleSelection settings from the
 * session on every request, and on the first request FillForm runs the configured queries and puts
 * the result tables into the session. The MultipleSelection control builds its check boxes outside
 * this page. On the select postback, btnSelect_Click maps check boxes to rows of the stored data
 * table by position, collects the requested field into the settings' Result, and sets tbToDo to
 * "close".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelriRa;
using MySql.Data.MySqlClient;
using System.Data;
using System.Configuration;
using System.Web.UI.HtmlControls;

public class FormMultipleSelection : ActivationServerPage
{
    private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    protected HtmlForm frmMultipleSelection;
    protected MultipleSelection multiSel;
    protected Button btnSelect;
    protected TextBox tbToDo;

    private clMultipleSelection multipleSelect;

    /// <summary>
    /// loads the selection data and the check data into the session
    /// </summary>
    private void FillForm()
    {
        // Declared outside the try so the finally block can close a connection that opened before
        // a later step failed.
        MySqlConnection conn = null;

        MySqlDataAdapter adap = new MySqlDataAdapter();
        DataTable dt = new DataTable();
        MySqlCommand mysqlcommand = new MySqlCommand();
        DataTable checkdt = new DataTable();

        try
        {
            conn = new MySqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings[multipleSelect.ConnectionStringName].ConnectionString);
            conn.Open();
            mysqlcommand.CommandText = multipleSelect.SQLStatement;
            mysqlcommand.Connection = conn;
            adap = new MySqlDataAdapter(mysqlcommand);
            adap.Fill(dt);
            // With no check query, checkdt stays empty but is still stored, so the session always
            // gets both keys after a successful load.
            if (!string.IsNullOrEmpty(multipleSelect.CheckSQLStatement))
            {
                mysqlcommand.CommandText = multipleSelect.CheckSQLStatement;
                adap = new MySqlDataAdapter(mysqlcommand);
                adap.Fill(checkdt);
            }

            Session.Add("MultipleSelection_Data", dt);
            Session.Add("MultipleSelection_CheckData", checkdt);
        }
        catch (Exception ex)
        {
            // On failure the error is only logged and neither session key is written.
            log.Error("Error while filling the MultipleSelection Form: ", ex);
        }
        finally
        {
            if (conn != null)
            {
                conn.Close();
            }
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Cleared on every request, so tbToDo holds "close" only in the response to a select
        // click.
        tbToDo.Text = "";

        multipleSelect = Session["MultipleSelectionSettings"] as clMultipleSelection;

        // The user check runs before FillForm, so the queries run only after it.
        IsUserValid(null, "no");
        if (!IsPostBack)
        {
            FillForm();

        }
    }
    protected void btnSelect_Click(object sender, EventArgs e)
    {
        // Starting at -2 skips the first two check boxes in the container: the third check box
        // maps to row 0, the fourth to row 1, and so on.
        int y = -2;
        DataTable dt = Session["MultipleSelection_Data"] as DataTable;
        string dtvalue;

        for (int i = 0; i < multiSel.MultiSelection.Controls.Count; i++)
        {
            if (multiSel.MultiSelection.Controls[i].GetType() == typeof(CheckBox))
            {

                y++;
                if (y >= 0)
                {
                    CheckBox chkbx = multiSel.MultiSelection.Controls[i] as CheckBox;
                    if (chkbx.Checked == true)
                    {
                        dtvalue = dt.Rows[y][multipleSelect.RequestedField].ToString();
                        // Empty field values are skipped, so checked rows with no value add no
                        // separator.
                        if (dtvalue != "")
                        {
                            // The "; " separator goes in only once Result already has text:
                            // checking rows with "A" and "B" gives "A; B", then "selected#A; B".
                            if (multipleSelect.Result != "")
                            {
                                multipleSelect.Result += "; ";
                            }
                            multipleSelect.Result += dtvalue;
                        }
                    }

                }
            }
        }
        multipleSelect.Result = "selected#" + multipleSelect.Result;
        tbToDo.Text = "close";
    }
}
