/*
 * Handles deleting and locking activation keys and switching the page's key, license-file and
 * transaction tabs. A row delete in the mass-delete grid goes through the domain business object
 * and sends a localized result message to the client through a grid JS property. UpdateKey loads
 * one activation by numeric id, sets its lock flag and saves it. Most tab clicks store the chosen
 * tab name in view state, reload the search data, and rerun the search on that tab's grid at its
 * current page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;
using MySql.Data;
using System.Security.Cryptography;
using MelriRa;
using crypto;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;
using SelvaLix;
using SelvaLix.Impl;
using SelvaLix.service;
using DevExpress.Web;
using DevExpress.Data.Filtering;
using DevExpress.Web.Data;

public partial class ManageActivations : ActivationServerPage
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    MySqlConnection sqlConn = new MySqlConnection(ASConfiguration.ConnectionString);
    int iReqCount = 0;
    int iRecordCount = 0;

    protected void gvMassDeleteKey_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {
        try
        {
            // Convert.ToString turns a null key value into an empty string before it reaches
            // DeleteKey.
            string sIdWASActivation = Convert.ToString(e.Keys["idWASActivation"]);

            bool bSuccessful = DeleteKey(sIdWASActivation);

            if (bSuccessful == true)
            {
                log.Debug("Key Delete Successful");
                // The cpMessage property carries the localized result text back to the client-side
                // callback.
                gvMassDeleteKey.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 413);

            }
            else
            {
                log.Error("Key Delete Failed");
                gvMassDeleteKey.JSProperties["cpMessage"] = LanguageCollection.getTextForID(lpwebfrontend.Language, 414);

            }
            // Cancelling stops the grid from running its own delete, since the row was already
            // removed through DeleteKey; CancelEdit then leaves edit mode.
            e.Cancel = true;
            gvMassDeleteKey.CancelEdit();
        }
        catch (Exception ex)
        {
            // On an exception only the log is written, so no cpMessage is set for the client.
            log.Error("Key deletion failed: " + ex);
        }
    }

    private bool DeleteKey(string sIdWASActivation)
    {
        return SelvaLix.Domain.BObjects.LVSBO.DeleteKey(sIdWASActivation, ASConfiguration.ConnectionString);
    }

    /// <summary>
    /// Returns false for a non-numeric id, an exception or a failed save, but true when no row
    /// matches. For example, "abc" gives false, while an unknown id like 999 gives true with
    /// nothing saved.
    /// </summary>
    private bool UpdateKey(string sIdWASActivation, bool updateKeyStatus)
    {
        try
        {
            bool success = true;

            long idWASActivation;
            // Parsing to long first means only a number is concatenated into the SQL text below.
            if (!long.TryParse(sIdWASActivation, out idWASActivation))
            {
                log.Error("Error while saving changes: invalid activation id");
                return false;
            }

            SelvaLix.Domain.Aggregates.ASActivationAggregate entites = SelvaLix.Domain.Services.ASActivationService.getByQuery(ASConfiguration.ConnectionString, "SELECT * FROM tblWASActivation WHERE idWASActivation = " + idWASActivation);

            if (entites != null)
            {
                if (entites.Count > 0)
                {
                    ASActivation entASActivation = entites[0];

                    // Passing true locks the key and false unlocks it; only the first matching row
                    // is changed.
                    entASActivation.IsLocked = updateKeyStatus;

                    if (!SelvaLix.Domain.Services.ASActivationService.save(ASConfiguration.ConnectionString, entASActivation))
                    {
                        success = false;
                    }

                }
            }
            return success;
        }
        catch (Exception ex)
        {
            log.Error("Error while saving changes: ", ex);
            return false;

        }
    }
    protected void keyListTabPage_TabClick(object source, DevExpress.Web.TabControlCancelEventArgs e)
    {
        // Stored so later postbacks can tell which key tab is active.
        ViewState["CurrentTab"] = e.Tab.Name;

        if (e.Tab.Name == "KeyDetails")
        {
            LoadSearchData();
            DoSearch(gvKeylist.PageIndex, string.Empty, false);
        }
        else if (e.Tab.Name == "KeyDetailsExtended")
        {
            LoadSearchData();
            DoSearch(gvKeyListExtended.PageIndex, string.Empty, false);
        }
        else if (e.Tab.Name == "MassLockKeys")
        {
            LoadSearchData();
            DoSearch(gvMassLockKey.PageIndex, string.Empty, false);
        }
        else if (e.Tab.Name == "MassUpdateOnlineChecks")
        {
            LoadSearchData();
            DoSearch(gvOnlineChecks.PageIndex, string.Empty, false);
        }
        else
        {
            // Any other tab name, including the mass-delete tab, searches the mass-delete grid.
            LoadSearchData();
            DoSearch(gvMassDeleteKey.PageIndex, string.Empty, false);
        }

    }

    protected void licenseFilesTabControl_TabClick(object source, DevExpress.Web.TabControlCancelEventArgs e)
    {
        // Kept under its own view state key so the license-file tab choice is tracked apart from
        // the key tabs.
        ViewState["CurrentTabLF"] = e.Tab.Name;

        if (e.Tab.Name == "LicenseFilesBasic")
        { 
            LoadSearchData();
            DoSearch(gvLicenseFiles.PageIndex, string.Empty, false);
        }
        else
        {
            // Every tab other than LicenseFilesBasic searches the extended license-file grid.
            LoadSearchData();
            DoSearch(gvLicenseFilesExtended.PageIndex, string.Empty, false);
        }
        
    }

    protected void transactionsTabPage_TabClick(object source, DevExpress.Web.TabControlCancelEventArgs e)
    {
        ViewState["CurrentTabTransactions"] = e.Tab.Name;

        if (e.Tab.Name == "BasicView")
        {
            // Redirecting to the same URL reloads the page with a fresh request instead of running
            // a search.
            Response.Redirect(Request.RawUrl);
        }
        else if (e.Tab.Name == "MetricsView")
        {
            LoadSearchData();
            DoSearch(gvMetricsTransactions.PageIndex, string.Empty, false);
        }
        else if (e.Tab.Name == "LicenseFileView")
        {
            LoadSearchData();
            DoSearch(gvLicenseTransactions.PageIndex, string.Empty, false);
        }

    }
}
