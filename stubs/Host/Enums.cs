// Stands in for the host program: the shared enums its plug-ins and libraries use.
// Each spelling the parts use is a member; alternate spellings alias one value.

namespace Ozeki
{
    /// <summary>
    /// The level of a log line.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Packet and byte level traces.</summary>
        Data = 0,
        /// <summary>Protocol messages (e.g. SIP messages).</summary>
        Protocol = 1,
        /// <summary>Most detailed level.</summary>
        Trace = 2,
        /// <summary>Verbose output.</summary>
        Verbose = Trace,
        /// <summary>Debug information.</summary>
        Debug = 3,
        /// <summary>Debug information (alternate spelling).</summary>
        Debugging = Debug,
        /// <summary>Normal information.</summary>
        Info = 4,
        /// <summary>Normal information (alternate spelling).</summary>
        INFO = Info,
        /// <summary>Normal information (alternate spelling).</summary>
        Information = Info,
        /// <summary>A warning.</summary>
        Warning = 5,
        /// <summary>A warning (alternate spelling).</summary>
        Warn = Warning,
        /// <summary>A warning (alternate spelling).</summary>
        WARNING = Warning,
        /// <summary>An error.</summary>
        Error = 6,
        /// <summary>An error (alternate spelling).</summary>
        ERROR = Error,
    }

    /// <summary>
    /// What a connection did with a message delivered to it.
    /// </summary>
    public enum OzProcResult
    {
        /// <summary>The connection did not handle the message.</summary>
        DONT_KNOW = 0,
        /// <summary>The message may go on to the next handler.</summary>
        Continue = DONT_KNOW,
        /// <summary>The message may go on to the next handler (alternate spelling).</summary>
        ProcContinue = DONT_KNOW,
        /// <summary>The connection took the message; it goes no further.</summary>
        CONSUMED = 1,
        /// <summary>The message was processed (alternate spelling).</summary>
        Processed = CONSUMED,
        /// <summary>Processing is done (alternate spelling).</summary>
        Enough = CONSUMED,
        /// <summary>Processed fine (alternate spelling).</summary>
        OK = CONSUMED,
        /// <summary>Processed fine (alternate spelling).</summary>
        Success = CONSUMED,
        /// <summary>The message is to be delivered further.</summary>
        Deliver = 2,
        /// <summary>The message was refused.</summary>
        Reject = 3,
        /// <summary>Processing failed.</summary>
        Error = 4,
    }

    /// <summary>
    /// Where a page, menu item or control is shown.
    /// </summary>
    public enum OzVisibility
    {
        /// <summary>Not shown; reachable by name only.</summary>
        None = 0,
        /// <summary>Not shown (alternate spelling).</summary>
        Hidden = None,
        /// <summary>Shown where the host decides.</summary>
        Auto = 1,
        /// <summary>Always shown.</summary>
        ALWAYS = 2,
        /// <summary>Shown in the navigation (menu bar).</summary>
        NAVIGATION = 3,
        /// <summary>Exported to menus and the welcome page.</summary>
        EXPORT = 4,
        /// <summary>Shown on the administrator's welcome page.</summary>
        Admin_WelcomePage = 5,
    }

    /// <summary>
    /// Why an item's init runs: it was just created, or loaded from storage.
    /// </summary>
    public enum OzCreateAction
    {
        /// <summary>The item was just created.</summary>
        OnCreate = 0,
        /// <summary>The item was loaded from storage.</summary>
        Loaded = 1,
    }

    /// <summary>
    /// Where the tabs of a tab control stand.
    /// </summary>
    public enum TabPosition
    {
        /// <summary>Tabs placed relative to the content.</summary>
        RELATIVE = 0,
    }

    /// <summary>
    /// The look of a tab control.
    /// </summary>
    public enum TabControlStyle
    {
        /// <summary>The default look.</summary>
        DEFAULT = 0,
    }

    /// <summary>
    /// Where a control keeps the content of its hidden parts.
    /// </summary>
    public enum OzContentStoreMode
    {
        /// <summary>Content kept on the server.</summary>
        SERVER = 0,
    }

    /// <summary>
    /// What a grid's export/import offers.
    /// </summary>
    public enum OzExportImportMode
    {
        /// <summary>Both export and import.</summary>
        EXPORT_IMPORT = 0,
    }

    /// <summary>
    /// The file formats of a grid's export/import (the default covers all).
    /// </summary>
    public enum OzExportImportTypes
    {
        /// <summary>Every format the host offers.</summary>
        Default = 0,
    }

    /// <summary>
    /// Whether a GUI event goes on to the parent controls.
    /// </summary>
    public enum OzEventPropagation
    {
        /// <summary>The event goes on.</summary>
        Continue = 0,
        /// <summary>The event stops here.</summary>
        Stop = 1,
    }
}

namespace Ozeki.OzA
{
    /// <summary>
    /// Where a form field's label stands relative to the field.
    /// </summary>
    public enum LabelPosition
    {
        /// <summary>Label on the left.</summary>
        Left = 0,
        /// <summary>Label on the right.</summary>
        Right = 1,
        /// <summary>Label above the field.</summary>
        Top = 2,
        /// <summary>Label text placed after the field.</summary>
        After = 3,
    }
}

namespace Ozeki.Core
{
    /// <summary>
    /// Placeholder so that <c>using Ozeki.Core;</c> resolves; the host's core types live in <c>Ozeki</c> here.
    /// </summary>
    internal static partial class CoreNamespace
    {
    }
}

namespace Ozeki.Ext.SmartGrid
{
    /// <summary>
    /// Placeholder so that <c>using Ozeki.Ext.SmartGrid;</c> resolves.
    /// </summary>
    internal static partial class SmartGridNamespace
    {
    }
}
