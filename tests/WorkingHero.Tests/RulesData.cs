/*
 * Tests the data-driven rule classes with no scene: Model's dotted-path reads and writes, Player's
 * indexer, Operation's changes to a Player, Variable's sources and modifiers, Condition's
 * comparisons, and BattleOperation and BattleRoutine in battle. Each test builds its inputs from
 * single-quoted JSON through the Rules helpers J, P and Vars. Rates replaces the static
 * GameController.foundations table, so the coreExtra and health cases depend on a Rates call made
 * before they evaluate.
 */
using System;
using System.Collections.Generic;
using WorkingHero.Data;
using Xunit;
using static WorkingHero.Tests.Rules;

namespace WorkingHero.Tests
{
    public class RulesModel
    {
        [Fact]
        public void DottedPathsReadLevelsIndexesAndFallBack()
        {
            // Object 'o' lists key '1' before key '0', so a positional read can be told apart from
            // a key read.
            var m = new Model(J("{'a':{'b':'7','t':'abc','f':'1.5','on':'true'},'list':[{'p':'3'},{'p':'5'}],'o':{'1':'first','0':'second'}}"));

            // Get without a type argument gives an int, so the stored text '7' comes back as 7.
            Assert.Equal(7, m.Get("a.b"));
            Assert.Equal(1.5f, m.Get<float>("a.f"));
            Assert.True(m.Get<bool>("a.on"));
            // A numeric segment is an index: into an array, and into an object too (by position, not key).
            Assert.Equal(5, m.Get("list.1.p"));
            Assert.Equal("5", m.GetJSON("list.1.p").Value);
            // Position 1 in 'o' is its second entry, key '0', so the read gives "second". A key
            // lookup would have given "first".
            Assert.Equal("second", m.Get<string>("o.1"));

            // Fallbacks: text read as int and missing keys give default; GetJSON never gives null.
            Assert.Equal(0, m.Get("a.t"));
            // A path that goes past a missing key gives the default rather than throwing.
            Assert.Equal(0, m.Get("a.missing.deeper"));
            Assert.Equal(string.Empty, m.Get<string>("missing"));
            Assert.NotNull(m.GetJSON("missing.deeper"));
            Assert.Equal(string.Empty, m.GetJSON("missing.deeper").Value);
        }

        [Fact]
        public void SetCreatesMissingLevelsAndKeepsTheRest()
        {
            // 'e' starts as an empty string, not an object, and 'incidents' is absent. Both are
            // written through below.
            var m = new Model(J("{'a':{'b':'7'},'e':''}"));

            // Two missing levels, incidents and incidents.x, are created before count is stored.
            m.Set("incidents.x.count", 1);
            m.Set("a.c", "9");
            // Writing under the string 'e' still leaves e.f readable, as the assert on e.f shows.
            m.Set("e.f", "2");

            // The int 1 is read back as the text "1".
            Assert.Equal("1", m.Get<string>("incidents.x.count"));
            Assert.Equal(2, m.Get("e.f"));
            // Adding a.c leaves the sibling a.b in place.
            Assert.Equal(7, m.Get("a.b"));
            Assert.Equal(9, m.Get("a.c"));
        }

        [Fact]
        public void IndexerPrefersTheCSharpPropertyOverTheJsonField()
        {
            // day exists both as a JSON field and as Player.day, whose setter clamps to 1..1800.
            var p = P("{'day':'3','extra':'4'}");

            p["day"] = 5000;
            p["extra"] = 3.5f;  // a JSON-only field stores value.ToString()

            Assert.Equal(1800, p["day"]);
            // Get reads the JSON, so seeing "1800" there shows that the clamped property value is
            // also what the JSON holds.
            Assert.Equal("1800", p.Get<string>("day"));
            Assert.Equal("3.5", p.Get<string>("extra"));
        }
    }

