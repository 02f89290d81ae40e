// Stands in for the host program's web GUI: the GPC controls, pages and the site map. Plain classes
// holding what the code sets; nothing is rendered.

namespace Ozeki
{
    /// <summary>
    /// The box settings of a control's CSS.
    /// </summary>
    public partial class OzCSSBox
    {
        /// <summary>Width.</summary>
        public string Width { get; set; }

        /// <summary>Height.</summary>
        public string Height { get; set; }

        /// <summary>Top margin.</summary>
        public string MarginTop { get; set; }
    }

    /// <summary>
    /// The CSS of a control.
    /// </summary>
    public partial class OzCSS
    {
        /// <summary>The box settings.</summary>
        public OzCSSBox Box { get; } = new OzCSSBox();
    }

    /// <summary>
    /// A JavaScript function run by a control event.
    /// </summary>
    public partial class OzJSFunction
    {
        /// <summary>True when the event stops at this control.</summary>
        public bool IsStopPropagation { get; set; }

        /// <summary>Custom script run by the event.</summary>
        public string Custom { get; set; } = "";
    }

    /// <summary>
    /// The script of one control event.
    /// </summary>
    public partial class OzJSEvent
    {
        /// <summary>The function run by the event.</summary>
        public OzJSFunction Function { get; } = new OzJSFunction();
    }

    /// <summary>
    /// The scripts of a control's events.
    /// </summary>
    public partial class OzJSScript
    {
        /// <summary>The click event.</summary>
        public OzJSEvent OnClick { get; } = new OzJSEvent();
    }

    /// <summary>
    /// The JavaScript side of a control.
    /// </summary>
    public partial class OzJS
    {
        /// <summary>The event scripts.</summary>
        public OzJSScript Script { get; } = new OzJSScript();
    }

    /// <summary>
    /// The parameters of an HTTP request to a page.
    /// </summary>
    public partial class OzHttpRequestParams
    {
    }

    /// <summary>
    /// The arguments of an AJAX update from the browser.
    /// </summary>
    public partial class OzAjaxUpdateArgs : EventArgs
    {
        /// <summary>The value the browser sent.</summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// A GUI control of the host (GPC).
    /// </summary>
    public partial class OzGPC
    {
        /// <summary>The log source of the GUI.</summary>
        public static OzLogSource LogSourceGPC { get; set; }

        /// <summary>The CSS of the control.</summary>
        public OzCSS CSS { get; } = new OzCSS();

        /// <summary>The JavaScript side of the control.</summary>
        public OzJS JS { get; } = new OzJS();

        /// <summary>Sends the CSS changes to the browser.</summary>
        public void CSSUpdate()
        {
        }

        /// <summary>Redraws the control in the browser.</summary>
        public void Refresh()
        {
        }
    }

    /// <summary>
    /// A control holding one content control.
    /// </summary>
    public partial class OzGPC_Container : OzGPC
    {
        /// <summary>The content.</summary>
        public OzGPC Content { get; set; }

        /// <summary>Called each time the page is opened.</summary>
        public virtual void IndexB(OzHttpRequestParams r)
        {
        }
    }

    /// <summary>
    /// A control listing other controls.
    /// </summary>
    public partial class OzGPC_List : OzGPC
    {
        /// <summary>The controls listed.</summary>
        public List<OzGPC> Items { get; } = new List<OzGPC>();

        /// <summary>Adds a control with its width and height.</summary>
        public void Add(OzGPC gpc, string width, string height)
        {
            Items.Add(gpc);
        }
    }

    /// <summary>
    /// One tab of a tab control.
    /// </summary>
    public partial class OzGPC_TabItem : OzGPC
    {
        /// <summary>The tab's title.</summary>
        public string Header { get; set; }

        /// <summary>The tab's content.</summary>
        public OzGPC Content { get; set; }

        /// <summary>Creates a tab with a title and content.</summary>
        public OzGPC_TabItem(string header, OzGPC content)
        {
            Header = header;
            Content = content;
        }
    }

    /// <summary>
    /// A control with tabs.
    /// </summary>
    public partial class OzGPC_TabControl : OzGPC
    {
        /// <summary>The tabs in order.</summary>
        public List<OzGPC_TabItem> Tabs { get; } = new List<OzGPC_TabItem>();

        /// <summary>Creates a tab control with the default look.</summary>
        public OzGPC_TabControl()
        {
        }

