// Written for this build from its callers (the first commit uses these LPWebFrontend members but does not hold
// them): project and module drop-downs, the module list for Ajax replies, the lookup result and the key tries.
using System.Collections.Generic;
using System.Text;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.service;

namespace MelriRa
{
    public partial class LPWebFrontend
    {
        /// <summary>
        /// Fills the active projects (value: project name, text: description) the user may see.
        /// </summary>
        public void FillProjectCombo(DropDownList ddl, bool addEmptyItem, bool addAllItem, bool allProjectsIfPermitted, bool textWithName, bool selectDefaultProject, UserBO user)
        {
            FillProjects(ASConfiguration.Projects, ddl, addEmptyItem, addAllItem, allProjectsIfPermitted, textWithName, selectDefaultProject, user);
        }

        /// <summary>
        /// As FillProjectCombo, with the inactive projects too.
        /// </summary>
        public void FillAllProjectCombo(DropDownList ddl, bool addEmptyItem, bool addAllItem, bool allProjectsIfPermitted, bool textWithName, bool selectDefaultProject, UserBO user)
        {
            FillProjects(ASConfiguration.AllProjects, ddl, addEmptyItem, addAllItem, allProjectsIfPermitted, textWithName, selectDefaultProject, user);
        }

        /// <summary>
        /// Without a user every project is listed; with one, only the projects assigned to the user, or all of them
        /// for administrators and users with AllProjects when allProjectsIfPermitted is set.
        /// </summary>
        private void FillProjects(WebProjects projects, DropDownList ddl, bool addEmptyItem, bool addAllItem, bool allProjectsIfPermitted, bool textWithName, bool selectDefaultProject, UserBO user)
        {
            ddl.Items.Clear();
            if (addEmptyItem)
            {
                ddl.Items.Add(new ListItem(string.Empty, string.Empty));
            }
            if (addAllItem)
            {
                ddl.Items.Add(new ListItem(SelvaLix.Impl.LanguageCollection.getTextForID(Language, 131), "%"));
            }
            foreach (WebProject prj in projects)
            {
                if (user != null && !(allProjectsIfPermitted && (user.User.IsAdministrator || user.User.AllProjects)) && !IsAssigned(user, prj.Projectname))
                {
                    continue;
                }
                string text = textWithName && prj.ProjectDescription != prj.Projectname ? prj.Projectname + " - " + prj.ProjectDescription : prj.ProjectDescription;
                ddl.Items.Add(new ListItem(text, prj.Projectname));
            }
            if (selectDefaultProject && user != null && ddl.Items.FindByValue(user.User.DefaultProject ?? string.Empty) != null)
            {
                ddl.SelectedValue = user.User.DefaultProject;
            }
        }

