// Written for this build from its callers (the first commit uses MKWeb but does not hold it): a grid field
// (database column, caption, type, control, value mapping), the list of them, and the grid frame type.
using System.Collections.Generic;
using MKDataManipulation;

namespace MKWeb
{
    public class DataField
    {
        public string Field { get; set; }
        public string Caption { get; set; }
        public System.TypeCode DataType { get; set; }
        public string ControlType { get; set; }
        public bool VisibleInGrid { get; set; } = true;
        public ManipulationField ManipulationData { get; set; }

        public DataField(string field, string caption, System.TypeCode dataType, string controlType, ManipulationField manipulationData)
        {
            Field = field;
            Caption = caption;
            DataType = dataType;
            ControlType = controlType;
            ManipulationData = manipulationData;
        }
    }

    public class DataFields : List<DataField>
    {
    }

    /// <summary>
    /// The frame of a grid page; ManageUsers declares one and uses no member of it.
    /// </summary>
    public class GridViewFrame
    {
    }
}
