// Stands in for the host program's site map and menu parts that the SMS gateway uses: links, pages
// with init parameters, removal of entries, details pages and the app menu's regeneration. Plain: a
// menu holds its entries by name; an entry "A/B" is a sub-entry of "A" and goes when "A" is removed.

namespace Ozeki
{
    /// <summary>
    /// Where a link opens.
    /// </summary>
    public enum OzTargetPage
    {
        /// <summary>In the content area of the page.</summary>
        ContentLayout = 0,
        /// <summary>In a new browser page.</summary>
        NewBlankPage = 1,
    }

    public partial class OzGSN
    {
        /// <summary>The URL a link entry opens.</summary>
        public string Url { get; set; }

        /// <summary>Where a link entry opens.</summary>
        public OzTargetPage Target { get; set; }

        /// <summary>The parameters the page is created with.</summary>
        public object[] InitParam { get; set; }

        /// <summary>The onclick attribute of the entry (e.g. a confirm()).</summary>
        public string OnClickJS { get; set; }

        /// <summary>The details page of each entity type (null: the host's default details page).</summary>
        public Dictionary<Type, Type> DetailsPages { get; } = new Dictionary<Type, Type>();

        /// <summary>Adds a child node that opens a page of that type created with the parameters.</summary>
        public OzGSN AddChildTypeWithInitParam(string name, Type pageType, object[] initParam, OzVisibility visibility, string icon)
        {
            OzGSN child = AddChildType(name, pageType, visibility, icon);
            child.InitParam = initParam;
            return child;
        }

        /// <summary>Adds a link entry.</summary>
        public OzGSN AddLink(string name, string url, string icon, OzTargetPage target)
        {
            OzGSN child = AddChild(name, OzVisibility.NAVIGATION);
            child.Url = url;
            child.Icon = icon;
            child.Target = target;
            return child;
        }

        /// <summary>Removes the child of that name with its sub-entries ("name/...").</summary>
        public void RemoveChild(string name)
        {
            Children.RemoveAll(c => c.Name != null && (c.Name == name || c.Name.StartsWith(name + "/", StringComparison.Ordinal)));
        }

        /// <summary>The menu of the node, or null.</summary>
        public OzGPC GetMenu()
        {
            return Menu;
        }

        /// <summary>Registers the default details page of the type of that name; an unknown name is skipped.</summary>
        public void AddDetailsPageByTypeName(string typeName, bool inherit)
        {
            Type type = OzReflection.FindTypeByName(typeName);
            if (type != null)
            {
                DetailsPages[type] = null;
            }
        }

        /// <summary>Registers the details page of entities of type T.</summary>
        public void AddDetailsPage<T>(Type pageType, bool inherit)
        {
            DetailsPages[typeof(T)] = pageType;
        }

        /// <summary>Registers the default details page of entities of type T.</summary>
        public void AddDetailsPage<T>(bool inherit)
        {
            DetailsPages[typeof(T)] = null;
        }
    }

    public partial class OzGPC_AppMenu
    {
        /// <summary>Rebuilds the menu from its node's children (the stand-in draws nothing, so there is nothing to rebuild).</summary>
        public void RegenerateMenu(OzHttpRequestParams r)
        {
        }
    }
}
