/*
 * Checks RuleFactory.CheckCondition on condition XML built from groups of rules. By these cases,
 * all rules of a group must hold, one passing group is enough, and an empty condition gives Null
 * rather than True or False. Kind 14 matches the model against a comma-separated list with
 * wildcards and ignores case. Kind 11 compares a version file with a list of versions, and
 * reverse='1' flips its result. Kinds 114 and 113 pass where 14 and 13 do, while kind 12 fails
 * here.
 */
using HttpUpdate.ManualUpdate.RuleManager;
using Xunit;
using State = HttpUpdate.ManualUpdate.RuleManager.RuleFactory.DownloadConditionState;

namespace HttpUpdate.Tests
{
    public class RuleFactoryTests
    {
        public RuleFactoryTests()
        {
            TestData.Reset();
            // The local guide holds a two-line version file; the kind 11 cases expect vr260101 to
            // match it.
            TestData.Write(TestData.LocalGuide + "/version.txt", "vr260101\nvr250101");
        }

        /// <summary>
        /// '6.1;10.0' fails where '6.1, 6.2' passes. The JP path fails because only the US file
        /// exists.
        /// </summary>
        [Theory]
        [InlineData("<Group><Rule kind='14' param1='PVC15A'/></Group>", State.True)]
        [InlineData("<Group><Rule kind='14' param1='XY10, pvc15*'/></Group>", State.True)]
        [InlineData("<Group><Rule kind='14' param1='PVC16*'/></Group>", State.False)]
        [InlineData("<Group><Rule kind='13' param1='6.1, 6.2'/></Group>", State.True)]
        [InlineData("<Group><Rule kind='13' param1='6.1;10.0'/></Group>", State.False)]
        [InlineData("<Group><Rule kind='11' param1='Documentation\\VAIO User Guide\\US\\version.txt' param2='vr240101, vr260101'/></Group>", State.True)]
        [InlineData("<Group><Rule kind='11' param1='Documentation\\VAIO User Guide\\US\\version.txt' param2='vr261214'/></Group>", State.False)]
        [InlineData("<Group><Rule kind='11' param1='Documentation\\VAIO User Guide\\JP\\version.txt' param2='vr260101'/></Group>", State.False)]
        [InlineData("<Group><Rule kind='11' reverse='1' param1='Documentation\\VAIO User Guide\\US\\version.txt' param2='vr260101'/></Group>", State.False)]
        [InlineData("<Group><Rule kind='114' param1='PVC15A'/><Rule kind='113' param1='6.2'/></Group>", State.True)]
        [InlineData("<Group><Rule kind='12' param1='PVC15A'/></Group>", State.False)]
        [InlineData("<Group><Rule kind='14' param1='PVC15A'/><Rule kind='13' param1='5.1'/></Group>", State.False)]
        [InlineData("<Group><Rule kind='13' param1='5.1'/></Group><Group><Rule kind='14' param1='PVC*'/></Group>", State.True)]
        [InlineData("<Group><Rule kind='13' param1='5.1'/></Group><Group><Rule kind='14' param1='XY*'/></Group>", State.False)]
        [InlineData("", State.Null)]
        public void CheckConditionJudgesEveryRuleOfAGroupAndAnyGroup(string groups, State expected)
        {
            // A null judge path makes kind 11 read the local guide's file.
            Assert.Equal(expected, RuleFactory.Instance.CheckCondition(TestData.Condition(groups), null));
        }

        [Fact]
        public void Rule11ReadsTheJudgePathItIsGiven()
        {
            // Given a judge path, kind 11 reads that file. The same rule with null reads the local
            // vr260101 and fails.
            var extracted = TestData.Root + "/extracted/version.txt";
            TestData.Write(extracted, "vr261214");
            var condition = TestData.Condition("<Group><Rule kind='11' param1='Documentation\\VAIO User Guide\\US\\version.txt' param2='vr261214'/></Group>");

            Assert.Equal(State.True, RuleFactory.Instance.CheckCondition(condition, extracted));
            Assert.Equal(State.False, RuleFactory.Instance.CheckCondition(condition, null));
        }
    }
}
