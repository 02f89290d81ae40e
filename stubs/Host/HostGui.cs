// Stands in for what the host program's web GUI and connection install page do for a user, as typed
// lines of the host start: a page, panel, help page, grid or form is shown as text with its usable
// controls numbered, and a numbered control is clicked or changed as the browser would; an item is
// created from the key=value pairs of its form and added to its manager; a connection is installed
// by type after every installed gateway app allowed its type, renamed or removed; routes, menus, URL
// rewriting, licence notices and message queues are shown. Plain: text instead of HTML.

using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// The host start's GUI lines (they begin with a dot) and the view they show.
    /// </summary>
    public static partial class OzHostGui
    {
        private static readonly object _lock = new object();
        private static readonly List<OzGPC> _controls = new List<OzGPC>();
        private static readonly Dictionary<OzGPC, List<OzGPC>> _parts = new Dictionary<OzGPC, List<OzGPC>>();
        private static object _root;
        private static List<OzFormField> _form;

        /// <summary>
        /// Takes a GUI line and returns true when it was one:
        /// ".page &lt;app&gt;/&lt;page&gt;", ".list &lt;Type&gt;", ".new &lt;Type&gt; key=value&amp;...",
        /// ".form &lt;Type or connection&gt;", ".show", ".click &lt;n&gt;", ".set &lt;n&gt; &lt;value&gt;",
        /// ".install &lt;Type&gt; [arguments]", ".rename &lt;connection&gt; &lt;name&gt;",
        /// ".remove &lt;connection&gt;", ".routes", ".menus &lt;app&gt;", ".url &lt;url&gt; [body]",
        /// ".licence &lt;text&gt;", ".queue &lt;connection&gt;".
        /// </summary>
        public static bool HandleLine(string line, TextWriter output)
        {
            line = (line ?? "").Trim();
            if (!line.StartsWith(".") || line.Length < 2)
            {
                return false;
            }
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line.Substring(1) : line.Substring(1, space - 1)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            lock (_lock)
            {
                try
                {
                    string result = Run(verb, rest, output);
                    foreach (string l in result.Length == 0 ? new string[0] : result.Split(Environment.NewLine))
                    {
                        output.WriteLine(l);
                    }
                }
                catch (Exception ex)
                {
                    output.WriteLine("." + verb + " failed: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                }
            }
            return true;
        }

        private static string Run(string verb, string rest, TextWriter output)
        {
            string first = rest.Split(' ')[0];
            string after = rest.Length > first.Length ? rest.Substring(first.Length).Trim() : "";
            switch (verb)
            {
                case "page":
                    return OpenPage(rest, output);
                case "list":
                    object manager = Manager(FindType(first));
                    Show(manager.GetType().GetMethod("Admin").Invoke(manager, null) as OzGPC, output);
                    return "";
                case "new":
                    return NewItem(FindType(first), after);
                case "form":
                    ShowForm((object)OzMessageRouter.Instance.Find(rest) ?? Activator.CreateInstance(Creatable(FindType(first))), output);
                    return "";
                case "show":
                    Render(output);
                    return "";
                case "click":
                case "set":
                    output.WriteLine(Act(int.Parse(first, CultureInfo.InvariantCulture), verb == "set" ? after : null));
                    Render(output);
                    return "";
                case "install":
                    OzC installed = Install(FindType(first), after.Length == 0 ? new string[0] : after.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    return "Installed " + installed.Name + " (" + installed.ID + ")";
                case "rename":
                    OzC renamed = OzMessageRouter.Instance.FindAtStart(rest, out after) ?? throw new ArgumentException("no connection " + first);
                    if (Taken(renamed, after))
                    {
                        return "Refused: the name '" + after + "' is empty or taken";
                    }
                    renamed.Name = after;
                    OzConnectionManager.Instance.UpdateItem(renamed);
                    return "Renamed " + renamed.ID + " to " + after;
                case "remove":
                    OzC removed = Connection(rest);
                    if (OzConnectionManager.Instance.IsProtected(removed))
                    {
                        return removed.Name + " is protected and can't be removed";
                    }
                    return OzConnectionManager.Instance.Remove(removed) ? "Removed " + removed.Name : "Not removed: " + removed.Name;
                case "routes":
                    return string.Join(Environment.NewLine, OzRoutingRuleManager.Instance.Select().Query()
                        .Select((r, i) => (i + 1) + ". " + r.Name + ": " + r.Source?.Name + " -> " + r.Target?.Name + " (" + r.Action + ")"));
                case "menus":
                    FenreRa app = App(rest);
                    List<string> lines = new List<string>();
                    Tree(app.AppSitemap, 0, lines);
                    return string.Join(Environment.NewLine, lines);
                case "url":
                    OzHttpListenerContext context = new OzHttpListenerContext(first, after);
                    string url = OzHttpRequestFilterURLRewriter.Instance.Rewrite(context);
                    return first + " -> " + (url ?? "(not rewritten)") + (context.Response.RedirectLocation == null ? "" : ", redirected to " + context.Response.RedirectLocation);
                case "licence":
                    OzFeatureLicensing.Instance.Notify(rest);
                    return "Licence notice sent";
                case "queue":
                    Show(new OzGPC_MessageQueue(Connection(rest).Queue), output);
                    return "";
                default:
                    return "No GUI line ." + verb;
            }
        }

        /// <summary>
        /// Shows a control (page, panel, help page, grid) as the current view.
        /// </summary>
        public static void Show(OzGPC gpc, TextWriter output)
        {
            lock (_lock)
            {
                _root = gpc;
                _form = null;
                _parts.Clear();
                Render(output);
            }
        }

        /// <summary>
        /// Shows the settings form of an item (with a device's settings) as the current view.
        /// </summary>
        private static void ShowForm(object item, TextWriter output)
        {
            lock (_lock)
            {
                _root = item;
                _form = OzSettingsForm.Read(item);
                if (item is OzC_DeviceSerial device)
                {
                    // The device's settings on their own lines, once (not also under a field holding them).
                    _form.RemoveAll(f => f.Value != null && f.Value == device.Config);
                    _form.AddRange(OzSettingsForm.Read(device.Config));
                }
                _parts.Clear();
                Render(output);
            }
        }

        private static string OpenPage(string path, TextWriter output)
        {
            int slash = path.IndexOf('/');
            FenreRa app = App(slash < 0 ? path : path.Substring(0, slash));
            string name = slash < 0 ? "" : path.Substring(slash + 1);
            OzGSN node = Nodes(app.AppSitemap).FirstOrDefault(n => n.PageType != null && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
            if (node == null)
            {
                return "No page " + name + " in " + app.AppName;
            }
            OzGPC page = (OzGPC)Activator.CreateInstance(node.PageType, node.InitParam ?? new object[0]);
            (page as OzGPC_Container)?.IndexB(new OzHttpRequestParams());
            Show(page, output);
            return "";
        }

        private static IEnumerable<OzGSN> Nodes(OzGSN node)
        {
            foreach (OzGSN child in node.Children)
            {
                yield return child;
                foreach (OzGSN n in Nodes(child))
                {
                    yield return n;
                }
            }
        }

        private static void Tree(OzGSN node, int depth, List<string> lines)
        {
            foreach (OzGSN child in node.Children)
            {
                string target = child.Url != null ? " -> " + child.Url : child.PageType != null ? " [" + child.PageType.Name + "]" : "";
                lines.Add(new string(' ', depth * 2) + (child.Name ?? "----") + target + (child.Visibility == OzVisibility.None ? " (hidden)" : ""));
                Tree(child, depth + 1, lines);
            }
        }

        private static FenreRa App(string name)
        {
            return FenreRaMan_Installed.Instance.Select().Query().FirstOrDefault(a => string.Equals(a.AppName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(a.AppSitemap?.Prefix, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("no app " + name);
        }

        private static OzC Connection(string idOrName)
        {
            return OzMessageRouter.Instance.Find(idOrName)
                ?? OzConnectionManager.Instance.Select().Query().FirstOrDefault(c => c.ID == idOrName || string.Equals(c.Name, idOrName, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("no connection " + idOrName);
        }

        /// <summary>
        /// The loaded class of that name (in any namespace).
        /// </summary>
        private static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                .FirstOrDefault(t => t.Name == name && t.IsClass)
                ?? throw new ArgumentException("no type " + name);
        }

        /// <summary>
        /// True when the ID or name is empty or another connection has it as its ID or name.
        /// </summary>
        private static bool Taken(OzC connection, string idOrName)
        {
            return string.IsNullOrWhiteSpace(idOrName) || OzConnectionManager.Instance.Select().Query().Append(OzMessageRouter.Instance.Find(idOrName))
                .Any(c => c != null && c != connection && (string.Equals(c.ID, idOrName, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Name, idOrName, StringComparison.OrdinalIgnoreCase)));
        }

        private static object Manager(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                object m = OzDefaultItemManagerList.GetDefaultItemManager(t);
                if (m != null)
                {
                    return m;
                }
            }
            // A manager not used yet is created (and registers itself) as on the host's start.
            Type managerType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                .FirstOrDefault(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(OzItemManager<>)
                    && t.BaseType.GetGenericArguments()[0].IsAssignableFrom(type) && t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static) != null);
            return managerType?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null)
                ?? throw new ArgumentException("no manager of " + type.Name);
        }

        /// <summary>
        /// The type created for a type: the first type its entity description's selector offers.
        /// </summary>
        private static Type Creatable(Type type)
        {
            Type selector = OzEntityDescription.Create(type).TypeSelector;
            List<Type> options = selector == null ? null : selector.GetProperty("Options")?.GetValue(Activator.CreateInstance(selector)) as List<Type>;
            return options?.FirstOrDefault(type.IsAssignableFrom) ?? type;
        }

        /// <summary>
        /// Creates an item as its form does: each key names a form field (its property, label or
        /// description) and sets it; a field left empty that must not be empty refuses the item;
        /// then the item goes to its type's manager. A connection is not created here but installed.
        /// </summary>
        private static string NewItem(Type type, string pairs)
        {
            if (typeof(OzC).IsAssignableFrom(Creatable(type)))
            {
                return type.Name + " is a connection type: .install installs it";
            }
            object item = Activator.CreateInstance(Creatable(type));
            List<OzFormField> fields = OzSettingsForm.Read(item);
            foreach (OzFormField f in fields.Where(f => f.Value == null && f.Property.CanWrite && typeof(IList).IsAssignableFrom(f.Property.PropertyType)))
            {
                // A check box list with nothing checked gives an empty list.
                f.Property.SetValue(item, Activator.CreateInstance(f.Property.PropertyType));
            }
            foreach (string pair in (pairs ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = (eq < 0 ? pair : pair.Substring(0, eq)).Trim();
                string value = eq < 0 ? "" : pair.Substring(eq + 1).Trim();
                OzFormField field = fields.FirstOrDefault(f => new[] { f.Property.Name, f.Form.Label, f.Form.DescriptionText }.Any(n => string.Equals(n, key, StringComparison.OrdinalIgnoreCase)));
                if (field == null)
                {
                    return "No field " + key + " on the form of " + type.Name;
                }
                field.Property.SetValue(item, FieldValue(field, value));
            }
            foreach (OzFormField f in fields)
            {
                object v = f.Property.GetValue(item);
                bool empty = v == null || (v is string s && s.Length == 0) || (v is ICollection c && c.Count == 0);
                if (empty && f.Property.GetCustomAttributes<OzA_Validator>(true).Any(a => a.Type == typeof(OzValidator_NotEmpty)))
                {
                    return "Refused: " + (f.Form.Label ?? f.Form.DescriptionText) + " must not be empty";
                }
            }
            object manager = Manager(item.GetType());
            bool added = (bool)manager.GetType().GetMethod("Add", new[] { ((IOzItemManager)manager).ItemType }).Invoke(manager, new[] { item });
            return added ? "Added " + item : "Refused by the manager (is the name or date taken?): " + item;
        }

        private static object FieldValue(OzFormField field, string value)
        {
            Type t = field.Property.PropertyType;
            MethodInfo find = field.Control?.GetType().GetMethod("FindOption");
            if (find != null)
            {
                return find.Invoke(field.Control, new object[] { value });
            }
            if (typeof(IList).IsAssignableFrom(t) && t != typeof(string))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (string v in value.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    list.Add(v.Trim());
                }
                return list;
            }
            if (t == typeof(DateTime))
            {
                return DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
            if (t == typeof(OzColor))
            {
                return FieldColor(value);
            }
            return OzDeviceHost.ConvertArg(value, t);
        }

        /// <summary>
        /// Installs a connection of that type as the host's install page does: every installed
        /// gateway app must allow the type first; the words are the arguments of its constructor
        /// (or its name, for a type created without arguments). An ID or name that is empty or
        /// another connection's is refused.
        /// </summary>
        private static OzC Install(Type type, string[] words)
        {
            if (!typeof(OzC).IsAssignableFrom(type))
            {
                throw new ArgumentException(type.Name + " is not a connection type");
            }
            foreach (FenreRaGw app in FenreRaMan_Installed.Instance.Select().Query().OfType<FenreRaGw>())
            {
                if (!app.CanInstallConnectionType(type))
                {
                    throw new InvalidOperationException(app.AppName + " does not allow a connection of type " + type.Name + " to be installed");
                }
            }
            ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == words.Length && c.GetParameters().All(p => p.ParameterType == typeof(string)));
            OzC connection;
            if (ctor != null)
            {
                connection = (OzC)ctor.Invoke(words);
            }
            else
            {
                connection = (OzC)Activator.CreateInstance(type);
                if (words.Length > 0)
                {
                    connection.Name = string.Join(" ", words);
                }
            }
            if (Taken(connection, connection.ID) || Taken(connection, connection.Name))
            {
                throw new InvalidOperationException("the ID or name of " + (connection.Name ?? connection.ID) + " is empty or taken");
            }
            if (!OzConnectionManager.Instance.Add(connection))
            {
                throw new InvalidOperationException("the connection list refused " + connection.Name);
            }
            return connection;
        }

        private static string Act(int number, string value)
        {
            if (number < 1 || number > _controls.Count)
            {
                return "No control [" + number + "] in the view";
            }
            OzGPC c = _controls[number - 1];
            if (!c.Enabled)
            {
                return "[" + number + "] is disabled";
            }
            if (value != null && (c is OzGPC_Button || c is OzGPC_Submit))
            {
                return "[" + number + "] is a button: .click " + number + " clicks it";
            }
            switch (c)
            {
                case OzGPC_Button b:
                    b.CallOnClick(new OzAjaxUpdateArgs { Value = value });
                    break;
                case OzGPC_SwitchButton s:
                    s.HostSwitch(value == null ? !s.IsChecked : OnOff(value));
                    break;
                case OzGPC_CheckBox cb:
                    cb.HostCheck(value == null ? !cb.Checked : OnOff(value));
                    break;
                case OzGPC_TextBox tb:
                    tb.Value = value ?? "";
                    break;
                case OzGPC_ComboBox combo:
                    // The browser offers only the options.
                    OzGPC_Option option = combo.Options.FirstOrDefault(o => string.Equals(o.Text, value, StringComparison.OrdinalIgnoreCase) || o.Value == value);
                    if (option == null)
                    {
                        return Refused(number, value, "not one of the options");
                    }
                    combo.Value = option.Value;
                    break;
                case OzGPC_NumberPickerInt ni:
                    int whole = int.Parse(value, CultureInfo.InvariantCulture);
                    if (whole < ni.Minimum || whole > ni.Maximum)
                    {
                        return Refused(number, value, "outside " + ni.Minimum + ".." + ni.Maximum);
                    }
                    ni.Value = whole;
                    break;
                case OzGPC_NumberPickerDouble nd:
                    double picked = value.ToDoubleInvariant();
                    if (!(picked >= nd.Minimum && picked <= nd.Maximum))
                    {
                        return Refused(number, value, "outside " + nd.Minimum.FromDoubleInvariant() + ".." + nd.Maximum.FromDoubleInvariant());
                    }
                    nd.HostInput(picked);
                    break;
                case OzGPC_ColorPicker cp:
                    OzColor color = value.Contains(',') ? OzGPC_ColorPicker.FromToString(value) : FieldColor(value);
                    if (color == OzColor.Transparent)
                    {
                        return Refused(number, value, "not a colour (r,g,b 0-255, a name or #RRGGBB)");
                    }
                    cp.HostInput(color);
                    break;
                case OzGPC_Thermostat th:
                    double temperature = value.ToDoubleInvariant();
                    if (!(temperature >= th.Minimum && temperature <= th.Maximum))
                    {
                        return Refused(number, value, "outside " + th.Minimum + ".." + th.Maximum);
                    }
                    th.HostChange(temperature);
                    break;
                case OzGPC_TimelineNavigator tn:
                    double position = value.ToDoubleInvariant();
                    if (!(position >= tn.Min && position <= tn.Max))
                    {
                        return Refused(number, value, "outside " + tn.Min.FromDoubleInvariant() + ".." + tn.Max.FromDoubleInvariant());
                    }
                    tn.HostClick(position);
                    break;
                default:
                    PropertyInfo enumValue = c.GetType().GetProperty("Value");
                    if (enumValue != null && enumValue.PropertyType.IsEnum && value != null)
                    {
                        if (!Enum.TryParse(enumValue.PropertyType, value, true, out object member) || !Enum.IsDefined(enumValue.PropertyType, member))
                        {
                            return Refused(number, value, "not one of the options");
                        }
                        enumValue.SetValue(c, member);
                        break;
                    }
                    c.JS.HostClick(c, new OzAjaxUpdateArgs { Value = value });
                    break;
            }
            return (value == null ? "Clicked [" : "Set [") + number + "]";
        }

        private static string Refused(int number, string value, string why)
        {
            return "[" + number + "] refused " + value + ": " + why;
        }

        /// <summary>A colour by its name or as hex digits ("#00FF00").</summary>
        private static OzColor FieldColor(string value)
        {
            return OzColorTypeConverter.convertFromColorName(value, out OzColor named) ? named : OzColor.FromArgbHexa(value);
        }

        private static bool OnOff(string value)
        {
            return value == "1" || value.Equals("on", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static void Render(TextWriter output)
        {
            _controls.Clear();
            List<string> lines = new List<string>();
            HashSet<object> seen = new HashSet<object>();
            if (_form != null)
            {
                lines.Add("form of " + OzA_NiceTypeName.Get(_root.GetType()) + " " + (_root as OzManagedItemWithName)?.Name);
                foreach (OzFormField f in _form)
                {
                    Field(f, 1, lines, seen);
                }
            }
            else
            {
                Walk(_root as OzGPC, 0, lines, seen);
            }
            foreach (string l in lines)
            {
                output.WriteLine(l);
            }
        }

        private static void Field(OzFormField f, int depth, List<string> lines, HashSet<object> seen)
        {
            object owner = f.Property.DeclaringType.IsInstanceOfType(_root) ? _root : (_root as OzC_DeviceSerial)?.Config;
            object value = owner == null ? f.Value : f.Property.GetValue(owner);
            string text = value is IEnumerable e && !(value is string) ? string.Join(",", e.Cast<object>()) : value?.ToString();
            lines.Add(new string(' ', depth * 2) + (f.Form.TabPage == null ? "" : f.Form.TabPage + "/") + (f.Form.GroupBox == null ? "" : f.Form.GroupBox + "/")
                + (string.IsNullOrEmpty(f.Form.Label) ? f.Form.DescriptionText : f.Form.Label) + " (" + f.Property.Name + ")"
                + (f.Control is IInput || f.Fields.Count > 0 || value == owner ? "" : " = " + text));
            if (f.Control is IInput)
            {
                // A control that takes the item acts on it (e.g. a calibration's buttons).
                Walk(f.Control, depth + 1, lines, seen);
            }
            else if (f.Control?.GetType().GetMethod("GetOptions") != null)
            {
                // The choices a combo box over a manager offers.
                lines.Add(new string(' ', (depth + 1) * 2) + Leaf(f.Control));
            }
            foreach (OzFormField sub in f.Fields)
            {
                lines.Add(new string(' ', (depth + 1) * 2) + (sub.Form.Label ?? sub.Form.DescriptionText) + " (" + sub.Property.Name + ") = " + sub.Value);
            }
        }

        private static string Number(OzGPC c, string text)
        {
            _controls.Add(c);
            return "[" + _controls.Count + "] " + text + (c.Enabled ? "" : " (disabled)");
        }

        private static string Leaf(OzGPC g)
        {
            switch (g)
            {
                case OzGPC_Label l:
                    return string.IsNullOrEmpty(l.Text) ? "" : l.Text;
                case OzGPC_Button b:
                    return Number(b, "button " + b.Text);
                case OzGPC_SwitchButton s:
                    return Number(s, "switch " + (s.IsChecked ? "on" : "off"));
                case OzGPC_CheckBox c:
                    return Number(c, "check box " + (c.Checked ? "on" : "off"));
                case OzGPC_TextBox t:
                    return Number(t, "input " + t.Name + " = " + t.Value + (string.IsNullOrEmpty(t.Suffix) ? "" : " " + t.Suffix));
                case OzGPC_ComboBox c:
                    return Number(c, "choice " + c.Name + " = " + c.Value + " (" + string.Join(", ", c.Options.Select(o => o.Text)) + ")");
                case OzGPC_NumberPickerInt n:
                    return Number(n, "number " + n.Name + " = " + n.Value + " (" + n.Minimum + ".." + n.Maximum + ")");
                case OzGPC_NumberPickerDouble n:
                    return Number(n, "number " + n.Name + " = " + n.Value.FromDoubleInvariant() + " (" + n.Minimum.FromDoubleInvariant() + ".." + n.Maximum.FromDoubleInvariant() + ")");
                case OzGPC_ColorPicker c:
                    return Number(c, "colour " + c.Name + " = " + c.Value.R + "," + c.Value.G + "," + c.Value.B);
                case OzGPC_Thermostat t:
                    return Number(t, "thermostat = " + t.Temperature.FromDoubleInvariant());
                case OzGPC_TimelineNavigator t:
                    return Number(t, "slider = " + t.Value.FromDoubleInvariant() + " (" + t.Min.FromDoubleInvariant() + ".." + t.Max.FromDoubleInvariant() + ")");
                case OzGPC_Submit s:
                    return s.JS.HasClick ? Number(s, "button " + s.Text) : "submit " + s.Text;
                case OzGPC_Joystick j:
                    return "joystick x=" + j.X + " y=" + j.Y + (j.Pushed ? " pushed" : "");
                case OzGPC_Compass c:
                    return "compass " + c.Angle;
                case OzGPC_Image i:
                    return string.IsNullOrEmpty(i.Src) ? "" : "image " + i.Src;
                case OzGPC_Hyperlink h:
                    return "link " + h.Text + " -> " + h.Url;
                case OzGPC_Logviewer v:
                    return "log viewer of '" + v.Source?.Name + "' (last " + v.MaxLines + " lines)";
                case OzGPC_Toolbar t:
                    return "toolbar: " + string.Join(" ", t.Items);
                case OzGPC_DateTimeClock _:
                case OzGPC_Null _:
                    return "";
            }
            Type type = g.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(OzGPC_ComboBox_Enum<>))
            {
                return Number(g, "choice = " + type.GetProperty("Value").GetValue(g) + " (" + string.Join(", ", Enum.GetNames(type.GetGenericArguments()[0])) + ")");
            }
            if (type.GetMethod("GetOptions") is MethodInfo options)
            {
                return "choice (" + string.Join(", ", (List<string>)options.Invoke(g, null)) + ")";
            }
            return null;
        }

        private static void Walk(OzGPC g, int depth, List<string> lines, HashSet<object> seen)
        {
            if (g == null || !seen.Add(g))
            {
                return;
            }
            string pad = new string(' ', depth * 2);
            string leaf = Leaf(g);
            if (leaf != null)
            {
                if (leaf.Length > 0)
                {
                    lines.Add(pad + leaf);
                }
                return;
            }
            if (g.JS.HasClick)
            {
                lines.Add(pad + Number(g, "click " + g.GetType().Name));
            }
            Type type = g.GetType();
            switch (g)
            {
                case OzGPC_Device d:
                    lines.Add(pad + "panel of " + d.ControlledDevice?.TypeWithName());
                    if (!_parts.TryGetValue(d, out List<OzGPC> parts))
                    {
                        parts = new List<OzGPC> { d.GetTestGPC(), d.GetInputGPC() };
                        _parts[d] = parts;
                    }
                    foreach (OzGPC part in parts.Where(p => p != d))
                    {
                        Walk(part, depth + 1, lines, seen);
                    }
                    lock (d.Events)
                    {
                        lines.AddRange(d.Events.Select(e => pad + "  event: " + e));
                    }
                    return;
                case OzGPC_DeviceSerial_Help h:
                    lines.Add(pad + "help of " + h.Device?.TypeWithName());
                    foreach (OzGPC_DeviceSerial_HelpOfBoard b in h.Boards)
                    {
                        lines.Add(pad + "  board " + b.BoardType + ": sketches " + string.Join(", ", b.Ino()) + "; wiring " + string.Join(", ", b.Wiring())
                            + "; libraries " + string.Join(", ", b.Libs()) + "; parts " + string.Join(", ", b.Parts()));
                    }
                    lines.AddRange(h.MessagesToDevice.Select(m => pad + "  to the device: " + m.Key + " " + m.Value));
                    lines.AddRange(h.MessagesFromDevice.Select(m => pad + "  from the device: " + m.Key + " " + m.Value));
                    foreach (OzDeviceCommandDoc c in h.Commands)
                    {
                        lines.Add(pad + "  command " + c.Name + (c.Examples.Count == 0 ? "" : ": " + string.Join(" | ", c.Examples)));
                    }
                    return;
                case OzGPC_TabControl t:
                    foreach (OzGPC_TabItem tab in t.Tabs)
                    {
                        Walk(tab, depth, lines, seen);
                    }
                    return;
                case OzGPC_TabItem tab:
                    lines.Add(pad + "tab " + tab.Header);
                    Walk(tab.Content, depth + 1, lines, seen);
                    return;
                case OzGPC_Container c:
                    lines.Add(pad + type.Name);
                    Walk(c.Content, depth + 1, lines, seen);
                    return;
                case OzGPC_DialogWindow w:
                    lines.Add(pad + "dialog " + w.Title?.Text + (w.Visible ? "" : " (hidden)"));
                    Walk(w.Content, depth + 1, lines, seen);
                    return;
                case OzGPC_List l:
                    foreach (OzGPC item in l.Items.ToList())
                    {
                        Walk(item, depth, lines, seen);
                    }
                    return;
                case OzGPC_Table t:
                    foreach (OzGPC_TableRow row in t.Records.ToList())
                    {
                        List<string> cells = row.Data.Select(d => d.Element == null ? "" : Leaf(d.Element)).ToList();
                        if (cells.All(x => x != null))
                        {
                            lines.Add(pad + "| " + string.Join(" | ", cells) + " |");
                            continue;
                        }
                        foreach (OzGPC_TableData d in row.Data)
                        {
                            Walk(d.Element, depth + 1, lines, seen);
                        }
                    }
                    return;
                case OzGPC_MessageQueue q:
                    lines.Add(pad + "message queue " + q.Queue.Name);
                    Walk(q.Grid, depth + 1, lines, seen);
                    return;
                case Page_Calendar p:
                    Grid(p.DayTypeManager, depth, lines);
                    Grid(p.DayManager, depth, lines);
                    return;
                case Page_CalendarDays p:
                    Grid(p.DayTypeManager, depth, lines);
                    Grid(p.DayManager, depth, lines);
                    return;
            }
            PropertyInfo managed = type.GetProperty("Manager");
            if (managed != null && managed.GetValue(g) is IOzItemManager manager)
            {
                Grid(manager, depth, lines);
                object model = type.GetProperty("Model")?.GetValue(g);
                object exportImport = model?.GetType().GetProperty("ExportImport").GetValue(model);
                if (exportImport != null)
                {
                    lines.Add(pad + "  export/import as " + exportImport.GetType().GetProperty("Extension").GetValue(exportImport));
                }
                return;
            }
            PropertyInfo grid = type.GetProperty("Grid");
            if (grid != null && grid.GetValue(g) is OzGPC inner)
            {
                Walk(inner, depth, lines, seen);
                return;
            }
            lines.Add(pad + type.Name);
            Fields(g, depth + 1, lines, seen);
        }

        /// <summary>
        /// The controls a panel's own class holds in its fields (those not shown through its parts).
        /// </summary>
        private static void Fields(OzGPC g, int depth, List<string> lines, HashSet<object> seen)
        {
            for (Type t = g.GetType(); t != null && t.Assembly != typeof(OzGPC).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (typeof(OzGPC).IsAssignableFrom(f.FieldType))
                    {
                        Walk(f.GetValue(g) as OzGPC, depth, lines, seen);
                    }
                    else if (typeof(IOzItemManager).IsAssignableFrom(f.FieldType) && f.GetValue(g) is IOzItemManager m && seen.Add(m))
                    {
                        Grid(m, depth, lines);
                    }
                }
            }
        }

        /// <summary>
        /// A manager's items with the columns their OzA_List attributes give; a column with a
        /// control type shows that control, created for the row's value.
        /// </summary>
        private static void Grid(IOzItemManager manager, int depth, List<string> lines)
        {
            string pad = new string(' ', depth * 2);
            if (manager == null)
            {
                return;
            }
            List<PropertyInfo> columns = manager.ItemType.GetProperties().Where(p => p.GetCustomAttribute<OzA_List>(true) != null).ToList();
            IList items = manager.GetItemList();
            lines.Add(pad + "grid of " + OzA_NiceTypeName.Get(manager.ItemType) + " (" + items.Count + " rows): "
                + string.Join(" | ", columns.Select(c => c.GetCustomAttribute<OzA_List>(true).Header)));
            int row = 0;
            foreach (object item in items)
            {
                List<string> cells = new List<string>();
                foreach (PropertyInfo c in columns)
                {
                    object value = c.GetValue(item);
                    Type control = c.GetCustomAttribute<OzA_List>(true).Type;
                    if (control != null && typeof(OzGPC).IsAssignableFrom(control))
                    {
                        cells.Add(Leaf((OzGPC)Activator.CreateInstance(control, value)));
                    }
                    else
                    {
                        cells.Add(value is OzColor color ? "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2") : value?.ToString() ?? "");
                    }
                }
                lines.Add(pad + "  " + (++row) + ": " + (columns.Count == 0 ? item.ToString() : string.Join(" | ", cells)));
            }
        }
    }
}
