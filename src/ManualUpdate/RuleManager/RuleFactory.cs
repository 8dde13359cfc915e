/*
 * Turns an ApplyCondition into a three-state answer. Rule groups are OR-ed and the rules inside a
 * group are AND-ed. Each rule is built from its RuleInfo by kind code and evaluated with the
 * caller's judge value. Null means there was nothing to evaluate, True means some group fully
 * matched, and False means groups were evaluated but none matched. One lazily created instance is
 * shared through Instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PELVOVANCareToolkit.APIs;

namespace HttpUpdate.ManualUpdate.RuleManager
{
  public class RuleFactory
  {
    public enum DownloadConditionState
    {
      Null = 0,
      False = 1,
      True = 2
    }

    private static RuleFactory instance;

    /// <summary>
    /// This class handles plugin rules.
    /// </summary>
    private RuleFactory()
    {
    }

    public static RuleFactory Instance
    {
      get
      {
        return instance ?? (instance = new RuleFactory());
      }
    }

    /// <summary>
    /// To know if plugin related software needs to download and install
    /// 1. No ApplyCondition
    /// 2. Condition is match
    /// 3. Patch is version?
    /// </summary>
    /// <param name="condition">Apply Condition</param>
    public DownloadConditionState CheckCondition(ApplyCondition condition, object judgeVersion, PatchCategory patchCategory = PatchCategory.BaseManual)
    {
      // If condition is bull or no rule, PluginVersion will be updated.         
      if ((condition == null) || (condition.RuleGroups == null) || (condition.RuleGroups.Count <= 0))
      {
        return DownloadConditionState.Null; // return applyCondition = null
      }

      var localDownloadConditionState = DownloadConditionState.Null;
      // Groups that are null or have no rules are skipped; if every group is skipped the result
      // stays Null, the same as having no condition at all.
      foreach (var ruleGroup in condition.RuleGroups.Where(ruleGroup => (ruleGroup != null) && (ruleGroup.Rules != null) && (ruleGroup.Rules.Count != 0)))
      {
        if (this.IsSatisfiedAllRules(ruleGroup.Rules, judgeVersion, patchCategory))
        {
          return DownloadConditionState.True;
        }
        localDownloadConditionState = DownloadConditionState.False;
      }
      return localDownloadConditionState;
    }

    private IRule CreateRule(RuleInfo ruleInfo)
    {
      IRule result = null; 
      // A kind not in supportedRules gives null, and IsSatisfiedAllRules then fails the whole
      // group.
      if (this.supportedRules.Any(a => a == ruleInfo.Kind))
      {
        if ((11 == ruleInfo.Kind) || (111 == ruleInfo.Kind))
        {        
          result = new Rule11();  
        }
        if ((13 == ruleInfo.Kind) || (113 == ruleInfo.Kind))
        {          
          result = new Rule13();          
        }
        if ((14 == ruleInfo.Kind) || (114 == ruleInfo.Kind))
        {                    
          result = new Rule14();
        }
      }     

      if (result != null)
      {
        result.Information = ruleInfo;
      }

      return result;
    }

    private bool IsSatisfiedAllRules(Collection<RuleInfo> rules, object judgeVersions, PatchCategory patchCategory = PatchCategory.BaseManual)
    {
      if ((rules == null) || (rules.Count == 0))
      {
        return true;
      }

      // Rules are created one at a time as the loop runs, so evaluation stops at the first null or
      // unsatisfied rule; null RuleInfo entries are ignored.
      foreach (var rule in rules.Where(ruleInfo => ruleInfo != null).Select(ruleInfo => CreateRule(ruleInfo)))
      {
        if (rule == null)
        {
          return false;
        }

        var satisfied = rule.IsSatisfied(judgeVersions, patchCategory);
        if (!satisfied)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// The kind codes CreateRule accepts; each base code has a variant 100 higher that maps to the
    /// same rule class.
    /// </summary>
    private readonly Collection<int> supportedRules = new Collection<int> {11, 111, 13, 113, 14, 114};
  }
}
