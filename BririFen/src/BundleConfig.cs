/*
 * Registers the script bundles that pages request under ~/bundles/ and maps the ScriptManager
 * resource name respond to local files.
 */
using System.Web.Optimization;
using System.Web.UI;

namespace BririFen
{
    /// <summary>
    /// Holds only the static registration step. The modernizr bundle takes any file matching
    /// modernizr-*. The respond definition serves respond.min.js normally and respond.js when
    /// script debugging is on.
    /// </summary>
    public class BundleConfig
    {
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkID=303951
        public static void RegisterBundles(BundleCollection bundles)
        {
            // The Web Forms client scripts are served as one bundle. A ScriptBundle concatenates
            // the files in the listed order and minifies them when bundling optimizations are
            // enabled.
            bundles.Add(new ScriptBundle("~/bundles/WebFormsJs").Include(
                        "~/Scripts/WebForms/WebForms.js",
                        "~/Scripts/WebForms/WebUIValidation.js",
                        "~/Scripts/WebForms/MenuStandards.js",
                        "~/Scripts/WebForms/Focus.js",
                        "~/Scripts/WebForms/GridView.js",
                        "~/Scripts/WebForms/DetailsView.js",
                        "~/Scripts/WebForms/TreeView.js",
                        "~/Scripts/WebForms/WebParts.js"));

            // Order is very important for these files to work, they have explicit dependencies
            bundles.Add(new ScriptBundle("~/bundles/MsAjaxJs").Include(
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjax.js",
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjaxApplicationServices.js",
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjaxTimer.js",
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjaxWebForms.js"));

            // Use the Development version of Modernizr to develop with and learn from. Then, when you’re
            // ready for production, use the build tool at https://modernizr.com to pick only the tests you need.
            bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                        "~/Scripts/modernizr-*"));

            // Fix for the missing respond.min.js file
            // https://forums.asp.net/t/2164592.aspx?The+missing+file+respond+min+js+
            ScriptManager.ScriptResourceMapping.AddDefinition("respond", new ScriptResourceDefinition
            {
                Path = "~/Scripts/respond.min.js",
                DebugPath = "~/Scripts/respond.js",
            });
        }
    }
}
