// Stands in for the host program's routing table: routing rules (from a source connection to a
// target connection, inbound or outbound, with their conditions) kept in order by the rule manager.
// A rule's ID is its name, so rules are found by name. Plain: the table is kept, messages are not
// routed by it here.

using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// The direction of a routing rule.
    /// </summary>
    public enum OzRoutingAction
    {
        /// <summary>From a service provider to a user or application.</summary>
        Inbound = 0,
        /// <summary>From a user or application to a service provider.</summary>
        Outbound = 1,
    }

    /// <summary>
    /// A condition a message must meet for a rule to take it.
    /// </summary>
    public partial class OzRoutingCondition
    {
    }

    /// <summary>
    /// A condition on a tag of the message.
    /// </summary>
    public partial class OzRoutingCondition_ContainsTag : OzRoutingCondition
    {
    }

    /// <summary>
    /// The ordered conditions of a rule.
    /// </summary>
    public partial class OzRoutingCondition_Manager
    {
        /// <summary>The conditions in order.</summary>
        public List<OzRoutingCondition> Conditions { get; } = new List<OzRoutingCondition>();

        /// <summary>
        /// Removes the conditions that match.
        /// </summary>
        public void Remove(Expression<Func<OzRoutingCondition, bool>> match)
        {
            Conditions.RemoveAll(new Predicate<OzRoutingCondition>(match.Compile()));
        }

        /// <summary>
        /// Inserts a condition at that position.
        /// </summary>
        public void Insert(int index, OzRoutingCondition condition)
        {
            Conditions.Insert(index, condition);
        }
    }

    /// <summary>
    /// A routing rule: messages from the source connection go to the target connection.
    /// </summary>
    public partial class OzRoutingRule : OzManagedItemWithName
    {
        /// <summary>The connection the messages come from.</summary>
        public OzC Source { get; set; }

        /// <summary>The connection the messages go to.</summary>
        public OzC Target { get; set; }

        /// <summary>The direction of the rule.</summary>
        public OzRoutingAction Action { get; set; }

        /// <summary>The conditions of the rule.</summary>
        public OzRoutingCondition_Manager ConditionManager { get; } = new OzRoutingCondition_Manager();

        /// <summary>
        /// Creates a rule; its ID is its name.
        /// </summary>
        public OzRoutingRule(string name, OzC source, OzC target, OzRoutingAction action)
        {
            ID = name;
            Name = name;
            Source = source;
            Target = target;
            Action = action;
        }
    }

    /// <summary>
    /// The host's routing table: the rules in the order they are tried.
    /// </summary>
    public partial class OzRoutingRuleManager : OzItemManager<OzRoutingRule>
    {
        /// <summary>The routing table of the host.</summary>
        public static OzRoutingRuleManager Instance { get; } = new OzRoutingRuleManager();

        private OzRoutingRuleManager()
        {
            AddConstraint_UniqueName();
        }
    }
}