    public class RulesOperation
    {
        /// <summary>
        /// Strength starts at 3: set gives 12, add 2 gives 5, minus 1 gives 2, and the unrecognized
        /// 'raise' leaves it at 3.
        /// </summary>
        [Theory]
        [InlineData("{'type':'set','propertyKey':'strength','value':'12'}", "strength", 12)]
        [InlineData("{'type':'add','propertyKey':'strength','value':'2'}", "strength", 5)]
        [InlineData("{'type':'minus','propertyKey':'strength','value':'1'}", "strength", 2)]
        // 3 x 1.5 = 4.5 goes back to int rounding to even: 4.
        [InlineData("{'type':'multiply','propertyKey':'strength','value':'1.5'}", "strength", 4)]
        // With useVariable, value 1 picks variables[1] (10) as the amount.
        [InlineData("{'type':'add','propertyKey':'strength','useVariable':'true','value':'1'}", "strength", 13)]
        [InlineData("{'type':'raise','propertyKey':'strength','value':'9'}", "strength", 3)]
        public void ArithmeticTypesChangeTheProperty(string json, string key, int expected)
        {
            var p = P("{'strength':'3','luck':'5'}");

            // Variables are indexed 0 (99) and 1 (10). Only the useVariable case reads them.
            new Operation(J(json)).Execute(p, Vars("{'source':'constant','value':'99'}", "{'source':'constant','value':'10'}"), null);

            Assert.Equal(expected, Convert.ToInt32(p[key]));
        }

        [Fact]
        public void ObtainGrantsLevelOneThenRaisesTheLevel()
        {
            // An empty player has no books object. The first obtain has to create books.b7.
            var p = P("{}");
            var obtain = new Operation(J("{'type':'obtain','propertyKey':'books','value':'b7'}"));

            obtain.Execute(p, null, null);
            Assert.Equal("1", p.Get<string>("books.b7.level"));
            Assert.Equal("b7", p.Get<string>("books.b7.id"));

            // The two further runs raise the level from 1 to 3, and the id stays "b7".
            obtain.Execute(p, null, null);
            obtain.Execute(p, null, null);
            Assert.Equal("3", p.Get<string>("books.b7.level"));
            Assert.Equal("b7", p.Get<string>("books.b7.id"));
        }
    }

    public class RulesVariable
    {
        /// <summary>
        /// The growth source prefixes its value to Base and Growth, so 'dmg' reads dmgBase and
        /// dmgGrowth. The level key 'lv' is read from the player.
        /// </summary>
        static readonly Model Model = new Model(J("{'power':'2.5','dmgBase':'10','dmgGrowth':'4','playerLevelKey':'lv'}"));

        static float Eval(string json, Player self, Player opponent)
        {
            // A single shared variable, so source 'variable' with value 0 gives 6.
            var shared = Vars("{'source':'constant','value':'6'}");
            return new Variable(J(json)).AsFloat(self, shared, Model, opponent);
        }

        /// <summary>
        /// Percent scales by 100, so 0.25 gives 25. The model source reads power, 2.5.
        /// </summary>
        [Theory]
        [InlineData("{'source':'constant','value':'2.5'}", 2.5f)]
        [InlineData("{'source':'percent','value':'0.25'}", 25f)]
        [InlineData("{'source':'self','value':'strength'}", 7f)]
        [InlineData("{'source':'opponent','value':'strength'}", 4f)]
        [InlineData("{'source':'model','value':'power'}", 2.5f)]
        [InlineData("{'source':'variable','value':'0'}", 6f)]
        // Base + Growth x (level - 1), the level read through the model's playerLevelKey: 10 + 4 x 2.
        [InlineData("{'source':'growth','value':'dmg'}", 18f)]
        // Stat x foundation rate + 100: 7 x 2 + 100.
        [InlineData("{'source':'coreExtra','value':'strength'}", 114f)]
        [InlineData("{'source':'dice','value':'5'}", 0f)]
        [InlineData("{'source':'constant','value':'5','modifier':'add','variable':{'source':'constant','value':'2'}}", 7f)]
        [InlineData("{'source':'constant','value':'5','modifier':'minus','variable':{'source':'constant','value':'2'}}", 3f)]
        [InlineData("{'source':'constant','value':'5','modifier':'multiply','variable':{'source':'self','value':'strength'}}", 35f)]
        [InlineData("{'source':'constant','value':'5','modifier':'divide','variable':{'source':'constant','value':'2'}}", 5f)]
        public void SourcesAndModifiers(string json, float expected)
        {
            // Gives strength a foundation rate of 2, used by coreExtra: 7 x 2 + 100 = 114. Self
            // has lv 3 for the growth case.
            Rates("strength:2");

            // Floats are compared to three decimal places.
            Assert.Equal(expected, Eval(json, P("{'strength':'7','lv':'3'}"), P("{'strength':'4'}")), 3);
        }

