// Stands in for the host program's attributes used by the serial device drivers: type descriptions,
// form and details-table extras, and the protocol documentation (commands, examples, parameters) that
// the host's help pages read. They only hold what the code sets.

namespace Ozeki
{
    /// <summary>The description of a type (full and up to 100 characters).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_Description : Attribute
    {
        /// <summary>The full description.</summary>
        public string Description { get; set; }

        /// <summary>The short description.</summary>
        public string Description100 { get; set; }

        /// <summary>Creates the description.</summary>
        public OzA_Description()
        {
        }

        /// <summary>Sets the full description.</summary>
        public OzA_Description(string description)
        {
            Description = description;
        }
    }

    public partial class OzA_FormHeader
    {
        /// <summary>The title above the form.</summary>
        public string DescriptionTitle { get; set; }
    }

    public partial class OzA_Form
    {
        /// <summary>The CSS style of the label.</summary>
        public string CSSLabel { get; set; }
    }

    /// <summary>A row of a device's details table.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class OzA_Details_ControlTable : Attribute
    {
        /// <summary>The row name.</summary>
        public string Name { get; set; }

        /// <summary>The table section.</summary>
        public string Section { get; set; }

        /// <summary>The order of the row.</summary>
        public int Order { get; set; }

        /// <summary>The control type of the row.</summary>
        public Type Type { get; set; }

        /// <summary>Whether the label is shown.</summary>
        public OzVisibility LabelVisibility { get; set; }

        /// <summary>Sets the row name.</summary>
        public OzA_Details_ControlTable(string name)
        {
            Name = name;
        }
    }

    /// <summary>The base of the protocol documentation attributes: one text.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public abstract partial class OzA_DeviceDoc : Attribute
    {
        /// <summary>The text.</summary>
        public string Value { get; set; }

        /// <summary>Sets the text.</summary>
        protected OzA_DeviceDoc(string value)
        {
            Value = value;
        }
    }

    /// <summary>The name of a protocol command.</summary>
    public partial class OzA_CommandName : OzA_DeviceDoc
    {
        /// <summary>Sets the name.</summary>
        public OzA_CommandName(string value) : base(value) { }
    }

    /// <summary>The name of the welcome event.</summary>
    public partial class OzA_CommandName_Welcome : OzA_DeviceDoc
    {
        /// <summary>Sets the name.</summary>
        public OzA_CommandName_Welcome(string value) : base(value) { }
    }

    /// <summary>A line of a command's description.</summary>
    public partial class OzA_CommandInfo : OzA_DeviceDoc
    {
        /// <summary>Sets the line.</summary>
        public OzA_CommandInfo(string value) : base(value) { }
    }

    /// <summary>The description of the welcome event.</summary>
    public partial class OzA_CommandInfo_Welcome : OzA_DeviceDoc
    {
        /// <summary>Sets the description.</summary>
        public OzA_CommandInfo_Welcome(string value) : base(value) { }
    }

    /// <summary>An example line of a command.</summary>
    public partial class OzA_Example : OzA_DeviceDoc
    {
        /// <summary>Sets the example.</summary>
        public OzA_Example(string value) : base(value) { }
    }

    /// <summary>A parameter of a command.</summary>
    public partial class OzA_DeviceParameter : OzA_DeviceDoc
    {
        /// <summary>The parameter name.</summary>
        public string Parameter { get; set; }

        /// <summary>The parameter's type.</summary>
        public string Type { get; set; }

        /// <summary>What the parameter does.</summary>
        public string Functionality { get; set; }

        /// <summary>Creates an empty parameter row.</summary>
        public OzA_DeviceParameter() : base(null) { }

        /// <summary>Creates a parameter row.</summary>
        protected OzA_DeviceParameter(string parameter, string type, string value, string functionality) : base(value)
        {
            Parameter = parameter;
            Type = type;
            Functionality = functionality;
        }
    }

    /// <summary>The "c" parameter (the command name).</summary>
    public partial class OzA_DeviceParameter_C : OzA_DeviceParameter
    {
        /// <summary>Sets the command name and what it does.</summary>
        public OzA_DeviceParameter_C(string value, string functionality = "Identifies the command.")
            : base("c", "String", value, functionality) { }
    }

    /// <summary>The "id" parameter.</summary>
    public partial class OzA_DeviceParameter_ID : OzA_DeviceParameter
    {
        /// <summary>Creates the row.</summary>
        public OzA_DeviceParameter_ID() : base("id", "String", "6 characters", "The ID of the device.") { }
    }

    /// <summary>The "t" parameter.</summary>
    public partial class OzA_DeviceParameter_T : OzA_DeviceParameter
    {
        /// <summary>Creates the row.</summary>
        public OzA_DeviceParameter_T() : base("t", "Byte", "0-255", "The transaction number.") { }
    }

    /// <summary>The "pos" parameter of the welcome.</summary>
    public partial class OzA_DeviceParameter_Pos : OzA_DeviceParameter
    {
        /// <summary>Creates the row.</summary>
        public OzA_DeviceParameter_Pos() : base("pos", "Byte", "0-255", "The position of the device on the board.") { }
    }

    /// <summary>The "c=welcome" parameter.</summary>
    public partial class OzA_DeviceParameter_Welcome : OzA_DeviceParameter
    {
        /// <summary>Creates the row.</summary>
        public OzA_DeviceParameter_Welcome() : base("c", "String", "welcome", "Identifies the welcome event.") { }
    }

    /// <summary>The "type" parameter of the welcome: the device type the board announces.</summary>
    public partial class OzA_DeviceParameter_Type : OzA_DeviceParameter
    {
        /// <summary>Sets the device type.</summary>
        public OzA_DeviceParameter_Type(string value) : base("type", "String", value, "The type of the device.") { }
    }

    /// <summary>The "name" parameter of the welcome.</summary>
    public partial class OzA_DeviceParameter_Name : OzA_DeviceParameter
    {
        /// <summary>Sets the example name.</summary>
        public OzA_DeviceParameter_Name(string value) : base("name", "String", value, "The name of the device.") { }
    }
}

namespace Ozeki.Base.Attributes
{
    /// <summary>
    /// Holds the label positions under the name the device configs use (<c>OzA.LabelPosition.Right</c>
    /// through the alias of this class); the values are those of <see cref="global::Ozeki.OzA.LabelPosition"/>.
    /// </summary>
    public partial class OzA
    {
        /// <summary>The label positions.</summary>
        public static class LabelPosition
        {
            /// <summary>Label on the left.</summary>
            public const global::Ozeki.OzA.LabelPosition Left = global::Ozeki.OzA.LabelPosition.Left;

            /// <summary>Label on the right.</summary>
            public const global::Ozeki.OzA.LabelPosition Right = global::Ozeki.OzA.LabelPosition.Right;

            /// <summary>Label above the field.</summary>
            public const global::Ozeki.OzA.LabelPosition Top = global::Ozeki.OzA.LabelPosition.Top;
        }
    }
}
