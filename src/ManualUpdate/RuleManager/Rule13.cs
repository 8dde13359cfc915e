using System;
using System.Linq;
using PELVOVANCareToolkit.APIs;

namespace HttpUpdate.ManualUpdate.RuleManager
{
    //Implement Rule13 by using inherited Interface from IRule class
    public class Rule13 : IRule
    {
        public RuleInfo Information { get; set; }

        /// <summary>
        /// Confirm whether it satisfy the condition of rule
        /// </summary>
        /// <param name="judgeVersions">unused</param>
        /// <param name="patchCategory">In which category to download</param>
        /// <returns>Satisfy the condition or not</returns>
        public bool IsSatisfied(object judgeVersions, PatchCategory patchCategory = PatchCategory.VAIOCARE)
        {
            if (this.Information == null)
            {
                return true;
            }

            if (string.IsNullOrEmpty(Information.Param1))
            {
                return false;
            }

            var supportedOsVersionArray = this.Information.Param1.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            return supportedOsVersionArray.Any(osVersion => osVersion.Trim().StartsWith(LocalInfo.GetLocalOSVersion(), StringComparison.Ordinal));
        }
    }
}
