// Stands in for the host program's attributes (OzA_*): they only hold what the code sets, for the
// host's forms, lists, exports and icons to read.

using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// The icon of a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_Icon : Attribute
    {
        /// <summary>The icon file name.</summary>
        public string Name { get; set; }

        /// <summary>The small (16x16) icon file name; the icon itself when not set.</summary>
        public string Mini16x16 { get; set; }

        /// <summary>The circuit symbol image of a device type.</summary>
        public string CircuitSymbol { get; set; }

        /// <summary>
        /// Sets the icon file name.
        /// </summary>
        public OzA_Icon(string name)
        {
            Name = name;
            Mini16x16 = name;
        }
    }

    /// <summary>
    /// The readable name of a type, member or enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public partial class OzA_NiceTypeName : Attribute
    {
        /// <summary>The readable name.</summary>
        public string Name { get; set; }

        /// <summary>A shorter readable name.</summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Sets the readable name.
        /// </summary>
        public OzA_NiceTypeName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The readable name of a value: the attribute on its enum field or on its type, else its text.
        /// </summary>
        public static string Get(object value)
        {
            if (value == null)
            {
                return "";
            }
            Type type = value as Type ?? value.GetType();
            MemberInfo member = type;
            if (type.IsEnum)
            {
                FieldInfo field = type.GetField(value.ToString());
                if (field == null)
                {
                    return value.ToString();
                }
                member = field;
            }
            OzA_NiceTypeName a = member.GetCustomAttribute<OzA_NiceTypeName>();
            if (a != null)
            {
                return a.Name;
            }
            return value is Type ? type.Name : value.ToString();
        }
    }

    /// <summary>
    /// The header text of a type's form.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_FormHeader : Attribute
    {
        /// <summary>The description shown above the form.</summary>
        public string DescriptionLabel { get; set; }
    }

    /// <summary>
    /// Marks the member that orders a list.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_Order : Attribute
    {
    }

    /// <summary>
    /// Marks the member shown in combo boxes.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_ComboOption : Attribute
    {
    }

    /// <summary>
    /// A column of the export file.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_Export : Attribute
    {
        /// <summary>The column header.</summary>
        public string ExportHeaderName { get; set; }

        /// <summary>The column index.</summary>
        public int ExportColumnIndex { get; set; }

        /// <summary>
        /// Sets the column header and index.
        /// </summary>
        public OzA_Export(string exportHeaderName, int exportColumnIndex)
        {
            ExportHeaderName = exportHeaderName;
            ExportColumnIndex = exportColumnIndex;
        }
    }

    /// <summary>
    /// A column of the list (grid).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_List : Attribute
    {
        /// <summary>The column header.</summary>
        public string Header { get; set; }

        /// <summary>The control type shown in the cell, if not the plain text.</summary>
        public Type Type { get; set; }

        /// <summary>
        /// Sets the column header.
        /// </summary>
        public OzA_List(string header)
        {
            Header = header;
        }
    }

    /// <summary>
    /// The validator of a form field.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public partial class OzA_Validator : Attribute
    {
        /// <summary>The validator type.</summary>
        public Type Type { get; set; }

        /// <summary>
        /// Sets the validator type.
        /// </summary>
        public OzA_Validator(Type type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// A field of the type's form.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public partial class OzA_Form : Attribute
    {
        /// <summary>The field's description (its name on the form).</summary>
        public string DescriptionText { get; set; }

        /// <summary>The label shown beside the field.</summary>
        public string Label { get; set; }

        /// <summary>Where the label stands.</summary>
        public Ozeki.OzA.LabelPosition LabelPosition { get; set; }

        /// <summary>The tab page holding the field.</summary>
        public string TabPage { get; set; }

        /// <summary>The group box holding the field.</summary>
        public string GroupBox { get; set; }

        /// <summary>True when the group box frame is hidden.</summary>
        public bool GroupBoxHidden { get; set; }

        /// <summary>The CSS style of the field.</summary>
        public string CSSStyle { get; set; }

        /// <summary>The help text shown with the field.</summary>
        public string Description { get; set; }

        /// <summary>The popup help text.</summary>
        public string Popup { get; set; }

        /// <summary>The text shown after the field.</summary>
        public string After { get; set; }

        /// <summary>The control type of the field.</summary>
        public Type Type { get; set; }

        /// <summary>The arguments the control is created with.</summary>
        public object[] InitParameters { get; set; }

        /// <summary>True when the field may be left empty.</summary>
        public bool Nullable { get; set; }

        /// <summary>The order of the field on the form.</summary>
        public int Order { get; set; }

        /// <summary>
        /// Sets the field's description.
        /// </summary>
        public OzA_Form(string description)
        {
            DescriptionText = description;
        }
    }

    /// <summary>
    /// Validator that refuses an empty value (used as a type in <see cref="OzA_Validator"/>).
    /// </summary>
    public partial class OzValidator_NotEmpty
    {
    }

    /// <summary>
    /// Validator that refuses a value that is no port number (used as a type in <see cref="OzA_Validator"/>).
    /// </summary>
    public partial class OzValidator_Port
    {
    }
}
