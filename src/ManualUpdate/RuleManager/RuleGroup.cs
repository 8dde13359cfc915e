/*
 * Parses one rule-group XML element into its number attribute and a list of RuleInfo objects, one
 * for each direct Rule child. A null node leaves the defaults, "0" and an empty list.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.XPath;

namespace HttpUpdate.ManualUpdate.RuleManager
{
  public class RuleGroup
  {
    #region Constants
    private const string NumberItem = "number";
    private const string RuleItem = "Rule";
    #endregion

    public RuleGroup(IXPathNavigable xmlRuleGroupNode)
    {
      this.Number = "0";
      this.Rules = new Collection<RuleInfo>();
      if (xmlRuleGroupNode == null)
      {
        return;
      }

      var nodeRuleGroup = xmlRuleGroupNode as XmlNode;
      if (nodeRuleGroup.Attributes.GetNamedItem(RuleGroup.NumberItem) != null)
      {
        this.Number = nodeRuleGroup.Attributes.GetNamedItem(RuleGroup.NumberItem).InnerText;
      }

      // The relative path selects only direct children named Rule, not deeper descendants.
      var xnlRuleGroup = nodeRuleGroup.SelectNodes(RuleGroup.RuleItem);
      if (xnlRuleGroup == null)
      {
        return;
      }
      
      this.Rules = new Collection<RuleInfo>();
      // If one RuleInfo constructor throws, the rules added before it are kept and the later ones
      // are dropped.
      try
      {
        foreach (XmlNode node in xnlRuleGroup)
        {
          this.Rules.Add(new RuleInfo(node));
        }
      }
      catch
      {
        //Ignore Exception
      }
    }

    public Collection<RuleInfo> Rules { get; set; }

    public string Number { get; set; }    
  }
}
