// Stands in for the host program's web GUI controls used by the serial device panels and help pages.
// Plain classes holding what the code sets; nothing is rendered. A control's event fires only when the
// host (or a test) calls its Host* method, as a browser would.

using System.Globalization;

namespace Ozeki
{
    /// <summary>How the items of a list stand.</summary>
    public enum OzListItemType
    {
        /// <summary>Under each other.</summary>
        Vertical = 0,
        /// <summary>Under each other (other spelling).</summary>
        OU_Vertical = Vertical,
        /// <summary>Side by side.</summary>
        Horizontal = 1,
        /// <summary>Side by side (other spelling).</summary>
        Horisontal = Horizontal,
        /// <summary>Side by side (other spelling).</summary>
        OU_Horizontal = Horizontal,
        /// <summary>A plain unordered list.</summary>
        Unordered = 2,
    }

    /// <summary>Flex item alignment.</summary>
    public enum BoxAlignItems
    {
        /// <summary>Centered.</summary>
        Center = 0,
        /// <summary>Centered (other spelling).</summary>
        center = Center,
        /// <summary>Centered vertically.</summary>
        Vertical_center = Center,
    }

    /// <summary>Flex content justification.</summary>
    public enum BoxJustifyContent
    {
        /// <summary>Centered.</summary>
        Center = 0,
        /// <summary>Space between the items.</summary>
        SpaceBetween = 1,
        /// <summary>Space between the items (other spelling).</summary>
        Space_between = SpaceBetween,
    }

    /// <summary>CSS display.</summary>
    public enum BoxDisplay
    {
        /// <summary>Flex box.</summary>
        Flex = 0,
    }

    /// <summary>CSS position.</summary>
    public enum BoxPosition
    {
        /// <summary>Absolute.</summary>
        Absolute = 0,
    }

    /// <summary>Text alignment.</summary>
    public enum TextAlign
    {
        /// <summary>Centered.</summary>
        Center = 0,
        /// <summary>Centered (other spelling).</summary>
        center = Center,
        /// <summary>Right.</summary>
        Right = 1,
        /// <summary>Justified.</summary>
        Justify = 2,
    }

    /// <summary>Font weight.</summary>
    public enum OzFontWeight
    {
        /// <summary>Bold.</summary>
        Bold = 0,
    }

    /// <summary>CSS box sizing.</summary>
    public enum BasicUIBoxSizing
    {
        /// <summary>border-box.</summary>
        BorderBox = 0,
    }

    /// <summary>Table border collapse.</summary>
    public enum TableBorderCollapse
    {
        /// <summary>collapse.</summary>
        Collapse = 0,
    }

    /// <summary>How a joystick control is drawn.</summary>
    public enum OzJoystickDisplayMode
    {
        /// <summary>The normal look.</summary>
        NORMAL = 0,
    }

    /// <summary>CSS size constants.</summary>
    public static partial class OzSize
    {
        /// <summary>14px.</summary>
        public const string FONT_14PX = "14px";
        /// <summary>16px.</summary>
        public const string FONT_16PX = "16px";
        /// <summary>20px.</summary>
        public const string FONT_20PX = "20px";
        /// <summary>10px.</summary>
        public const string PADDING_10PX = "10px";
        /// <summary>15px.</summary>
        public const string PADDING_15PX = "15px";
        /// <summary>20px.</summary>
        public const string PADDING_20PX = "20px";
        /// <summary>30px.</summary>
        public const string WIDTH_30PX = "30px";
        /// <summary>60px.</summary>
        public const string WIDTH_60PX = "60px";
        /// <summary>70px.</summary>
        public const string WIDTH_70PX = "70px";
        /// <summary>80px.</summary>
        public const string WIDTH_80PX = "80px";
        /// <summary>120px.</summary>
        public const string WIDTH_120PX = "120px";
        /// <summary>160px.</summary>
        public const string WIDTH_160PX = "160px";
        /// <summary>170px.</summary>
        public const string WIDTH_170PX = "170px";
        /// <summary>100%.</summary>
        public const string WIDTH_100PCT = "100%";
    }

