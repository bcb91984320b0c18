/*
 * A reference to a DirectorSystem.Sequence, with an exposed equality function that compares the
 * two resolved values, treating a null reference as a null value.
 */
using System;
[Serializable]
public class SequenceRef : GenericRef<DirectorSystem.Sequence, SequenceVar, SequenceFunc, SequenceRef>
{
	[ExposedFunction("Equality/Sequence")]
	private static bool IsEqualTo(SequenceRef a, SequenceRef b) { return a?.value == b?.value; }
}
