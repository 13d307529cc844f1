/*
 * Builds the cell contents of a DevExpress vertical grid as radio buttons, as a template called
 * for each data cell. InstantiateIn first drops rows whose field is empty in every visible record,
 * then gives the "SelectAll" row a select-all button through InitializeCommandColumn, and
 * otherwise adds a radio button whose text comes from MergeAddresses. Each button's client script
 * passes its field name, record index and the grid's visible record count to a page-level
 * JavaScript function when it becomes checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using DevExpress.Web;

namespace ActivationServer.AppCode
{
    public class Parameter
    {
        public string Command { get; set; }

        public Dictionary<string, int> Args { get; set; }
    }

    public class RadioTemplate : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            // The cast throws InvalidCastException if this template is attached to any container
            // other than a vertical grid data item.
            VerticalGridDataItemTemplateContainer c = (VerticalGridDataItemTemplateContainer)container;

            // The empty check runs before the command check; AreFieldsEmpty returns false for
            // "SelectAll", so that row still reaches InitializeCommandColumn.
            if (AreFieldsEmpty(c))
            {
                return;
            }

            // the command column gets the select-all button instead
            if (this.InitializeCommandColumn(c))
            {
                return;
            }

            // create the row controls
            ASPxRadioButton rb = new ASPxRadioButton();
            // For field "Street" at visible index 2 this gives ID "Street2" and client name
            // "radioButton_Street_2", so script can address each cell's button.
            rb.ID = c.Row.FieldName + c.VisibleIndex.ToString();
            string val = DataBinder.Eval(c.DataItem, c.Row.FieldName).ToString();
            MergeAddresses ma = new MergeAddresses();
            rb.Text = ma.CustomRowDisplayText(val, c.Row.FieldName);
            rb.ClientInstanceName = string.Format("radioButton_{0}_{1}", c.Row.FieldName, c.VisibleIndex);

            // select row if text is not empty
            rb.Checked = string.IsNullOrEmpty(rb.Text) ? false : true;

            // client event
            rb.ClientSideEvents.Init = string.Format("function(s, e) {{ if (s.GetChecked()) RadioButtonChecked(s, '{0}', {1}, {2}); }}", c.Row.FieldName, c.VisibleIndex, c.Grid.VisibleRecordCount);
            // The same script is wired to Init and CheckedChanged, so a button checked at render
            // time calls RadioButtonChecked when the page loads, just as a user click would.
            rb.ClientSideEvents.CheckedChanged = string.Format("function(s, e) {{ if (s.GetChecked()) RadioButtonChecked(s, '{0}', {1}, {2}); }}", c.Row.FieldName, c.VisibleIndex, c.Grid.VisibleRecordCount);

            // add controls to header area cell
            c.Controls.Add(rb);
        }

        // check for command column (last)
        private bool InitializeCommandColumn(VerticalGridDataItemTemplateContainer c)
        {
            // Only the row whose field name is "SelectAll" is treated as the command row.
            if (c.Row.FieldName != "SelectAll")
            {
                return false;
            }

            ASPxRadioButton rb = new ASPxRadioButton();
            rb.ID = c.Row.FieldName + c.VisibleIndex.ToString();
            MergeAddresses ma = new MergeAddresses();
            rb.Text = ma.GetSelectAllDisplayText();
            rb.ClientInstanceName = string.Format("selectall_{0}", c.VisibleIndex);

            // client event
            rb.ClientSideEvents.CheckedChanged = string.Format("function(s, e) {{ if (s.GetChecked()) SelectAllChecked(s, {0}, {1}); }}", c.VisibleIndex, c.Grid.VisibleRecordCount);

            // add controls to header area
            c.Controls.Add(rb);

            return true;
        }

        // check if all fields are empty
        private bool AreFieldsEmpty(VerticalGridDataItemTemplateContainer c)
        {
            // Keeps the select-all row visible even though it holds no data of its own.
            if (c.Row.FieldName == "SelectAll")
            {
                return false;
            }

            bool retVal = true;
            // Scans the visible records in order and stops at the first whose converted value is
            // non-empty; with zero visible records the row counts as empty.
            for (int i = 0; i < c.Grid.VisibleRecordCount; i++)
            {
                // show text (NULL for DbNull and string for string)
                // string comes from SQL MergeAddresses
                object obj = c.Grid.GetRecordValues(i, new string[] { c.Row.FieldName });

                if (!string.IsNullOrEmpty(Convert.ToString(obj)))
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }
    }
}