    public partial class OzCSSBox
    {
        /// <summary>Maximum width.</summary>
        public string MaxWidth { get; set; }
        /// <summary>Minimum width.</summary>
        public string MinWidth { get; set; }
        /// <summary>Maximum height.</summary>
        public string MaxHeight { get; set; }
        /// <summary>Margin.</summary>
        public string Margin { get; set; }
        /// <summary>Bottom margin.</summary>
        public string MarginBottom { get; set; }
        /// <summary>Left margin.</summary>
        public string MarginLeft { get; set; }
        /// <summary>Padding.</summary>
        public string Padding { get; set; }
        /// <summary>Right padding.</summary>
        public string PaddingRight { get; set; }
        /// <summary>Left padding.</summary>
        public string PaddingLeft { get; set; }
        /// <summary>Bottom padding.</summary>
        public string PaddingBottom { get; set; }
        /// <summary>Left offset.</summary>
        public string Left { get; set; }
        /// <summary>Flex item alignment.</summary>
        public BoxAlignItems AlignItems { get; set; }
        /// <summary>Flex justification.</summary>
        public BoxJustifyContent JustifyContent { get; set; }
        /// <summary>Display.</summary>
        public BoxDisplay Display { get; set; }
        /// <summary>Position.</summary>
        public BoxPosition Position { get; set; }
    }

    /// <summary>The text settings of a control's CSS.</summary>
    public partial class OzCSSText
    {
        /// <summary>Font size.</summary>
        public string FontSize { get; set; }
        /// <summary>Font weight.</summary>
        public OzFontWeight FontWeight { get; set; }
        /// <summary>Alignment.</summary>
        public TextAlign TextAlign { get; set; }
        /// <summary>Line height.</summary>
        public string LineHeight { get; set; }
    }

    /// <summary>The border settings of a control's CSS.</summary>
    public partial class OzCSSBorder
    {
        /// <summary>The whole border.</summary>
        public string Border { get; set; }
        /// <summary>Left border.</summary>
        public string Left { get; set; }
        /// <summary>Right border.</summary>
        public string Right { get; set; }
        /// <summary>Top border.</summary>
        public string Top { get; set; }
        /// <summary>Bottom border.</summary>
        public string Bottom { get; set; }
        /// <summary>Left border (other name).</summary>
        public string BorderLeft { get; set; }
        /// <summary>Right border (other name).</summary>
        public string BorderRight { get; set; }
        /// <summary>Bottom border (other name).</summary>
        public string BorderBottom { get; set; }
    }

    /// <summary>The background settings of a control's CSS.</summary>
    public partial class OzCSSBackground
    {
        /// <summary>Background colour.</summary>
        public OzColor Color { get; set; }
        /// <summary>Background (CSS text).</summary>
        public string Background { get; set; }
    }

    /// <summary>The table settings of a control's CSS.</summary>
    public partial class OzCSSTable
    {
        /// <summary>Border collapse.</summary>
        public TableBorderCollapse BorderCollapse { get; set; }
    }

    /// <summary>The basic settings of a control's CSS.</summary>
    public partial class OzCSSBasic
    {
        /// <summary>Box sizing.</summary>
        public BasicUIBoxSizing BoxSizing { get; set; }
    }

    public partial class OzCSS
    {
        /// <summary>The text settings.</summary>
        public OzCSSText Text { get; } = new OzCSSText();
        /// <summary>The border settings.</summary>
        public OzCSSBorder Border { get; } = new OzCSSBorder();
        /// <summary>The background settings.</summary>
        public OzCSSBackground Background { get; } = new OzCSSBackground();
        /// <summary>The table settings.</summary>
        public OzCSSTable Table { get; } = new OzCSSTable();
        /// <summary>The basic settings.</summary>
        public OzCSSBasic Basic { get; } = new OzCSSBasic();
    }

    public partial class OzJS
    {
        /// <summary>Raised when the control is clicked.</summary>
        public event EventHandler<OzAjaxUpdateArgs> OnClick;

        /// <summary>Clicks the control, as the browser would.</summary>
        public void HostClick(object sender, OzAjaxUpdateArgs e)
        {
            OnClick?.Invoke(sender, e ?? new OzAjaxUpdateArgs());
        }

        /// <summary>True when something handles a click on the control.</summary>
        public bool HasClick => OnClick != null;
    }

