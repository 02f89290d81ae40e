// Stands in for the host program's settings forms: the form of an item is laid out from the OzA_Form
// attributes of its properties. Plain: the fields are read with their values, and the control a field
// names is created with its InitParameters and, when it takes a value (IInput), given the value;
// nothing is rendered.

using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// One field of a settings form.
    /// </summary>
    public partial class OzFormField
    {
        /// <summary>The property shown.</summary>
        public PropertyInfo Property { get; set; }

        /// <summary>The property's form attribute.</summary>
        public OzA_Form Form { get; set; }

        /// <summary>The property's value.</summary>
        public object Value { get; set; }

        /// <summary>The control the attribute names (null when it names none).</summary>
        public OzGPC Control { get; set; }

        /// <summary>The fields of the value's own form (when the value has one).</summary>
        public List<OzFormField> Fields { get; set; } = new List<OzFormField>();
    }

    /// <summary>
    /// Reads the settings form of an item.
    /// </summary>
    public static partial class OzSettingsForm
    {
        /// <summary>
        /// The form fields of the item's public properties that carry OzA_Form, in their Order.
        /// </summary>
        public static List<OzFormField> Read(object item)
        {
            var fields = new List<OzFormField>();
            if (item == null)
            {
                return fields;
            }
            foreach (var p in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var form = p.GetCustomAttribute<OzA_Form>(true);
                if (form == null || p.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var field = new OzFormField { Property = p, Form = form, Value = p.GetValue(item) };
                if (form.Type != null && typeof(OzGPC).IsAssignableFrom(form.Type))
                {
                    try
                    {
                        field.Control = (OzGPC)Activator.CreateInstance(form.Type, form.InitParameters ?? new object[0]);
                    }
                    catch (MissingMethodException)
                    {
                        // A control type the stand-in holds without those parameters (a text area) stays out.
                    }
                    (field.Control as IInput)?.SetValue(field.Value);
                }
                if (field.Value != null && field.Value != item && !(field.Control is IInput))
                {
                    field.Fields = Read(field.Value);
                }
                fields.Add(field);
            }
            return fields.OrderBy(f => f.Form.Order).ToList();
        }
    }
}