        [Fact]
        public void NoOpponentGivesZeroAndLowLevelsUseTheBaseAlone()
        {
            // With a null opponent the whole value is 0. The add-5 modifier is not applied on top.
            Assert.Equal(0f, Eval("{'source':'opponent','value':'strength','modifier':'add','variable':{'source':'constant','value':'5'}}", P("{}"), null));
            // Level 0 gives the base 10, not 10 + 4 x (0 - 1) = 6.
            Assert.Equal(10f, Eval("{'source':'growth','value':'dmg'}", P("{'lv':'0'}"), null));
        }
    }

    public class RulesCondition
    {
        /// <summary>
        /// The unrecognized '=&gt;' gives false even when both sides are equal.
        /// </summary>
        [Theory]
        [InlineData(">", "2", "2", false)]
        [InlineData(">=", "2", "2", true)]
        [InlineData("<", "2", "2", false)]
        [InlineData("<=", "2", "2", true)]
        // Both sides are rounded to int first: 2.6 is 3.
        [InlineData("==", "2.6", "3", true)]
        [InlineData("!=", "2", "2", false)]
        [InlineData("=>", "2", "2", false)]
        public void ComparesBothSidesAsInts(string comparison, string left, string right, bool expected)
        {
            var condition = new Condition(J("{'comparison':'" + comparison + "','leftVariable':{'source':'constant','value':'" + left + "'},'rightVariable':{'source':'constant','value':'" + right + "'}}"));

            // Constants need no shared variables and no opponent, hence the empty list and the
            // null.
            Assert.Equal(expected, condition.Validate(P("{}"), new List<Variable>(), null));
        }
    }

    public class RulesBattleOperation
    {
        /// <summary>
        /// Without variableIndex the amount is variables[0], 30. Index 1 is 50 and index 2 is 8.
        /// </summary>
        static readonly List<Variable> Amounts = Vars("{'source':'constant','value':'30'}", "{'source':'constant','value':'50'}", "{'source':'constant','value':'8'}");

        /// <summary>
        /// Traces: 90 + 30 capped by cap 100 gives 100. 20 - 30 floored at 5 gives 5. 120 capped at
        /// 50 gives 50. Set to 8, then floored at 30. 8 x 90 = 720 capped at 500. No target hits
        /// the opponent: 20 - 30 floored at -3, or at 0, or left at -10. Heal leaves 90, capped to
        /// 60.
        /// </summary>
        [Theory]
        // Limits apply after the change and read the target's own keys; a target other than self is the opponent.
        [InlineData("{'target':'self','type':'add','propertyKey':'hp','limitType':'upper','limitPropertyKey':'cap'}", 100, 20)]
        [InlineData("{'target':'foe','type':'minus','propertyKey':'hp','limitType':'lower','limitPropertyKey':'floor'}", 90, 5)]
        // In the variable limits limitPropertyKey is an index into variables.
        [InlineData("{'target':'self','type':'add','propertyKey':'hp','limitType':'upperVariable','limitPropertyKey':'1'}", 50, 20)]
        [InlineData("{'target':'self','type':'set','propertyKey':'hp','variableIndex':'2','limitType':'lowerVariable','limitPropertyKey':'0'}", 30, 20)]
        // In the constant limits it is the number itself.
        [InlineData("{'target':'self','type':'multiply','propertyKey':'hp','variableIndex':'2','limitType':'upperConstant','limitPropertyKey':'500'}", 500, 20)]
        [InlineData("{'type':'minus','propertyKey':'hp','limitType':'lowerConstant','limitPropertyKey':'-3'}", 90, -3)]
        [InlineData("{'type':'minus','propertyKey':'hp','limitType':'>=0'}", 90, 0)]
        [InlineData("{'type':'minus','propertyKey':'hp'}", 90, -10)]
        // An unknown type changes nothing, but the limit still runs.
        [InlineData("{'target':'self','type':'heal','propertyKey':'hp','limitType':'upperConstant','limitPropertyKey':'60'}", 60, 20)]
        public void ChangesThenLimits(string json, int selfHp, int opponentHp)
        {
            // The two players have different cap and floor values, so each limit shows whose keys
            // it read.
            var self = P("{'hp':'90','cap':'100','floor':'1'}");
            var opponent = P("{'hp':'20','cap':'15','floor':'5'}");

            // The empty lambda is the victory check. These cases do not count its calls.
            new BattleOperation(J(json)).Execute(self, Amounts, opponent, null, () => { });

            Assert.Equal(selfHp, self["hp"]);
            Assert.Equal(opponentHp, opponent["hp"]);
        }