    public partial class OzAjaxUpdateArgs
    {
        /// <summary>The request's parameters.</summary>
        public Dictionary<string, string> RequestParameters { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>An AJAX update carrying a key press.</summary>
    public partial class OzAjaxUpdateArgs_Key : OzAjaxUpdateArgs
    {
        /// <summary>The key.</summary>
        public char KeyChar { get; private set; }

        /// <summary>Creates it.</summary>
        public OzAjaxUpdateArgs_Key(char keyChar)
        {
            KeyChar = keyChar;
        }
    }

    /// <summary>An AJAX update carrying a typed value.</summary>
    public partial class OzAjaxUpdateArgs_WithItemT<T> : OzAjaxUpdateArgs
    {
        /// <summary>The value.</summary>
        public T Item { get; set; }
    }

    /// <summary>An element of a page's head.</summary>
    public partial class OzHtmlHead
    {
    }

    /// <summary>A CSS file in a page's head.</summary>
    public partial class OzHtmlHead_CSS : OzHtmlHead
    {
        /// <summary>The file.</summary>
        public string File { get; private set; }

        /// <summary>Creates it.</summary>
        public OzHtmlHead_CSS(string file)
        {
            File = file;
        }
    }

    /// <summary>A form control that takes a value.</summary>
    public partial interface IInput
    {
        /// <summary>Sets the value.</summary>
        void SetValue(object value);

        /// <summary>Reads the value from a request.</summary>
        bool TryParse(OzHttpRequestParams request, object current, string name, out object value);
    }

    /// <summary>A form control with a name.</summary>
    public partial interface IName
    {
        /// <summary>The name.</summary>
        string Name { get; set; }
    }

    public partial class OzGPC
    {
        /// <summary>Lock of the control.</summary>
        public object SYNC { get; } = new object();

        /// <summary>True once disposed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>True when the browser is updated live.</summary>
        public bool SocketLinkEnabled { get; set; }

        /// <summary>The CSS class.</summary>
        public string Class { get; set; }

        /// <summary>True when the control can be used.</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>Adds a CSS class.</summary>
        public void AddClass(string name)
        {
            Class = string.IsNullOrEmpty(Class) ? name : Class + " " + name;
        }

        /// <summary>Sends the style to the browser.</summary>
        public void RefreshStyle()
        {
        }

        /// <summary>The elements the control needs in the page head.</summary>
        protected virtual List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>();
        }

        /// <summary>Releases the control.</summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    public partial class OzGPC_List
    {
        /// <summary>How the items stand.</summary>
        public OzListItemType Orientation { get; set; }

        /// <summary>The distance between items.</summary>
        public string ItemDistance { get; set; }

        /// <summary>The item at an index.</summary>
        public OzGPC this[int index] => Items[index];

        /// <summary>Adds a control and returns it.</summary>
        public T Add<T>(T item, string width = null, string height = null) where T : OzGPC
        {
            Items.Add(item);
            return item;
        }

        /// <summary>Adds controls.</summary>
        public void AddItems(params OzGPC[] items)
        {
            Items.AddRange(items);
        }

        /// <summary>Adds controls.</summary>
        public void AddRange(IEnumerable<OzGPC> items)
        {
            Items.AddRange(items);
        }

        /// <summary>Inserts a control.</summary>
        public void Insert(int index, OzGPC item, string width, string height)
        {
            Items.Insert(index, item);
        }

        /// <summary>Starts a form.</summary>
        public void Add_FormOpen()
        {
        }

        /// <summary>Ends a form.</summary>
        public void Add_FormClose()
        {
        }

        /// <summary>Adds a control with a label.</summary>
        public void Add_LabeledGPC(string label, OzGPC item, string width, string height)
        {
            Items.Add(new OzGPC_Label(label));
            Items.Add(item);
        }

        /// <summary>Adds a title.</summary>
        public void Add_Title(string text, string width, string height)
        {
            Items.Add(new OzGPC_Label(text));
        }

        /// <summary>Adds a label.</summary>
        public void Add_Label(string text, string width, string height)
        {
            Items.Add(new OzGPC_Label(text));
        }
    }

    public partial class OzGPC_Container
    {
        /// <summary>Creates an empty container.</summary>
        public OzGPC_Container()
        {
        }
    }

    public partial class OzGPC_TabItem
    {
        /// <summary>Creates a tab with a header control.</summary>
        public OzGPC_TabItem(OzGPC_Label header, OzGPC content) : this(header?.Text, content)
        {
        }
    }

    public partial class OzGPC_Button
    {
        /// <summary>The caption.</summary>
        public string Label
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    public partial class OzGPC_SwitchButton
    {
        /// <summary>Raised when switched on.</summary>
        public event EventHandler<OzAjaxUpdateArgs> OnSwitchOn;

        /// <summary>Raised when switched off.</summary>
        public event EventHandler<OzAjaxUpdateArgs> OnSwitchOff;

        /// <summary>Creates a switch.</summary>
        public OzGPC_SwitchButton()
        {
        }

        /// <summary>Switches, as the browser would: the switch's own change handling, then its events.</summary>
        public void HostSwitch(bool on)
        {
            IsChecked = on;
            var e = new OzAjaxUpdateArgs { Value = on ? "true" : "false" };
            CallOnInputValueChange(e);
            (on ? OnSwitchOn : OnSwitchOff)?.Invoke(this, e);
        }
    }

    public partial class OzGPC_TextBox
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }

        /// <summary>The text.</summary>
        public string Value { get; set; } = "";

        /// <summary>The text shown while empty.</summary>
        public string Placeholder { get; set; }

        /// <summary>The text after the box.</summary>
        public string Suffix { get; set; }

        /// <summary>Creates a text box.</summary>
        public OzGPC_TextBox()
        {
        }

        /// <summary>Creates a text box.</summary>
        public OzGPC_TextBox(string name, string value = "", string suffix = "")
        {
            Name = name;
            Value = value;
            Suffix = suffix;
        }
    }

