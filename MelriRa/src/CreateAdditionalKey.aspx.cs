/*
 * Plain holders for the additional-key page: one bundles the project, module and install-code-type
 * drop-down lists, the other pairs an install-code-type id with its description.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public class CreateAdditionalKeyInfo
{
    private DropDownList ddlProjects;
    private DropDownList ddlModules;
    private DropDownList ddlInstCodeTypes;

    public DropDownList Projects
    {
        set { ddlProjects = value; }
        get { return ddlProjects; }
    }

    public DropDownList Modules
    {
        set { ddlModules = value; }
        get { return ddlModules; }
    }

    public DropDownList InstCodeTypes
    {
        set { ddlInstCodeTypes = value; }
        get { return ddlInstCodeTypes; }
    }
}

public class InstCodeType
{
    private string sId;
    private string sDescription;

    /// <summary>
    /// Stores both values as given, with no check for null or empty text.
    /// </summary>
    public InstCodeType(string ic, string desc)
    {
        sId = ic;
        sDescription = desc;
    }

    public string Id
    {
        set { sId = value; }
        get { return sId; }
    }

    public string Description
    {
        set { sDescription = value; }
        get { return sDescription; }
    }
}
