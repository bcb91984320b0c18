// Stand-in for Yarn Spinner's Unity side: DialogueRunner walks a node on a coroutine, handing lines, options and
// commands to its DialogueUIBehaviour and keeping variables in its VariableStorageBehaviour.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Yarn.Unity
{
    public abstract class DialogueUIBehaviour : MonoBehaviour
    {
        public virtual IEnumerator DialogueStarted() { yield break; }
        public abstract IEnumerator RunLine(Line line);
        public abstract IEnumerator RunOptions(Options optionsCollection, OptionChooser optionChooser);
        public abstract IEnumerator RunCommand(Command command);
        public virtual IEnumerator DialogueComplete() { yield break; }
    }

    public abstract class VariableStorageBehaviour : MonoBehaviour
    {
        public abstract void SetValue(string variableName, Value value);
        public abstract Value GetValue(string variableName);
        public abstract void ResetToDefaults();
    }

    public class DialogueRunner : MonoBehaviour
    {
        public VariableStorageBehaviour variableStorage;
        public DialogueUIBehaviour dialogueUI;
        public TextAsset[] sourceText = new TextAsset[0];

        Dialogue m_Dialogue;
        public Dialogue dialogue => m_Dialogue ??= new Dialogue();

        public string currentNodeName { get; private set; }

        bool m_Running;
        /// <summary>True from StartDialogue until the node walk ends or Stop is called.</summary>
        public bool isDialogueRunning => m_Running;
        string m_NextNode;
        readonly List<(string text, string node)> m_Links = new List<(string, string)>();

        /// <summary>Reads the nodes of a dialogue source text (see <see cref="Dialogue"/> for its form).</summary>
        public void AddScript(string text) => dialogue.Load(text);

        protected void Start() { foreach (var t in sourceText) AddScript(t.text); }

        public void StartDialogue(string startNode)
        {
            StopAllCoroutines();
            StartCoroutine(RunDialogue(startNode));
        }

        /// <summary>Ends the dialogue after the step now running; the UI's DialogueComplete still runs.</summary>
        public void Stop() => m_Running = false;

        IEnumerator RunDialogue(string node)
        {
            m_Running = true;
            yield return dialogueUI.DialogueStarted();

            while (node != null && m_Running)
            {
                if (!dialogue.nodes.TryGetValue(node, out var steps))
                {
                    Debug.LogError("No node named " + node);
                    break;
                }
                currentNodeName = node;
                m_NextNode = null;
                m_Links.Clear();

                yield return RunSteps(steps);
                if (!m_Running)
                    break;

                if (m_NextNode == null && m_Links.Count > 0)
                {
                    int chosen = -1;
                    yield return dialogueUI.RunOptions(new Options { options = m_Links.ConvertAll(l => l.text) }, i => chosen = i);
                    if (chosen < 0 || chosen >= m_Links.Count)
                    {
                        Debug.LogError("No option was selected");
                        break;
                    }
                    m_NextNode = m_Links[chosen].node;
                }

                dialogue.visitedNodeCount.TryGetValue(node, out int visits);
                dialogue.visitedNodeCount[node] = visits + 1;
                node = m_NextNode;
            }

            m_Running = false;
            yield return dialogueUI.DialogueComplete();
        }

        IEnumerator RunSteps(List<Dialogue.Step> steps)
        {
            foreach (var step in steps)
            {
                if (!m_Running || m_NextNode != null)
                    yield break;

                switch (step.kind)
                {
                    case 'L':
                        yield return dialogueUI.RunLine(new Line { text = step.text });
                        break;
                    case 'C':
                        // Every command goes to the UI in this stub; Yarn Spinner's runner first
                        // tries command handlers registered with it or marked on scene objects,
                        // and passes only the others to the UI.
                        yield return dialogueUI.RunCommand(new Command { text = step.text });
                        break;
                    case '=':
                        variableStorage.SetValue(step.target, Evaluate(step.text));
                        break;
                    case 'J':
                        m_NextNode = step.target;
                        break;
                    case 'O':
                        m_Links.Add((step.text, step.target));
                        break;
                    case '?':
                        foreach (var (cond, body) in step.branches)
                        {
                            if (cond == null || Evaluate(cond).AsBool)
                            {
                                yield return RunSteps(body);
                                break;
                            }
                        }
                        break;
                    case '>':
                        int chosen = -1;
                        yield return dialogueUI.RunOptions(new Options { options = step.branches.ConvertAll(b => b.text) }, i => chosen = i);
                        if (chosen < 0 || chosen >= step.branches.Count)
                        {
                            Debug.LogError("No option was selected");
                            m_Running = false;
                            yield break;
                        }
                        yield return RunSteps(step.branches[chosen].body);
                        break;
                }
            }
        }

        Value Evaluate(string expression) => Dialogue.Evaluate(expression, variableStorage.GetValue);
    }
}
