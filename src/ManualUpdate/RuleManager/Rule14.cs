/*
 * Holds the attributes of one rule element and a rule that checks the local machine model against
 * a list of supported models. RuleInfo reads kind, reverse and param1 to param4 from an XML node.
 * Anything missing keeps its default (-1, 0, empty strings), and a kind or reverse that is not an
 * integer also reverts to its default. Rule14 splits Param1 on commas and semicolons and is
 * satisfied by an exact case-insensitive match or by a pattern in which * stands for any
 * characters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PELVOVANCareToolkit.APIs;

namespace HttpUpdate.ManualUpdate.RuleManager
{
    public class RuleInfo
    {
        private const string KindItem = "kind";
        private const string ReverseItem = "reverse";
        private const string Param1Item = "param1";
        private const string Param2Item = "param2";
        private const string Param3Item = "param3";
        private const string Param4Item = "param4";

        /// <summary>
        /// Accepts any IXPathNavigable but reads only XmlNode instances; null or any other type
        /// keeps every default.
        /// </summary>
        public RuleInfo(System.Xml.XPath.IXPathNavigable xmlRuleNode)
        {
            this.Kind = -1;
            this.Param1 = string.Empty;
            this.Param2 = string.Empty;
            this.Param3 = string.Empty;
            this.Param4 = string.Empty;
            this.Reverse = 0;
            if (xmlRuleNode == null)
            {
                return;
            }

            var xmlNode = xmlRuleNode as System.Xml.XmlNode;
            if (xmlNode == null || xmlNode.Attributes == null)
            {
                return;
            }

            // Concatenating with string.Empty yields an empty string only when the attribute is
            // missing, so only attributes that are present get parsed.
            if (string.IsNullOrEmpty(xmlNode.Attributes.GetNamedItem(KindItem) + string.Empty) == false)
            {
                int temp = 0;
                if (int.TryParse(xmlNode.Attributes.GetNamedItem(KindItem).InnerText, out temp))
                {
                    this.Kind = temp;
                }
                else
                {
                    this.Kind = -1;
                }
            }

            if (string.IsNullOrEmpty(xmlNode.Attributes.GetNamedItem(ReverseItem) + string.Empty) == false)
            {
                int temp = 0;
                if (int.TryParse(xmlNode.Attributes.GetNamedItem(ReverseItem).InnerText, out temp))
                {
                    this.Reverse = temp;
                }
                else
                {
                    this.Reverse = 0;
                }
            }

            // Parameter values are taken verbatim, surrounding whitespace included; Rule14 trims
            // its entries itself.
            if (xmlNode.Attributes.GetNamedItem(Param1Item) != null)
            {
                this.Param1 = xmlNode.Attributes.GetNamedItem(Param1Item).InnerText;
            }

            if (xmlNode.Attributes.GetNamedItem(Param2Item) != null)
            {
                this.Param2 = xmlNode.Attributes.GetNamedItem(Param2Item).InnerText;
            }

            if (xmlNode.Attributes.GetNamedItem(Param3Item) != null)
            {
                this.Param3 = xmlNode.Attributes.GetNamedItem(Param3Item).InnerText;
            }

            if (xmlNode.Attributes.GetNamedItem(Param4Item) != null)
            {
                this.Param4 = xmlNode.Attributes.GetNamedItem(Param4Item).InnerText;
            }
        }

        public int Kind { get; set; }

        public string Param1 { get; set; }

        public string Param2 { get; set; }

        public string Param3 { get; set; }

        public string Param4 { get; set; }

        public int Reverse { get; set; }
    }

    /// <summary>
    /// Implement Rule14 by using inherited Interface from IRule class
    /// </summary>
    public class Rule14 : IRule
    {
        /// <summary>
        /// To be filled when parsed from XML
        /// </summary>
        public RuleInfo Information { get; set; }

        /// <summary>
        /// It judge whether the patch is satisfied with the condition of rule
        /// </summary>
        /// <param name="judgeVersions">Unused,it is parameter for consistency</param>
        /// <param name="patchCategory">In which category to download: VAIOCARE or CONTACT</param>
        /// <returns></returns>
        public bool IsSatisfied(object judgeVersions, PatchCategory patchCategory = PatchCategory.VAIOCARE)
        {
            // If rule hasn't initialize,it can apply the patch
            if (this.Information == null)
            {
                // A rule without RuleInfo imposes no restriction, so it passes.
                return true;
            }

            var machineModel = LocalInfo.GetLocalModelName();

            // An unknown local model or an empty Param1 fails the rule.
            if (string.IsNullOrEmpty(machineModel) || string.IsNullOrEmpty(this.Information.Param1))
            {
                return false;
            }
            
            // For example, Param1 "AB-1; CD-*" yields the entries AB-1 and CD-*, with the space
            // removed by the trim below.
            var supportedModelArray = this.Information.Param1.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (supportedModelArray.Length > 0)
            {
                for (int i = 0; i < supportedModelArray.Length; i++)
                {
                    supportedModelArray[i] = supportedModelArray[i].Trim();
                }
            }
            
            if (supportedModelArray.ToList().Exists(p => p.ToUpperInvariant().Equals(machineModel.ToUpperInvariant())) == true)
            {
                return true;
            }

            // Each entry becomes an anchored regex with * replaced by .*, so CD-* matches CD-100.
            // Other regex characters keep their regex meaning, so "." matches any character, and
            // an entry that is not a valid pattern throws out of IsSatisfied.
            var matchedModels = from supportedModel in supportedModelArray where new Regex("^" + supportedModel.ToUpperInvariant().Replace("*", ".*") + "$").Match(machineModel.ToUpperInvariant().Trim()).Success select supportedModel;
            return matchedModels.Any();
        }
    }
}
