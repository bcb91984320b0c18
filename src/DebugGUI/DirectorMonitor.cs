/*
 * Lists each running director sequence with its current direction, followed by every transition
 * from that direction with its condition and target. It shows an error line when no controller
 * instance exists.
 */
using DirectorSystem;

namespace DebugGUI
{
    public class DirectorMonitor : BaseMonitor
    {
        public override string Title => "Director";

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);
            if (DirectorController.Instance != null)
            {
                foreach (var sequence in DirectorController.Instance.RunningSequences)
                {
                    var seqName = Highlight(sequence.name);
                    // A sequence with no current direction shows "[None]".
                    var dirName = sequence.CurrentDirection.Ref()?.name ?? "[None]";
                    LabelRow($"{seqName}: {dirName}");

                    var trans = sequence.CurrentDirection.Ref()?.Transitions;
                    if (trans != null)
                    {
                        foreach (var tran in trans)
                        {
                            var or = tran.condition;

                            string value = string.Empty;
                            // The condition's mode picks which field is shown; any other mode
                            // leaves the value empty.
                            switch (or._mode)
                            {
                                case RefMode.Constant:
                                    value = $"Constant: {or._constant}";
                                    break;
                                case RefMode.Variable:
                                    value = $"Variable: {or._var.name} | {or._var._directValueAccess}";
                                    break;
                                case RefMode.Function:
                                    value = "Function: " + or._func.name;
                                    break;
                            }
                            // The target name is blank when the transition's target resolves to
                            // null.
                            LabelRow($"{tran.name}: {value} => {tran.to.Ref()?.name}");
                        }
                    }
                }
            }
            else
            {
                LabelRow(Error("No director controller"));
            }
        }
    }
}
