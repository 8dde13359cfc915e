using PELVOVANCareToolkit.APIs;

namespace HttpUpdate.ManualUpdate.RuleManager
{
    /// <summary>
    /// If you want to define new evaluation rule, create a new child class that inherit
    /// from this interface.
    /// </summary>
    public interface IRule
    {
        /// <summary>
        /// Settable so the rule's descriptive data can be assigned after the rule object is
        /// created.
        /// </summary>
        RuleInfo Information { get; set; }

        /// <summary>
        /// judgeVersions is untyped, so each rule must cast it to what it expects; callers that
        /// pass no category get BIOS.
        /// </summary>
        bool IsSatisfied(object judgeVersions, PatchCategory patchCategory = PatchCategory.BIOS);
    }
}
