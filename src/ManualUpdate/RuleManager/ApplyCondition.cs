using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.XPath;

namespace HttpUpdate.ManualUpdate.RuleManager
{
    /// <summary>
    /// Holds the rule groups read from the rule xml.
    /// </summary>
    public class ApplyCondition
    {        
       /// <summary>
        /// Constructor method
       /// </summary>
       /// <param name="ruleNode">IXPathNavigable type, represnets root node of rule.xml</param>
        public ApplyCondition(IXPathNavigable ruleNode)
        {
            // Starts empty so RuleGroups is never null, even when the node is null, not an
            // XmlNode, or has no Group children.
            this.RuleGroups = new Collection<RuleGroup>();
            if (ruleNode == null)
                return;

            // Only an XmlNode is read; any other IXPathNavigable leaves the collection empty.
            XmlNode ruleRootNode = ruleNode as XmlNode;
            if (ruleRootNode == null)
                return;

            // Selects only direct Group children of the root, in document order; each becomes one
            // RuleGroup.
            XmlNodeList groupNodeList = ruleRootNode.SelectNodes("Group");

            if (groupNodeList == null)
                return;  

            // Replaces the empty collection made above, so a caller never sees a partly built set
            // from an earlier one.
            this.RuleGroups = new Collection<RuleGroup>();
            foreach (XmlNode item in groupNodeList)
            {
                this.RuleGroups.Add(new RuleGroup(item));
            }
        }

        #region Property

        /// <summary>
        /// Each of following items represents a extracted node from rule.xml that is used for retrieving
        /// </summary>
        public Collection<RuleGroup> RuleGroups
        {
            get;
            set;
        }

        #endregion
    }
}
