// Dialogue: variables set by a running dialogue land in the project's DialogueVariables, and a dialogue
// achievement fires on its line.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Achievements;
using UnityEngine;
using Xunit;
using Yarn;
using Yarn.Unity;

[Collection("Engine")]
public class DialogueTests
{
    /// <summary>Stands where the dialogue UI stands: keeps each line and lets it through.</summary>
    class LineLog : DialogueUIBehaviour
    {
        public readonly List<string> lines = new List<string>();
        public override IEnumerator RunLine(Line line) { lines.Add(line.text); yield break; }
        public override IEnumerator RunOptions(Options optionsCollection, OptionChooser optionChooser) { optionChooser(0); yield break; }
        public override IEnumerator RunCommand(Command command) { yield break; }
    }

    static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>Scene variables holding the given var under a name, as the inspector fills them.</summary>
    static DialogueVariables SceneVariables(string name, GenericVar var)
    {
        var variables = new DialogueVariables();
        var entryType = typeof(DialogueVariables).GetNestedType("VarEntry", BindingFlags.NonPublic);
        var entry = System.Activator.CreateInstance(entryType);
        SetField(entry, "name", name);
        SetField(entry, "var", var);
        var entries = (IList)typeof(DialogueVariables).GetField("entries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(variables);
        entries.Add(entry);
        return variables;
    }

    [Fact]
    public void VariableSetInDialogueIsReadBackThroughDialogueVariables()
    {
        EngineLoop.Reset();
        var gold = ScriptableObject.CreateInstance<IntVar>();
        var library = ScriptableObject.CreateInstance<DialogueVariableLibrary>();
        library.variables = new DialogueVariables();

        var go = new GameObject("Dialogue");
        var storage = go.AddComponent<DialogueVariableInterface>();
        SetField(storage, "sharedVariableLibrary", library);
        SetField(storage, "sceneSpecificVariables", SceneVariables("$gold", gold));
        var ui = go.AddComponent<LineLog>();
        var runner = go.AddComponent<DialogueRunner>();
        runner.variableStorage = storage;
        runner.dialogueUI = ui;
        runner.AddScript("title: Start\n---\n<<set $gold to $gold + 5>>\n<<set $met to true>>\n<<if $gold >= 5 and $met>>\nSam: rich\n<<else>>\nSam: poor\n<<endif>>\n===\n");

        runner.StartDialogue("Start");
        EngineLoop.RunFrame();

        Assert.Equal(5, gold.value);
        Assert.True(storage.GetValue("$met").AsBool);
        Assert.Equal(new[] { "Sam: rich" }, ui.lines);
    }

    [Fact]
    public void DialogueAchievementIsAwardedOnlyOnItsLine()
    {
        EngineLoop.Reset();
        var lineID = ScriptableObject.CreateInstance<StringVar>();
        var achievement = ScriptableObject.CreateInstance<DialogueAchievement>();
        SetField(achievement, "m_DialogueLineID", lineID);
        SetField(achievement, "m_LineIDs", new List<string> { "barkeep_07" });
        int awarded = 0;
        achievement.Triggered += a => awarded++;
        achievement.OnActivated();

        lineID.value = "barkeep_06";
        Assert.Equal(0, awarded);
        lineID.value = "barkeep_07";
        Assert.Equal(1, awarded);

        achievement.OnDeactivated();
        lineID.value = "barkeep_07";
        Assert.Equal(1, awarded);
    }
}
