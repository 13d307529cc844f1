/*
 * Bundles the project and module drop-down lists of the serial-number page so they can be passed
 * around as one object.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public class CreateSerialnumberInfo
{
    private DropDownList ddlProjects;
    private DropDownList ddlModules;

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
}