        private static bool IsAssigned(UserBO user, string projectname)
        {
            foreach (ASProjectUser pu in user.Projects)
            {
                if (pu.Projectname == projectname)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the modules of the project's licence definition (value: module id).
        /// </summary>
        public void FillModuleCombo(DropDownList ddl, WebProject project, bool textWithModuleId, bool onlySerialModules)
        {
            ddl.Items.Clear();
            foreach (LPModule mod in ModulesOf(project, onlySerialModules, false))
            {
                ddl.Items.Add(new ListItem(ModuleText(mod, textWithModuleId), mod.ModuleID));
            }
        }

        /// <summary>
        /// The modules as "text_?_value;text_?_value" for Ajax replies; fills the drop-down with them when asked.
        /// </summary>
        public string DetermineModules(WebProject project, DropDownList ddl, string selectedModule, bool textWithModuleId, bool fillCombo, bool allLicenceDefinitions)
        {
            StringBuilder sb = new StringBuilder();
            foreach (LPModule mod in ModulesOf(project, false, allLicenceDefinitions))
            {
                string text = ModuleText(mod, textWithModuleId);
                if (fillCombo)
                {
                    ddl.Items.Add(new ListItem(text, mod.ModuleID));
                }
                sb.Append(text).Append("_?_").Append(mod.ModuleID).Append(";");
            }
            if (fillCombo && !string.IsNullOrEmpty(selectedModule) && ddl.Items.FindByValue(selectedModule) != null)
            {
                ddl.SelectedValue = selectedModule;
            }
            // An empty list is answered as one separator: callers split it into no modules.
            return sb.Length > 0 ? sb.ToString() : ";";
        }

        private static string ModuleText(LPModule mod, bool withId)
        {
            string name = string.IsNullOrEmpty(mod.ModuleName) ? mod.ModuleID : mod.ModuleName;
            return withId ? name + " (" + mod.ModuleID + ")" : name;
        }

        private static List<LPModule> ModulesOf(WebProject project, bool onlySerialModules, bool allLicenceDefinitions)
        {
            List<LPModule> result = new List<LPModule>();
            if (project == null || project.MainProjectXML == null)
            {
                return result;
            }
            List<ProjectXML> defs = allLicenceDefinitions ? project.ProjectXMLs.AllProjectXML : new List<ProjectXML> { project.MainProjectXML };
            foreach (ProjectXML px in defs)
            {
                foreach (LPModule mod in px)
                {
                    if (onlySerialModules && mod.IsSerial == 0)
                    {
                        continue;
                    }
                    if (!result.Exists(m => m.ModuleID == mod.ModuleID))
                    {
                        result.Add(mod);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each item shows its full text as tool tip (long names are cut by the list width).
        /// </summary>
        public void FillComboToolTip(DropDownList ddl)
        {
            foreach (ListItem item in ddl.Items)
            {
                item.Attributes["title"] = item.Text;
            }
        }

        /// <summary>
        /// The lookup's choice for the field as "id#name", or "" when the lookup was for another field or chose nothing.
        /// A new address saved in the lookup ("newitem") is stored first (a reseller for "Reseller…" fields) and is the choice.
        /// </summary>
        public static string HandleCustomerLookupResult(HttpSessionState session, string field)
        {
            clLookup lookup = session["LookupSettings"] as clLookup;
            if (lookup != null && lookup.Field == field && lookup.RequestedField == "newitem")
            {
                ASCustomerInfo customer = new ASCustomerInfo { AddressType = field.ToLower().StartsWith("reseller") ? 2 : 1 };
                for (int i = 0; i < lookup.SearchFields.Count; i++)
                {
                    typeof(ASCustomerInfo).GetProperty(lookup.SearchFields[i].Field).SetValue(customer, ((ddmbRow)lookup.Rows[i]).Values[1].Value);
                }
                if (!SelvaLix.Domain.Services.ASCustomerInfoService.save(ASConfiguration.ConnectionString, customer))
                {
                    return string.Empty;
                }
                lookup.RequestedField = "idCustomerInfo";
                lookup.Result = customer.idCustomerInfo.ToString();
                lookup.DisplayResult = lookup.DisplayField == "idCustomerInfo" ? lookup.Result : customer.CompanyName;
            }
            if (lookup == null || lookup.Field != field || string.IsNullOrEmpty(lookup.Result))
            {
                return string.Empty;
            }
            return lookup.Result + "#" + lookup.DisplayResult;
        }

        /// <summary>
        /// An installation code is eight hexadecimal digits (e.g. "B3F5AA23").
        /// </summary>
        public static bool IsValidInstCode(string instCode)
        {
            return instCode != null && System.Text.RegularExpressions.Regex.IsMatch(instCode, "^[0-9A-Fa-f]{8}$");
        }

        /// <summary>
        /// The tries a key of the project allows: serial numbers (key type 2) the entry occurrences, others the init occurrences.
        /// </summary>
        public string getMaxTries(string projectname, int keyType)
        {
            WebProject prj = ASConfiguration.AllProjects.getProjectByIdOrDesc(projectname);
            if (prj == null)
            {
                return string.Empty;
            }
            return (keyType == 2 ? prj.NoOfAllowedEntryOccur : prj.NoOfAllowedInitOccur).ToString();
        }
    }
}
