// Stand-in for DevExpress editors (not served): ASPxTextBox, ASPxButton, ASPxLabel, ASPxHyperLink, ASPxImage, ASPxCheckBox,
// ASPxRadioButton, ASPxComboBox, ASPxCaptcha and the declared-only ASPxRatingControl / ASPxGlobalEvents, on System.Web controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public class ValidationPattern
    {
        public string ErrorText { get; set; }
    }

    public class RequiredFieldValidationPattern : ValidationPattern
    {
        public bool IsRequired { get; set; }
    }

    public class RegularExpressionValidationPattern : ValidationPattern
    {
        public string ValidationExpression { get; set; }
    }

    public class ValidationSettings
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RequiredFieldValidationPattern RequiredField { get; } = new RequiredFieldValidationPattern();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RegularExpressionValidationPattern RegularExpression { get; } = new RegularExpressionValidationPattern();
        public string ValidationGroup { get; set; }
    }

    // Validation of the shown editors of one validation group (the page's validation takes only editors without a group).
    public static class ASPxEdit
    {
        public static bool ValidateEditorsInContainer(Control container, string validationGroup)
        {
            bool valid = true;
            foreach (Control c in container.Controls)
            {
                // This stub checks only ASPxTextBox controls, while the library validates every
                // DevExpress editor in the container that belongs to the group, such as combo
                // boxes and check boxes.
                if (c is ASPxTextBox box && box.Visible && (box.ValidationSettings.ValidationGroup ?? "") == (validationGroup ?? ""))
                {
                    box.Validate();
                    valid &= box.IsValid;
                }
                valid &= ValidateEditorsInContainer(c, validationGroup);
            }
            return valid;
        }
    }

    // A text box that checks its own ValidationSettings on Page.Validate() (or ASPxEdit's for its group) and shows the error text after itself.
    [ParseChildren(true), ControlBuilder(typeof(ControlBuilder))]
    public class ASPxTextBox : TextBox, IValidator
    {
        /// <summary>
        /// Theme is only stored in this stub and changes nothing in the output, as on the other
        /// editors here, while the library applies the named theme's styles.
        /// </summary>
        public string Theme { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ValidationSettings ValidationSettings { get; } = new ValidationSettings();

        public bool IsValid { get; set; } = true;

        public string ErrorMessage { get; set; }

        public void Validate()
        {
            var v = ValidationSettings;
            ErrorMessage = null;
            if (v.RequiredField.IsRequired && string.IsNullOrWhiteSpace(Text)) ErrorMessage = v.RequiredField.ErrorText ?? "*";
            else if (!string.IsNullOrEmpty(v.RegularExpression.ValidationExpression) && !string.IsNullOrEmpty(Text)
                     && !Regex.IsMatch(Text, "^(?:" + v.RegularExpression.ValidationExpression + ")$"))
                ErrorMessage = v.RegularExpression.ErrorText ?? "*";
            IsValid = ErrorMessage == null;
        }

        // The required-field text set in code is kept across postbacks, as the library keeps its settings in view state.
        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), ValidationSettings.RequiredField.ErrorText);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            ValidationSettings.RequiredField.ErrorText = ValidationSettings.RequiredField.ErrorText ?? (string)state.Second;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (string.IsNullOrEmpty(ValidationSettings.ValidationGroup)) Page?.Validators.Add(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid) writer.Write("<span class=\"dxError\"> " + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
        }
    }

    // Raises its click only when the shown text boxes of its validation group are valid (the library checks them in the browser before it posts).
    public class ASPxButton : Button
    {
        public string Theme { get; set; }

        protected override void RaisePostBackEvent(string eventArgument)
        {
            if (!CausesValidation || ASPxEdit.ValidateEditorsInContainer(Page, ValidationGroup)) base.RaisePostBackEvent(eventArgument);
        }
    }

    public class ASPxLabel : Label
    {
        public string Theme { get; set; }
    }

    public class ASPxHyperLink : HyperLink
    {
        public string Theme { get; set; }
    }

    public class ASPxImage : Image
    {
        public string Theme { get; set; }
    }

    public class ASPxCheckBox : CheckBox
    {
        public string Theme { get; set; }
    }

    // A radio button with a client object (GetChecked) and the client Init / CheckedChanged handlers, called as (s, e).
    public class ASPxRadioButton : RadioButton
    {
        public string Theme { get; set; }
        public string ClientInstanceName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            string name = string.IsNullOrEmpty(ClientInstanceName) ? ClientID : ClientInstanceName;
            string s = "window['" + name + "']";
            writer.Write("<script type=\"text/javascript\">(function () { var el = document.getElementById('" + ClientID + "'); " + s
                + " = { GetChecked: function () { return el.checked; }, SetChecked: function (v) { el.checked = v; } };");
            if (!string.IsNullOrEmpty(ClientSideEvents.CheckedChanged))
                writer.Write("el.addEventListener('change', function () { (" + ClientSideEvents.CheckedChanged + ")(" + s + ", {}); });");
            if (!string.IsNullOrEmpty(ClientSideEvents.Init))
                writer.Write("(" + ClientSideEvents.Init + ")(" + s + ", {});");
            writer.Write("})();</script>");
        }
    }

    [ParseChildren(true, "Text")]
    public class ListEditItem
    {
        public ListEditItem() { }
        public ListEditItem(string text, object value) { Text = text; Value = value; }

        public string Text { get; set; }
        public object Value { get; set; }
        public bool Selected { get; set; }
    }

    public class ListEditItemCollection : List<ListEditItem>
    {
        public ListEditItem Add(string text, object value)
        {
            var item = new ListEditItem(text, value);
            Add(item);
            return item;
        }
    }

    // A drop-down list whose items carry object values; the selection is kept by index across postbacks.
    public class ASPxComboBox : ASPxWebControl, IPostBackDataHandler
    {
        private object dataSource;

        public ASPxComboBox() { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ListEditItemCollection Items { get; } = new ListEditItemCollection();

        public bool AutoPostBack { get; set; }
        public object DataSource { get => dataSource; set => dataSource = value; }
        public string TextField { get; set; }
        public string ValueField { get; set; }
        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get => Items.FindIndex(i => i.Selected);
            set { for (int i = 0; i < Items.Count; i++) Items[i].Selected = i == value; }
        }

        public ListEditItem SelectedItem
        {
            get => SelectedIndex < 0 ? null : Items[SelectedIndex];
            set => SelectedIndex = Items.IndexOf(value);
        }

        public object Value
        {
            get => SelectedItem?.Value;
            set => SelectedIndex = Items.FindIndex(i => Equals(i.Value, value) || Convert.ToString(i.Value) == Convert.ToString(value));
        }

        public string Text => SelectedItem?.Text;

        public override void DataBind()
        {
            base.DataBind();
            if (dataSource == null) return;
            Items.Clear();
            foreach (object o in (IEnumerable)dataSource)
            {
                object text = string.IsNullOrEmpty(TextField) ? o : DataBinder.Eval(o, TextField);
                Items.Add(Convert.ToString(text), string.IsNullOrEmpty(ValueField) ? o : DataBinder.Eval(o, ValueField));
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page?.RegisterRequiresPostBack(this);
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items.Select(i => new Triplet(i.Text, i.Value, i.Selected)).ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            var p = (Pair)savedState;
            base.LoadViewState(p.First);
            Items.Clear();
            foreach (Triplet t in (Triplet[])p.Second) Items.Add(new ListEditItem((string)t.First, t.Second) { Selected = (bool)t.Third });
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (!int.TryParse(postCollection[postDataKey], out int index) || index == SelectedIndex) return false;
            SelectedIndex = index;
            return true;
        }

        public void RaisePostDataChangedEvent() => SelectedIndexChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// This stub renders a plain HTML select whose option values are item indexes, while the
        /// library renders its own text input and drop-down list with client-side behaviour.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (!Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            if (AutoPostBack) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            for (int i = 0; i < Items.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.ToString());
                if (Items[i].Selected) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(Items[i].Text ?? string.Empty);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    public class CaptchaRefreshButton
    {
        public string Text { get; set; } = "Refresh";
    }

    // A text challenge kept in the session: the user types the shown code; IsValid compares it on postback.
    public class ASPxCaptcha : ASPxWebControl, IPostBackDataHandler, INamingContainer
    {
        private string posted;

        public CaptchaRefreshButton RefreshButton { get; } = new CaptchaRefreshButton();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ValidationSettings ValidationSettings { get; } = new ValidationSettings();

        private string Key => "dxCaptcha_" + UniqueID;

        public bool IsValid
        {
            get
            {
                string code = Page?.Session[Key] as string;
                return code != null && string.Equals(code, (posted ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page?.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            posted = postCollection[postDataKey];
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void Render(HtmlTextWriter writer)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var rnd = new Random();
            string code = new string(Enumerable.Range(0, 5).Select(_ => chars[rnd.Next(chars.Length)]).ToArray());
            Page.Session[Key] = code;
            // This stub writes the code as plain text, where the library draws it into a challenge
            // image.
            writer.Write("<div id=\"" + ClientID + "\"><span class=\"dxCaptchaCode\">" + code + "</span> <input type=\"text\" name=\""
                + UniqueID + "\" autocomplete=\"off\" /> <a href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, "") + "\">"
                + HttpUtility.HtmlEncode(RefreshButton.Text) + "</a>");
            if (Page.IsPostBack && !IsValid && !string.IsNullOrEmpty(ValidationSettings.RequiredField.ErrorText))
                writer.Write(" <span class=\"dxError\">" + HttpUtility.HtmlEncode(ValidationSettings.RequiredField.ErrorText) + "</span>");
            writer.Write("</div>");
        }
    }

    /// <summary>
    /// This stub declares only Value and ReadOnly and renders nothing of its own, unlike the
    /// library's control, which draws the rating items.
    /// </summary>
    public class ASPxRatingControl : ASPxWebControl
    {
        public decimal Value { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// This stub is empty, while the library's control carries client-side events such as
    /// ControlsInitialized.
    /// </summary>
    public class ASPxGlobalEvents : ASPxWebControl
    {
    }
}