    /// <summary>A text.</summary>
    public partial class OzGPC_Label : OzGPC
    {
        /// <summary>The text.</summary>
        public string Text { get; set; }

        /// <summary>The font size.</summary>
        public string Size { get; set; }

        /// <summary>Creates an empty label.</summary>
        public OzGPC_Label()
        {
        }

        /// <summary>Creates a label.</summary>
        public OzGPC_Label(string text, bool socketLinkEnabled = false)
        {
            Text = text;
            SocketLinkEnabled = socketLinkEnabled;
        }

        /// <summary>Creates a label with a font size.</summary>
        public OzGPC_Label(string text, string size, bool socketLinkEnabled = false)
        {
            Text = text;
            Size = size;
            SocketLinkEnabled = socketLinkEnabled;
        }
    }

    /// <summary>A section title.</summary>
    public partial class OzGPC_SectionTitle : OzGPC_Label
    {
        /// <summary>Creates it.</summary>
        public OzGPC_SectionTitle(string text) : base(text)
        {
        }
    }

    /// <summary>An empty control.</summary>
    public partial class OzGPC_Null : OzGPC
    {
    }

    /// <summary>A submit button.</summary>
    public partial class OzGPC_Submit : OzGPC
    {
        /// <summary>The caption.</summary>
        public string Text { get; set; }

        /// <summary>Creates it.</summary>
        public OzGPC_Submit(string text)
        {
            Text = text;
        }
    }

    /// <summary>A check box.</summary>
    public partial class OzGPC_CheckBox : OzGPC
    {
        /// <summary>True when checked.</summary>
        public bool Checked { get; set; }

        /// <summary>True when checked (other name).</summary>
        public bool Value
        {
            get { return Checked; }
            set { Checked = value; }
        }

        /// <summary>Raised when checked.</summary>
        public event EventHandler<OzEventArgs<OzHttpRequestParams>> OnChecked;

        /// <summary>Raised when unchecked.</summary>
        public event EventHandler<OzEventArgs<OzHttpRequestParams>> OnUnChecked;

        /// <summary>Creates it unchecked.</summary>
        public OzGPC_CheckBox()
        {
        }

        /// <summary>Creates it.</summary>
        public OzGPC_CheckBox(bool isChecked)
        {
            Checked = isChecked;
        }

        /// <summary>Checks or unchecks, as the browser would.</summary>
        public void HostCheck(bool isChecked)
        {
            Checked = isChecked;
            (isChecked ? OnChecked : OnUnChecked)?.Invoke(this, new OzEventArgs<OzHttpRequestParams>(new OzHttpRequestParams()));
        }
    }

    /// <summary>An option of a combo box.</summary>
    public partial class OzGPC_Option
    {
        /// <summary>The text.</summary>
        public string Text { get; set; }

        /// <summary>The value.</summary>
        public string Value { get; set; }

        /// <summary>True when selected.</summary>
        public bool Selected { get; set; }

        /// <summary>Creates it.</summary>
        public OzGPC_Option(string text, string value, bool selected = false)
        {
            Text = text;
            Value = value;
            Selected = selected;
        }
    }

    /// <summary>A combo box.</summary>
    public partial class OzGPC_ComboBox : OzGPC
    {
        private string _value;

        /// <summary>The name.</summary>
        public string Name { get; set; }

        /// <summary>The options.</summary>
        public List<OzGPC_Option> Options { get; } = new List<OzGPC_Option>();

        /// <summary>The index of the selected option (-1: none).</summary>
        public int SelectedIndex { get; set; } = -1;