        /// <summary>Creates a tab control with that look.</summary>
        public OzGPC_TabControl(TabPosition position, TabControlStyle style, OzContentStoreMode storeMode)
        {
        }

        /// <summary>Adds a tab.</summary>
        public void AddTab(OzGPC_TabItem tab)
        {
            Tabs.Add(tab);
        }
    }

    /// <summary>
    /// Shows the latest lines of a log source.
    /// </summary>
    public partial class OzGPC_Logviewer : OzGPC
    {
        /// <summary>The log source shown.</summary>
        public OzLogSource Source { get; private set; }

        /// <summary>The number of lines shown.</summary>
        public int MaxLines { get; private set; }

        /// <summary>Creates a viewer of the source's latest lines.</summary>
        public OzGPC_Logviewer(OzLogSource source, int maxLines)
        {
            Source = source;
            MaxLines = maxLines;
        }
    }

    /// <summary>
    /// The export/import of a grid.
    /// </summary>
    public partial class OzGPC_GridExportImport<T> : OzGPC where T : class
    {
        /// <summary>The grid.</summary>
        public OzGPC_Grid<T> Grid { get; private set; }

        /// <summary>What is offered.</summary>
        public OzExportImportMode Mode { get; private set; }

        /// <summary>The file extension.</summary>
        public string Extension { get; private set; }

        /// <summary>Creates the export/import of the grid.</summary>
        public OzGPC_GridExportImport(OzGPC_Grid<T> grid, OzExportImportMode mode, string extension, OzExportImportTypes types)
        {
            Grid = grid;
            Mode = mode;
            Extension = extension;
        }
    }

    /// <summary>
    /// The model of a grid.
    /// </summary>
    public partial class OzGridModel<T> where T : class
    {
        /// <summary>The grid's export/import.</summary>
        public OzGPC_GridExportImport<T> ExportImport { get; set; }
    }

    /// <summary>
    /// A grid listing the items of a manager.
    /// </summary>
    public partial class OzGPC_Grid<T> : OzGPC where T : class
    {
        /// <summary>The manager listed.</summary>
        public OzItemManager<T> Manager { get; private set; }

        /// <summary>The model of the grid.</summary>
        public OzGridModel<T> Model { get; } = new OzGridModel<T>();

        /// <summary>Creates a grid of the manager's items.</summary>
        public OzGPC_Grid(OzItemManager<T> manager)
        {
            Manager = manager;
        }
    }

    /// <summary>
    /// The administration control of a manager: its grid with the forms.
    /// </summary>
    public partial class OzGPC_GWF<T> : OzGPC where T : class
    {
        /// <summary>The grid.</summary>
        public OzGPC_Grid<T> Grid { get; private set; }

        /// <summary>Creates the administration control of the manager.</summary>
        public OzGPC_GWF(OzItemManager<T> manager)
        {
            Grid = new OzGPC_Grid<T>(manager);
        }
    }

    /// <summary>
    /// An on/off switch.
    /// </summary>
    public partial class OzGPC_SwitchButton : OzGPC
    {
        /// <summary>True when on.</summary>
        public bool IsChecked { get; set; }

        /// <summary>Called after the user changed the switch.</summary>
        protected virtual void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
        }
    }

    /// <summary>
    /// A button.
    /// </summary>
    public partial class OzGPC_Button : OzGPC
    {
        /// <summary>The button's text.</summary>
        public string Text { get; set; }

        /// <summary>Creates a button with that text.</summary>
        public OzGPC_Button(string text)
        {
            Text = text;
        }

