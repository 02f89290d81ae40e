// Stands in for the host program's managed items and item managers: an in-memory store with
// constraints, events and queries, the default-manager list, entity descriptions and type selectors.
// Nothing is written to disk: MakePersistent only records the owner, and the first use of a manager
// "loads" it as on a first start (its default entries).

using System.Collections;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The host-side members of a managed item (<c>item.M</c>).
    /// </summary>
    public partial class OzManagedItemMembers
    {
        /// <summary>The log source of the item.</summary>
        public OzLogSource LogSource { get; set; }
    }

    /// <summary>
    /// An item kept by an item manager.
    /// </summary>
    [DataContract(Name = "OzManagedItem", Namespace = "Ozeki")]
    public partial class OzManagedItem
    {
        private OzManagedItemMembers _m;

        /// <summary>
        /// The unique ID of the item.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// The host-side members of the item.
        /// </summary>
        public OzManagedItemMembers M
        {
            get
            {
                if (_m == null)
                {
                    _m = new OzManagedItemMembers();
                }
                return _m;
            }
        }

        /// <summary>
        /// Raised when a property changes (its name or list header as argument).
        /// </summary>
        public event EventHandler<OzEventArgs<string>> OnPropertyChanged;

        /// <summary>
        /// Creates an item with a new ID.
        /// </summary>
        public OzManagedItem()
        {
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Called when the item has been created or loaded.
        /// </summary>
        protected virtual void InitLoadedOrCreated(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Releases what the item holds.
        /// </summary>
        protected virtual void SafeDispose()
        {
        }

        /// <summary>
        /// Tells listeners that a property changed.
        /// </summary>
        protected void CallOnPropertyChanged(string name)
        {
            OnPropertyChanged?.Invoke(this, new OzEventArgs<string>(name));
        }

        /// <summary>
        /// Runs the item's init as the host does after creating or loading it.
        /// </summary>
        public void HostInitLoadedOrCreated(OzCreateAction createAction)
        {
            InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Disposes the item as the host does when it is removed.
        /// </summary>
        public void Dispose()
        {
            SafeDispose();
        }
    }

    /// <summary>
    /// A managed item with a name.
    /// </summary>
    [DataContract(Name = "OzManagedItemWithName", Namespace = "Ozeki")]
    public partial class OzManagedItemWithName : OzManagedItem
    {
        private string _name;

        /// <summary>
        /// The name of the item.
        /// </summary>
        [DataMember]
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The name of the item.
        /// </summary>
        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }

    /// <summary>
    /// Event arguments carrying one item.
    /// </summary>
    public partial class OzEventArgs<T> : EventArgs
    {
        /// <summary>The item.</summary>
        public T Item { get; private set; }

        /// <summary>
        /// Creates the arguments for the item.
        /// </summary>
        public OzEventArgs(T item)
        {
            Item = item;
        }
    }

    /// <summary>
    /// Event arguments carrying a list of items.
    /// </summary>
    public partial class OzItemListArgs<T> : EventArgs
    {
        /// <summary>The items.</summary>
        public IEnumerable<T> Items { get; private set; }

        /// <summary>
        /// Creates the arguments for the items.
        /// </summary>
        public OzItemListArgs(IEnumerable<T> items)
        {
            Items = items;
        }
    }

    /// <summary>
    /// A list of strings (the values of a check box list).
    /// </summary>
    [CollectionDataContract(Name = "OzStringList", Namespace = "Ozeki")]
    public partial class OzStringList : List<string>
    {
        /// <summary>Creates an empty list.</summary>
        public OzStringList()
        {
        }

        /// <summary>Creates a list holding those values.</summary>
        public OzStringList(IEnumerable<string> values)
            : base(values)
        {
        }
    }

    /// <summary>
    /// A rule that an item manager checks before it adds an item.
    /// </summary>
    public abstract partial class OzConstraint<T>
    {
        /// <summary>
        /// True when the item may be added to (or kept among) the others.
        /// </summary>
        public abstract bool Accepts(IEnumerable<T> others, T item);

        /// <summary>
        /// The reason given when the item is refused.
        /// </summary>
        public virtual string Reason(T item)
        {
            return "The item is refused by " + GetType().Name;
        }
    }

    /// <summary>
    /// Refuses an item whose key is the same as another item's key.
    /// </summary>
    public partial class OzConstraint_RejectDuplicates<T> : OzConstraint<T>
    {
        private readonly Func<T, object> _keySelector;

        /// <summary>
        /// Creates the constraint on the key the selector gives.
        /// </summary>
        public OzConstraint_RejectDuplicates(Func<T, object> keySelector)
        {
            _keySelector = keySelector;
        }

        /// <summary>
        /// True when no other item has the same key.
        /// </summary>
        public override bool Accepts(IEnumerable<T> others, T item)
        {
            object key = _keySelector(item);
            return !others.Any(x => !ReferenceEquals(x, item) && Equals(_keySelector(x), key));
        }

        /// <summary>
        /// Names the duplicate key.
        /// </summary>
        public override string Reason(T item)
        {
            return "An item with the same key already exists: " + _keySelector(item);
        }
    }

    /// <summary>
    /// The manager-independent view of an item manager.
    /// </summary>
    public partial interface IOzItemManager
    {
        /// <summary>The type of the items.</summary>
        Type ItemType { get; }

        /// <summary>A copy of the items.</summary>
        IList GetItemList();
    }

    /// <summary>
    /// A query over the items of a manager.
    /// </summary>
    public partial class OzItemQuery<T> where T : class
    {
        private readonly OzItemManager<T> _manager;
        private readonly List<Func<T, bool>> _filters = new List<Func<T, bool>>();

        internal OzItemQuery(OzItemManager<T> manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Narrows the query.
        /// </summary>
        public OzItemQuery<T> Where(Expression<Func<T, bool>> filter)
        {
            _filters.Add(filter.Compile());
            return this;
        }

        /// <summary>
        /// The matching items, as a new list (changing the manager does not change it).
        /// </summary>
        public List<T> Query()
        {
            return _manager.Snapshot().Where(x => _filters.All(f => f(x))).ToList();
        }

        /// <summary>
        /// The first matching item, or null when none matches.
        /// </summary>
        public T First()
        {
            return Query().FirstOrDefault();
        }
    }

    /// <summary>
    /// Keeps the items of one type: add, remove, update, constraints, events and queries.
    /// </summary>
    public partial class OzItemManager<T> : IOzItemManager where T : class
    {
        private readonly object _lock = new object();
        private readonly List<T> _items = new List<T>();
        private readonly List<T> _protected = new List<T>();
        private readonly List<OzConstraint<T>> _constraints = new List<OzConstraint<T>>();
        private bool _loaded;

        /// <summary>The app the items are stored under (set by MakePersistent).</summary>
        public FenreRa Owner { get; private set; }

        /// <summary>Raised after an item was added.</summary>
        public event EventHandler<OzEventArgs<T>> OnItemAdded;

        /// <summary>Raised after an item was removed.</summary>
        public event EventHandler<OzEventArgs<T>> OnItemDeleted;

        /// <summary>Raised after an item was updated.</summary>
        public event EventHandler<OzEventArgs<T>> OnItemUpdated;

        /// <summary>Raised after the items were loaded.</summary>
        public event EventHandler<OzItemListArgs<T>> OnItemLoaded;

        /// <summary>
        /// Creates an empty manager (the device panels create such managers; they are not stored).
        /// </summary>
        public OzItemManager()
        {
        }

        /// <summary>The type of the items.</summary>
        public Type ItemType => typeof(T);

        /// <summary>The number of items.</summary>
        public int Count => Snapshot().Count;

        /// <summary>
        /// Refuses two items with the same name.
        /// </summary>
        public void AddConstraint_UniqueName()
        {
            AddConstraint(new OzConstraint_RejectDuplicates<T>(x => (x as OzManagedItemWithName)?.Name));
        }

        /// <summary>
        /// Adds a rule checked before each add.
        /// </summary>
        public void AddConstraint(OzConstraint<T> constraint)
        {
            lock (_lock)
            {
                _constraints.Add(constraint);
            }
        }

        /// <summary>
        /// Stores the items under the app (the stand-in keeps them in memory).
        /// </summary>
        public void MakePersistent(FenreRa owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// The items created on the first start.
        /// </summary>
        public virtual List<T> CreateDefaultEntries()
        {
            return new List<T>();
        }

        /// <summary>
        /// Called after the items were loaded.
        /// </summary>
        public virtual void CallOnItemsLoaded(IEnumerable<T> items)
        {
            OnItemLoaded?.Invoke(this, new OzItemListArgs<T>(items));
        }

        /// <summary>
        /// Called after an item was added.
        /// </summary>
        protected virtual void CallOnItemAdded(T item)
        {
            OnItemAdded?.Invoke(this, new OzEventArgs<T>(item));
        }

        /// <summary>
        /// Called after an item was removed.
        /// </summary>
        protected virtual void CallOnItemDeleted(T item)
        {
            OnItemDeleted?.Invoke(this, new OzEventArgs<T>(item));
        }

        /// <summary>
        /// Called after an item was updated.
        /// </summary>
        protected virtual void CallOnItemUpdated(T item)
        {
            OnItemUpdated?.Invoke(this, new OzEventArgs<T>(item));
        }

        /// <summary>
        /// A query over all items.
        /// </summary>
        public OzItemQuery<T> Select()
        {
            return new OzItemQuery<T>(this);
        }

        /// <summary>
        /// The first item of that type, or null.
        /// </summary>
        public TSub SelectByType<TSub>() where TSub : class, T
        {
            return Snapshot().OfType<TSub>().FirstOrDefault();
        }

        /// <summary>
        /// The item with that ID, or null when there is none.
        /// </summary>
        public T this[string id]
        {
            get
            {
                return Snapshot().FirstOrDefault(x => IdOf(x) == id);
            }
        }

        /// <summary>
        /// True when an item has that ID.
        /// </summary>
        public bool ContainsKey(string id)
        {
            return this[id] != null;
        }

        /// <summary>
        /// Adds an item at the end. Returns false when a constraint refuses it.
        /// </summary>
        public bool Add(T item)
        {
            return Insert(-1, item);
        }

        /// <summary>
        /// Adds an item that the user may not remove.
        /// </summary>
        public bool AddProtectedItem(T item)
        {
            if (!Add(item))
            {
                return false;
            }
            lock (_lock)
            {
                _protected.Add(item);
            }
            return true;
        }

        /// <summary>
        /// True when the item was added with AddProtectedItem.
        /// </summary>
        public bool IsProtected(T item)
        {
            lock (_lock)
            {
                return _protected.Contains(item);
            }
        }

        /// <summary>
        /// Adds an item at that index (-1: at the end). Returns false when a constraint refuses it.
        /// </summary>
        public bool Insert(int index, T item)
        {
            if (item == null)
            {
                return false;
            }
            EnsureLoaded();
            lock (_lock)
            {
                if (_items.Contains(item))
                {
                    return false;
                }
                foreach (OzConstraint<T> c in _constraints)
                {
                    if (!c.Accepts(_items, item))
                    {
                        OzLogger.Log(Owner?.LogSource, LogLevel.Warning, c.Reason(item));
                        return false;
                    }
                }
                if (index < 0 || index > _items.Count)
                {
                    _items.Add(item);
                }
                else
                {
                    _items.Insert(index, item);
                }
            }
            (item as OzManagedItem)?.HostInitLoadedOrCreated(OzCreateAction.OnCreate);
            CallOnItemAdded(item);
            return true;
        }

        /// <summary>
        /// Removes an item and disposes it. Returns false when it was not there.
        /// </summary>
        public bool Remove(T item)
        {
            lock (_lock)
            {
                if (!_items.Remove(item))
                {
                    return false;
                }
                _protected.Remove(item);
            }
            (item as OzManagedItem)?.Dispose();
            CallOnItemDeleted(item);
            return true;
        }

        /// <summary>
        /// Saves the changes of an item and tells the listeners.
        /// </summary>
        public void MasterUpdate(T item, bool notifyOthers)
        {
            UpdateItem(item);
        }

        /// <summary>
        /// Saves the changes of an item and tells the listeners.
        /// </summary>
        public void UpdateItem(T item)
        {
            lock (_lock)
            {
                if (!_items.Contains(item))
                {
                    return;
                }
            }
            CallOnItemUpdated(item);
        }

        /// <summary>
        /// The administration grid of the items.
        /// </summary>
        public OzGPC Admin()
        {
            return new OzGPC_GWF<T>(this);
        }

        /// <summary>
        /// A copy of the items.
        /// </summary>
        public IList GetItemList()
        {
            return Snapshot();
        }

        internal List<T> Snapshot()
        {
            EnsureLoaded();
            lock (_lock)
            {
                return new List<T>(_items);
            }
        }

        /// <summary>
        /// Loads the items on first use. Nothing is stored by the stand-in, so this is the first
        /// start: the default entries are created, then the loaded items are announced.
        /// </summary>
        private void EnsureLoaded()
        {
            List<T> loaded;
            lock (_lock)
            {
                if (_loaded)
                {
                    return;
                }
                _loaded = true;
                foreach (T item in CreateDefaultEntries() ?? new List<T>())
                {
                    if (_constraints.All(c => c.Accepts(_items, item)))
                    {
                        _items.Add(item);
                    }
                }
                loaded = new List<T>(_items);
            }
            foreach (T item in loaded)
            {
                (item as OzManagedItem)?.HostInitLoadedOrCreated(OzCreateAction.OnCreate);
            }
            CallOnItemsLoaded(loaded);
        }

        private static string IdOf(T item)
        {
            return (item as OzManagedItem)?.ID;
        }
    }

    /// <summary>
    /// The default item manager of each item type.
    /// </summary>
    public static partial class OzDefaultItemManagerList
    {
        private static readonly Dictionary<Type, object> _managers = new Dictionary<Type, object>();

        /// <summary>
        /// Sets the default manager of a type.
        /// </summary>
        public static void SetDefaultItemManager(Type type, object manager)
        {
            SetDefaultItemManager(type, manager, false);
        }

        /// <summary>
        /// Sets the default manager of a type (the flag is kept as the host's option, not acted on).
        /// </summary>
        public static void SetDefaultItemManager(Type type, object manager, bool flag)
        {
            lock (_managers)
            {
                _managers[type] = manager;
            }
        }

        /// <summary>
        /// The default manager of a type, or null.
        /// </summary>
        public static object GetDefaultItemManager(Type type)
        {
            lock (_managers)
            {
                return _managers.TryGetValue(type, out object m) ? m : null;
            }
        }
    }

    /// <summary>
    /// What the host knows about an entity type.
    /// </summary>
    public partial class OzEntityDescription
    {
        private static readonly Dictionary<Type, OzEntityDescription> _descriptions = new Dictionary<Type, OzEntityDescription>();

        /// <summary>The described type.</summary>
        public Type Type { get; private set; }

        /// <summary>The type selector offered when a new entity of this type is created.</summary>
        public Type TypeSelector { get; set; }

        /// <summary>The readable name of the type.</summary>
        public string NiceTypeName => OzA_NiceTypeName.Get(Type);

        /// <summary>The short readable name of the type.</summary>
        public string NiceTypeNameShort
        {
            get
            {
                OzA_NiceTypeName a = (OzA_NiceTypeName)Attribute.GetCustomAttribute(Type, typeof(OzA_NiceTypeName));
                return a?.ShortName ?? NiceTypeName;
            }
        }

        private OzEntityDescription(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// The description of the type, created on first use.
        /// </summary>
        public static OzEntityDescription Create(Type type)
        {
            lock (_descriptions)
            {
                if (!_descriptions.TryGetValue(type, out OzEntityDescription d))
                {
                    d = new OzEntityDescription(type);
                    _descriptions.Add(type, d);
                }
                return d;
            }
        }
    }

    /// <summary>
    /// Offers the registered concrete types of T when a new item is created.
    /// </summary>
    public partial class OzTypeSelector_Reg<T>
    {
        private static readonly List<Type> _types = new List<Type>();

        /// <summary>
        /// Registers a type that can be created in place of T.
        /// </summary>
        public static void RegisterType(Type type)
        {
            lock (_types)
            {
                if (!_types.Contains(type))
                {
                    _types.Add(type);
                }
            }
        }

        /// <summary>
        /// The registered types.
        /// </summary>
        public static List<Type> GetRegisteredTypes()
        {
            lock (_types)
            {
                return new List<Type>(_types);
            }
        }

        /// <summary>
        /// The types this selector offers.
        /// </summary>
        public List<Type> Options => GetRegisteredTypes();
    }
}
