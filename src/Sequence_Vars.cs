using UnityEngine;
using System;
using DirectorSystem;

[CreateAssetMenu(menuName = "Vars / Sequence")]
[Serializable]
public partial class SequenceVar : GenericVar<Sequence, SequenceVar, SequenceFunc, SequenceRef> { }
[Serializable] public partial class SequenceFunc : GenericFunc<Sequence> { }
