// Written for this build from its callers (the first commit uses these LPWebFrontend members but does not hold
// them): the drop-downs of the user pages and the refresh after a change of the displayed grid columns.
// FillProjectCombo is in LPWebFrontend.Keys.cs.
using System.Web.UI.WebControls;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;
using SelvaLix.service;

namespace MelriRa
{
    public partial class LPWebFrontend
    {
        /// <summary>
        /// Fills the user names (value and text) of the users that may be managed; the user in User4Settings is selected.
        /// </summary>
        public void FillUserCombo(DropDownList ddl)
        {
            ddl.Items.Clear();
            foreach (UserBO user in Users)
            {
                if (user.User.Username != "supervisor")
                {
                    ddl.Items.Add(new ListItem(user.User.Username, user.User.Username));
                }
            }
            if (User4Settings != null && ddl.Items.FindByValue(User4Settings.User.Username ?? string.Empty) != null)
            {
                ddl.SelectedValue = User4Settings.User.Username;
            }
        }

        /// <summary>
        /// After the grid columns of a user were stored: the user list is read again, and the logged-in user takes over
        /// the columns stored for it when they were changed on another copy of it.
        /// </summary>
        public void DisplayFieldsChanged()
        {
            if (User4Settings != null && userloggedin != null && User4Settings != userloggedin && User4Settings.User.idUser == userloggedin.User.idUser)
            {
                userloggedin.User.DisplayFieldsWASActivation = User4Settings.User.DisplayFieldsWASActivation;
                userloggedin.User.DisplayFieldsWASRequest = User4Settings.User.DisplayFieldsWASRequest;
                userloggedin.User.ShowModulename = User4Settings.User.ShowModulename;
            }
            Users = null;
        }
    }
}