        /// <summary>The selected value (the option's value, or the value set).</summary>
        public string Value
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Options.Count ? Options[SelectedIndex].Value : _value; }
            set
            {
                _value = value;
                SelectedIndex = Options.FindIndex(o => o.Value == value);
            }
        }

        /// <summary>Creates it.</summary>
        public OzGPC_ComboBox(string name, List<string> items = null)
        {
            Name = name;
            foreach (var i in items ?? new List<string>())
            {
                Options.Add(new OzGPC_Option(i, i));
            }
        }

        /// <summary>Adds an option.</summary>
        public void AddOption(OzGPC_Option option)
        {
            Options.Add(option);
        }
    }

    /// <summary>A combo box of an enum's values.</summary>
    public partial class OzGPC_ComboBox_Enum<T> : OzGPC where T : struct
    {
        /// <summary>The selected value.</summary>
        public T Value { get; set; }
    }

    /// <summary>An integer picker.</summary>
    public partial class OzGPC_NumberPickerInt : OzGPC
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }

        /// <summary>The value.</summary>
        public int Value { get; set; }

        /// <summary>The smallest value.</summary>
        public int Minimum { get; set; }

        /// <summary>The largest value.</summary>
        public int Maximum { get; set; }

        /// <summary>Creates it.</summary>
        public OzGPC_NumberPickerInt(string name, int value, int minimum, int maximum)
        {
            Name = name;
            Value = value;
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    /// <summary>A number picker.</summary>
    public partial class OzGPC_NumberPickerDouble : OzGPC
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }

        /// <summary>The value.</summary>
        public double Value { get; set; }

        /// <summary>The smallest value.</summary>
        public double Minimum { get; set; }

        /// <summary>The largest value.</summary>
        public double Maximum { get; set; }

        /// <summary>Raised when the user changed the value.</summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItemT<double>> OnInputValueChanged;

        /// <summary>Creates it.</summary>
        public OzGPC_NumberPickerDouble(string name, double DefaultValue = 0, double Minimum = 0, double Maximum = 100)
        {
            Name = name;
            Value = DefaultValue;
            this.Minimum = Minimum;
            this.Maximum = Maximum;
        }

        /// <summary>Changes the value, as the browser would.</summary>
        public void HostInput(double value)
        {
            Value = value;
            OnInputValueChanged?.Invoke(this, new OzAjaxUpdateArgs_WithItemT<double> { Item = value });
        }
    }

    /// <summary>A colour picker.</summary>
    public partial class OzGPC_ColorPicker : OzGPC
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }

        /// <summary>The colour.</summary>
        public OzColor Value { get; set; } = new OzColor();

        /// <summary>Raised when the user picked a colour.</summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItemT<OzColor>> OnInputValueChanged;

        /// <summary>Creates it.</summary>
        public OzGPC_ColorPicker(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Reads "r,g,b" (0-255 each, opaque); <see cref="OzColor.Transparent"/> when it is not that.
        /// </summary>
        public static OzColor FromToString(string text)
        {
            var parts = (text ?? "").Split(',');
            var v = new int[3];
            if (parts.Length != 3)
            {
                return OzColor.Transparent;
            }
            for (int i = 0; i < 3; i++)
            {
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i]) || v[i] < 0 || v[i] > 255)
                {
                    return OzColor.Transparent;
                }
            }
            return OzColor.FromArgb(v[0], v[1], v[2]);
        }

        /// <summary>Picks a colour, as the browser would.</summary>
        public void HostInput(OzColor color)
        {
            Value = color;
            OnInputValueChanged?.Invoke(this, new OzAjaxUpdateArgs_WithItemT<OzColor> { Item = color });
        }
    }

    /// <summary>Reads colour names.</summary>
    public static partial class OzColorTypeConverter
    {
        /// <summary>The colour of a known name (e.g. "red", "DodgerBlue"), opaque.</summary>
        public static bool convertFromColorName(string name, out OzColor color)
        {
            var c = System.Drawing.Color.FromName((name ?? "").Trim());
            color = c.IsKnownColor ? new OzColor(c.A, c.R, c.G, c.B) : null;
            return c.IsKnownColor;
        }
    }

    public partial class OzColor
    {
        /// <summary>Creates a transparent black.</summary>
        public OzColor()
        {
        }

        /// <summary>Dodger blue.</summary>
        public static OzColor DodgerBlue => new OzColor(255, 30, 144, 255);

        /// <summary>White.</summary>
        public static OzColor White => new OzColor(255, 255, 255, 255);

        /// <summary>Fully transparent.</summary>
        public static OzColor Transparent => new OzColor(0, 0, 0, 0);

        /// <summary>An opaque colour.</summary>
        public static OzColor FromArgb(int r, int g, int b)
        {
            return new OzColor(255, (byte)r, (byte)g, (byte)b);
        }

        /// <summary>
        /// A colour from "#RRGGBB" (opaque) or "#AARRGGBB"; throws on other text.
        /// </summary>
        public static OzColor FromArgbHexa(string hex)
        {
            var h = (hex ?? "").Trim().TrimStart('#');
            if (h.Length != 6 && h.Length != 8)
            {
                throw new FormatException("Not a colour: " + hex);
            }
            uint v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new OzColor(h.Length == 8 ? (byte)(v >> 24) : (byte)255, (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        /// <summary>True when all four parts are equal.</summary>
        public static bool operator ==(OzColor a, OzColor b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a is null || b is null)
            {
                return false;
            }
            return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B;
        }

        /// <summary>True when a part differs.</summary>
        public static bool operator !=(OzColor a, OzColor b)
        {
            return !(a == b);
        }

        /// <summary>True for an equal colour.</summary>
        public override bool Equals(object obj)
        {
            return obj is OzColor c && this == c;
        }

        /// <summary>Hash of the four parts.</summary>
        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }

    /// <summary>A picture.</summary>
    public partial class OzGPC_Image : OzGPC
    {
        /// <summary>The picture's address.</summary>
        public string Src { get; set; }

        /// <summary>The size.</summary>
        public string Size { get; set; }

        /// <summary>Creates an empty picture.</summary>
        public OzGPC_Image()
        {
        }

        /// <summary>Creates a picture.</summary>
        public OzGPC_Image(string src, string size)
        {
            Src = src;
            Size = size;
        }
    }

    /// <summary>A link.</summary>
    public partial class OzGPC_Hyperlink : OzGPC
    {
        /// <summary>The address.</summary>
        public string Url { get; set; }

        /// <summary>The text.</summary>
        public string Text { get; set; }

        /// <summary>Creates it.</summary>
        public OzGPC_Hyperlink(string url, string text)
        {
            Url = url;
            Text = text;
        }

        /// <summary>The link as HTML.</summary>
        public string GetHTML(OzHttpRequestParams request)
        {
            return "<a href=\"" + Url + "\">" + Text + "</a>";
        }
    }

    /// <summary>A dialog window.</summary>
    public partial class OzGPC_DialogWindow : OzGPC
    {
        /// <summary>The title.</summary>
        public OzGPC_Label Title { get; set; }

        /// <summary>The content.</summary>
        public OzGPC Content { get; set; }

        /// <summary>True while shown.</summary>
        public bool Visible { get; private set; }

        /// <summary>Shows it.</summary>
        public void Show()
        {
            Visible = true;
        }

        /// <summary>Hides it.</summary>
        public void Hide()
        {
            Visible = false;
        }
    }

    /// <summary>Tool tips.</summary>
    public static partial class OzGPCEx_ToolTip
    {
        /// <summary>Adds a tool tip to a control.</summary>
        public static void AddToolTip(OzGPC control, OzGPC tip)
        {
        }
    }

    /// <summary>A joystick picture.</summary>
    public partial class OzGPC_Joystick : OzGPC
    {
        /// <summary>X.</summary>
        public int X { get; private set; }

        /// <summary>Y.</summary>
        public int Y { get; private set; }

        /// <summary>True while the button is pushed.</summary>
        public bool Pushed { get; private set; }

        /// <summary>Creates it.</summary>
        public OzGPC_Joystick(OzJoystickDisplayMode mode = OzJoystickDisplayMode.NORMAL)
        {
        }

        /// <summary>Moves the stick.</summary>
        public void SetPosition(int x, int y, bool pushed)
        {
            X = x;
            Y = y;
            Pushed = pushed;
        }
    }

    /// <summary>The arguments of a thermostat change.</summary>
    public partial class ThermostatEventArgs : EventArgs
    {
        /// <summary>The temperature set.</summary>
        public double Temperature { get; set; }
    }

    /// <summary>A thermostat dial.</summary>
    public partial class OzGPC_Thermostat : OzGPC
    {
        /// <summary>Raised when the user set a temperature.</summary>
        public event EventHandler<ThermostatEventArgs> OnTemperatureChanged;

        /// <summary>True when the user can turn it.</summary>
        public bool UserCanChange { get; set; }

        /// <summary>The control under the dial.</summary>
        public OzGPC BottomItem { get; set; }

        /// <summary>The scale.</summary>
        public double Scale { get; set; }

        /// <summary>The temperature shown.</summary>
        public double Temperature { get; set; }

        /// <summary>The lowest temperature the dial turns to.</summary>
        public int Minimum { get; }

        /// <summary>The highest temperature the dial turns to.</summary>
        public int Maximum { get; }

        /// <summary>Creates it.</summary>
        public OzGPC_Thermostat(int minimum, int maximum, int value)
        {
            Minimum = minimum;
            Maximum = maximum;
            Temperature = value;
        }

        /// <summary>Sets a temperature, as the user would.</summary>
        public void HostChange(double temperature)
        {
            Temperature = temperature;
            OnTemperatureChanged?.Invoke(this, new ThermostatEventArgs { Temperature = temperature });
        }
    }

    /// <summary>A compass dial.</summary>
    public partial class OzGPC_Compass : OzGPC
    {
        /// <summary>The angle shown.</summary>
        public OzRotation Angle { get; set; }

        /// <summary>The home angle.</summary>
        public OzRotation HomeAngle { get; set; }

        /// <summary>Creates it.</summary>
        public OzGPC_Compass(string size)
        {
        }

        /// <summary>Shows an angle.</summary>
        public void SetAngle(OzRotation angle)
        {
            Angle = angle;
        }
    }

    /// <summary>The arguments of a slider click.</summary>
    public partial class TimelineNavigatorEventArgs : EventArgs
    {
        /// <summary>The value clicked.</summary>
        public double Index { get; set; }
    }

    /// <summary>A slider.</summary>
    public partial class OzGPC_TimelineNavigator : OzGPC
    {
        /// <summary>Raised when the user clicked a value.</summary>
        public event EventHandler<TimelineNavigatorEventArgs> OnClick;

        /// <summary>The smallest value.</summary>
        public double Min { get; set; }

        /// <summary>The largest value.</summary>
        public double Max { get; set; }

        /// <summary>The value.</summary>
        public double Value { get; set; }

        /// <summary>The step.</summary>
        public string Step { get; set; }

        /// <summary>The browser event that reports the value.</summary>
        public string EventType { get; set; }

        /// <summary>The width.</summary>
        public int Width { get; set; }

        /// <summary>Clicks a value, as the user would.</summary>
        public void HostClick(double index)
        {
            Value = index;
            OnClick?.Invoke(this, new TimelineNavigatorEventArgs { Index = index });
        }
    }

    /// <summary>A cell of a table.</summary>
    public partial class OzGPC_TableData : OzGPC
    {
        /// <summary>The content.</summary>
        public OzGPC Element { get; set; }

        /// <summary>Creates an empty cell.</summary>
        public OzGPC_TableData()
        {
        }

        /// <summary>Creates a cell.</summary>
        public OzGPC_TableData(OzGPC element)
        {
            Element = element;
        }
    }

    /// <summary>A row of a table.</summary>
    public partial class OzGPC_TableRow : OzGPC
    {
        /// <summary>The cells.</summary>
        public List<OzGPC_TableData> Data { get; set; }

        /// <summary>Creates a row.</summary>
        public OzGPC_TableRow(List<OzGPC_TableData> data)
        {
            Data = data ?? new List<OzGPC_TableData>();
        }
    }

    /// <summary>A table.</summary>
    public partial class OzGPC_Table : OzGPC
    {
        /// <summary>The rows.</summary>
        public List<OzGPC_TableRow> Records { get; } = new List<OzGPC_TableRow>();

        /// <summary>Creates an empty table.</summary>
        public OzGPC_Table()
        {
        }

        /// <summary>Creates a table of empty cells.</summary>
        public OzGPC_Table(int rows, int columns)
        {
            for (int r = 0; r < rows; r++)
            {
                Records.Add(new OzGPC_TableRow(Enumerable.Range(0, columns).Select(_ => new OzGPC_TableData()).ToList()));
            }
        }

        /// <summary>Starts a new row.</summary>
        public void AddRow()
        {
            Records.Add(new OzGPC_TableRow(null));
        }

        /// <summary>Adds a row.</summary>
        public void AddRow(OzGPC_TableRow row)
        {
            Records.Add(row);
        }

        /// <summary>Adds rows.</summary>
        public void AddRows(List<OzGPC_TableRow> rows)
        {
            Records.AddRange(rows);
        }

        /// <summary>Adds a cell to the last row.</summary>
        public void AddItem(OzGPC item, string width, string height)
        {
            if (Records.Count == 0)
            {
                AddRow();
            }
            Records[Records.Count - 1].Data.Add(new OzGPC_TableData(item));
        }

        /// <summary>Adds a label cell to the last row.</summary>
        public OzGPC_Label AddItem_Label(string text, string width, string height)
        {
            var label = new OzGPC_Label(text);
            AddItem(label, width, height);
            return label;
        }
    }

    /// <summary>A detection log view (used as a type).</summary>
    public partial class OzGPC_DetectionLog : OzGPC
    {
    }

    /// <summary>The display settings of a grid.</summary>
    public partial class OzGridDisplay
    {
        /// <summary>Whether the header shows.</summary>
        public OzVisibility HeadVisibility { get; set; }
    }

    /// <summary>The filter settings of a grid.</summary>
    public partial class OzGridFilterManager
    {
        /// <summary>The hidden columns.</summary>
        public List<int> HiddenColumns { get; } = new List<int>();

        /// <summary>Whether the row check boxes show.</summary>
        public OzVisibility CheckBoxesVisible { get; set; }

        /// <summary>Hides columns.</summary>
        public void HideColumns(params int[] columns)
        {
            HiddenColumns.AddRange(columns);
        }
    }

    public partial class OzGPC_Grid<T>
    {
        /// <summary>The display settings.</summary>
        public OzGridDisplay Display { get; } = new OzGridDisplay();

        /// <summary>The filter settings.</summary>
        public OzGridFilterManager FilterManager { get; } = new OzGridFilterManager();

        /// <summary>The item manager shown.</summary>
        public OzItemManager<T> ItemManager => Manager;

        /// <summary>Creates a grid of an item manager.</summary>
        public OzGPC_Grid(OzItemManager<T> manager, object sessionData, object parent) : this(manager)
        {
        }

        /// <summary>Builds the table.</summary>
        public void GenerateTable(bool refresh)
        {
        }

        /// <summary>Adds a record to the grid's item manager.</summary>
        public void AddNewRecord(T item, object request)
        {
            Manager.Add(item);
        }
    }

    /// <summary>
    /// The host's system messages: a line "@@COMMAND" or "@@COMMAND?KEY=value&amp;KEY=value".
    /// </summary>
    public static partial class OzMessageSystem
    {
        /// <summary>A decoded system message.</summary>
        public partial class Message
        {
            /// <summary>The command.</summary>
            public string Command { get; set; }

            /// <summary>The parameters.</summary>
            public Dictionary<string, string> Params { get; } = new Dictionary<string, string>();
        }

        /// <summary>The system message in a text, or null when it is ordinary text.</summary>
        public static Message Decode(string text)
        {
            if (text == null || !text.StartsWith("@@") || text.Length < 3)
            {
                return null;
            }
            var body = text.Substring(2);
            int q = body.IndexOf('?');
            var m = new Message { Command = q < 0 ? body : body.Substring(0, q) };
            if (q >= 0)
            {
                foreach (var field in body.Substring(q + 1).Split('&'))
                {
                    int eq = field.IndexOf('=');
                    if (eq > 0)
                    {
                        m.Params[field.Substring(0, eq)] = field.Substring(eq + 1);
                    }
                }
            }
            return m;
        }
    }

    /// <summary>
    /// The base of a device's panel: it knows the device it controls and keeps an event list.
    /// </summary>
    public partial class OzGPC_Device : OzGPC
    {
        /// <summary>The device the panel controls.</summary>
        public OzC_DeviceSerial ControlledDevice { get; protected set; }

        /// <summary>The events the panel listed, oldest first.</summary>
        public List<string> Events { get; } = new List<string>();

        /// <summary>Creates the panel of a device.</summary>
        public OzGPC_Device(OzC_DeviceSerial device)
        {
            ControlledDevice = device;
        }

        /// <summary>Adds a line to the panel's event list.</summary>
        public void AppendEvent(string text)
        {
            lock (Events)
            {
                Events.Add(text);
            }
        }

        /// <summary>Shows an alert in every browser showing the panel.</summary>
        public void AlertAllBrowsers(string text, object data)
        {
            AppendEvent(text);
        }

        /// <summary>The panel's test part.</summary>
        public virtual OzGPC GetTestGPC()
        {
            return this;
        }

        /// <summary>The panel's input part.</summary>
        public virtual OzGPC GetInputGPC()
        {
            return null;
        }
    }
}