        [Fact]
        public void HealthAtZeroAfterTruncationCallsTheVictoryCheck()
        {
            // Installs an empty foundation table, so any table left in GameController.foundations
            // by another test is replaced.
            Rates();
            // Health and hp both start at 10, so hp can reach 0 without health changing.
            var opponent = P("{'healthBase':'100','health':'10','hp':'10'}");
            int checks = 0;

            // 10 - 9.5 = 0.5 counts as 0.
            new BattleOperation(J("{'type':'minus','propertyKey':'health'}")).Execute(P("{}"), Vars("{'source':'constant','value':'9.5'}"), opponent, null, () => checks++);
            Assert.Equal(1, checks);
            Assert.Equal(0, opponent.health);

            // Another property reaching 0, or health staying above 0, does not call it.
            new BattleOperation(J("{'type':'minus','propertyKey':'hp'}")).Execute(P("{}"), Vars("{'source':'constant','value':'10'}"), opponent, null, () => checks++);
            // Health is restored from 0, so the next case starts above zero. Then 10 - 9 leaves 1.
            opponent.health = 10;
            new BattleOperation(J("{'type':'minus','propertyKey':'health'}")).Execute(P("{}"), Vars("{'source':'constant','value':'9'}"), opponent, null, () => checks++);
            Assert.Equal(1, checks);
        }

        [Fact]
        public void RoutineRunsOnlyWhenTriggeredAndForItsDuration()
        {
            var self = P("{'hp':'0'}");
            var one = Vars("{'source':'constant','value':'1'}");
            var routine = new BattleRoutine(J("{'target':'self','type':'add','propertyKey':'hp','duration':'2'}"));

            // Not yet triggered, so this run leaves hp at 0.
            routine.Execute(self, one, null, null, () => { });
            Assert.Equal(0, self["hp"]);

            // Armed as BattleController does: roundLeft = duration, so two runs, then it disarms.
            routine.roundLeft = routine.duration;
            routine.isTriggered = true;
            // Three runs but a duration of 2: hp goes from 0 to 2, and the third run finds it
            // disarmed.
            for (int i = 0; i < 3; i++)
            {
                routine.Execute(self, one, null, null, () => { });
            }
            Assert.Equal(2, self["hp"]);
            Assert.False(routine.isTriggered);

            // Without a duration it runs every round while triggered.
            var endless = new BattleRoutine(J("{'target':'self','type':'add','propertyKey':'hp'}")) { isTriggered = true };
            // Each of the three runs adds 1, taking hp from 2 to 5.
            for (int i = 0; i < 3; i++)
            {
                endless.Execute(self, one, null, null, () => { });
            }
            Assert.Equal(5, self["hp"]);
            Assert.True(endless.isTriggered);
        }
    }
}