        /// <summary>Called when the user clicks the button: the button's click handlers run.</summary>
        public virtual OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            JS.HostClick(this, e);
            return OzEventPropagation.Continue;
        }
    }

    /// <summary>
    /// A button of a toolbar.
    /// </summary>
    public partial class OzGPC_ToolbarButton : OzGPC
    {
        /// <summary>The icon.</summary>
        public string Icon { get; private set; }

        /// <summary>The label.</summary>
        public string Label { get; private set; }

        /// <summary>Creates a toolbar button.</summary>
        public OzGPC_ToolbarButton(string icon, string label)
        {
            Icon = icon;
            Label = label;
        }
    }

    /// <summary>
    /// A toolbar: icons linking to pages, and separators.
    /// </summary>
    public partial class OzGPC_Toolbar : OzGPC
    {
        /// <summary>The page links (prefix + "/" + name) of the icons, in order; a separator is "|".</summary>
        public List<string> Items { get; } = new List<string>();

        /// <summary>The control on the right side.</summary>
        public OzGPC RightContent { get; private set; }

        /// <summary>Creates a toolbar.</summary>
        public OzGPC_Toolbar(OzGPC rightContent, string image, bool flag)
        {
            RightContent = rightContent;
        }

        /// <summary>Adds an icon linking to a page.</summary>
        public void AddIcon(string name, OzGPC_ToolbarButton button, bool flag1, bool flag2, string prefix)
        {
            Items.Add(prefix + "/" + name);
        }

        /// <summary>Adds a separator.</summary>
        public void AddSeparator()
        {
            Items.Add("|");
        }
    }

    /// <summary>
    /// A combo box offering the items of a manager.
    /// </summary>
    public partial class OzGPC_ComboBox4ItemManager<T> : OzGPC where T : class
    {
        private readonly OzItemManager<T> _manager;
        private readonly Func<T, bool> _filter;

        /// <summary>The field name.</summary>
        public string FieldName { get; private set; }

        /// <summary>The text offered for "none chosen".</summary>
        public string EmptyText { get; private set; }

        /// <summary>Creates the combo box over the manager's items (all, when no filter).</summary>
        public OzGPC_ComboBox4ItemManager(OzItemManager<T> manager, string fieldName, string emptyText, Func<T, bool> filter)
        {
            _manager = manager;
            FieldName = fieldName;
            EmptyText = emptyText;
            _filter = filter;
        }

        /// <summary>
        /// The item offered under that text (null for the empty text).
        /// </summary>
        public T FindOption(string text)
        {
            if (text == EmptyText || string.IsNullOrEmpty(text))
            {
                return null;
            }
            return _manager.Select().Query().Where(x => _filter == null || _filter(x)).FirstOrDefault(x => string.Equals(x.ToString(), text, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("no option " + text);
        }

        /// <summary>
        /// The texts offered: the empty text, then each item.
        /// </summary>
        public List<string> GetOptions()
        {
            List<string> options = new List<string> { EmptyText };
            options.AddRange(_manager.Select().Query().Where(x => _filter == null || _filter(x)).Select(x => x.ToString()));
            return options;
        }
    }

    /// <summary>
    /// A control created per session from its type and init parameters.
    /// </summary>
    public partial class OzGPC_SessionContainer<T> : OzGPC
    {
        /// <summary>The arguments the control is created with.</summary>
        public object[] InitParam { get; set; }
    }

    /// <summary>An app title bar with a close button.</summary>
    public partial class OzGPC_TitleBarWithX : OzGPC
    {
    }

    /// <summary>A date and time clock.</summary>
    public partial class OzGPC_DateTimeClock : OzGPC
    {
        /// <summary>True when hidden on small screens.</summary>
        public bool HideIfScreenSmall { get; set; }
    }

    /// <summary>
    /// The menu of an app, built from its site map node.
    /// </summary>
    public partial class OzGPC_AppMenu : OzGPC
    {
        /// <summary>The node whose children are the menu.</summary>
        public OzGSN Menu { get; private set; }

        /// <summary>Creates the menu of the node.</summary>
        public OzGPC_AppMenu(OzGSN menu)
        {
            Menu = menu;
        }
    }

    /// <summary>A text box (form control type).</summary>
    public partial class OzGPC_TextBox : OzGPC
    {
    }

    /// <summary>A password box without a second (confirming) box (form control type).</summary>
    public partial class OzGPC_PasswordBoxSimple : OzGPC
    {
    }

    /// <summary>A port number editor (form control type).</summary>
    public partial class OzGPC_PortEditor : OzGPC
    {
    }

    /// <summary>A multi-line text box (form control type).</summary>
    public partial class OzGPC_TextArea : OzGPC
    {
    }

    /// <summary>A date and time picker (form control type).</summary>
    public partial class OzGPC_DateTimePicker : OzGPC
    {
    }

    /// <summary>Check boxes for the minutes 0..59 (form control type).</summary>
    public partial class OzGPC_CheckBoxList_Minutes : OzGPC
    {
    }

    /// <summary>Check boxes for the hours 0..23 (form control type).</summary>
    public partial class OzGPC_CheckBoxList_Hours : OzGPC
    {
    }

    /// <summary>Check boxes for the days of the month 1..31 (form control type).</summary>
    public partial class OzGPC_CheckBoxList_DayOfMonth : OzGPC
    {
    }

    /// <summary>Check boxes for the months 1..12 (form control type).</summary>
    public partial class OzGPC_CheckBoxList_Months : OzGPC
    {
    }

    /// <summary>Check boxes for the days of the week (form control type).</summary>
    public partial class OzGPC_CheckBoxList_DayOfWeek : OzGPC
    {
    }

    /// <summary>
    /// The calendar page over a day-type manager and a day manager.
    /// </summary>
    public partial class Page_Calendar : OzGPC
    {
        /// <summary>The day types.</summary>
        public IOzItemManager DayTypeManager { get; private set; }

        /// <summary>The days.</summary>
        public IOzItemManager DayManager { get; private set; }

        /// <summary>Creates the calendar page.</summary>
        public Page_Calendar(IOzItemManager dayTypeManager, IOzItemManager dayManager, int view)
        {
            DayTypeManager = dayTypeManager;
            DayManager = dayManager;
        }
    }

    /// <summary>
    /// The list of special days over a day-type manager and a day manager.
    /// </summary>
    public partial class Page_CalendarDays : OzGPC
    {
        /// <summary>The day types.</summary>
        public IOzItemManager DayTypeManager { get; private set; }

        /// <summary>The days.</summary>
        public IOzItemManager DayManager { get; private set; }

        /// <summary>Creates the day list page.</summary>
        public Page_CalendarDays(IOzItemManager dayTypeManager, IOzItemManager dayManager)
        {
            DayTypeManager = dayTypeManager;
            DayManager = dayManager;
        }
    }

    /// <summary>
    /// A node of the site map.
    /// </summary>
    public partial class OzSitemap
    {
        /// <summary>The name of the node.</summary>
        public string Name { get; set; }

        /// <summary>Where the node is shown.</summary>
        public OzVisibility Visibility { get; set; }

        /// <summary>The icon of the node.</summary>
        public string Icon { get; set; }

        /// <summary>The page type the node opens, if any.</summary>
        public Type PageType { get; set; }

        /// <summary>The user groups allowed to open the node (empty: everyone).</summary>
        public List<OzUserGroup> AllowedUserGroups { get; } = new List<OzUserGroup>();
    }

    /// <summary>
    /// A node of the site map with children, title, toolbar and menu.
    /// </summary>
    public partial class OzGSN : OzSitemap
    {
        /// <summary>The children in order (a separator is a node without a name).</summary>
        public List<OzGSN> Children { get; } = new List<OzGSN>();

        /// <summary>The URL prefix of the node's pages.</summary>
        public string Prefix { get; set; }

        /// <summary>The title bar.</summary>
        public OzGPC Title { get; private set; }

        /// <summary>The toolbar.</summary>
        public OzGPC_Toolbar Toolbar { get; private set; }

        /// <summary>The menu.</summary>
        public OzGPC_AppMenu Menu { get; private set; }

        /// <summary>Adds a child node.</summary>
        public OzGSN AddChild(string name, OzVisibility visibility)
        {
            OzGSN child = new OzGSN { Name = name, Visibility = visibility };
            Children.Add(child);
            return child;
        }

        /// <summary>Adds a child node that opens a page of that type.</summary>
        public OzGSN AddChildType(string name, Type pageType, OzVisibility visibility, string icon)
        {
            OzGSN child = AddChild(name, visibility);
            child.PageType = pageType;
            child.Icon = icon;
            return child;
        }

        /// <summary>Adds a separator.</summary>
        public void AddSeparator()
        {
            Children.Add(new OzGSN());
        }

        /// <summary>The child of that name, or null.</summary>
        public OzGSN FindChild(string name)
        {
            return Children.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>Sets the title bar.</summary>
        public void SetTitle(OzGPC title)
        {
            Title = title;
        }

        /// <summary>Sets the toolbar.</summary>
        public void SetToolbar(OzGPC_Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        /// <summary>Sets the menu.</summary>
        public void SetMenu(OzGPC_AppMenu menu)
        {
            Menu = menu;
        }
    }

    /// <summary>
    /// The root of the host's site map.
    /// </summary>
    public partial class OzSiteMap : OzGSN
    {
        /// <summary>The root of the site map.</summary>
        public static OzSiteMap Instance { get; } = new OzSiteMap { Name = "" };
    }
}
