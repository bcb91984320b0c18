/*
 * Function and reference wrappers for DifficultySetting; IsEqualTo compares the held settings and
 * treats a null ref as a null value.
 */
using UnityEngine;
using System;
[Serializable] public partial class DifficultySettingFunc : GenericFunc<DifficultySetting> { }
[Serializable] public partial class DifficultySettingRef : GenericRef<DifficultySetting, DifficultySettingVar, DifficultySettingFunc, DifficultySettingRef>
{
	[ExposedFunction("Equality/DifficultySetting")] static bool IsEqualTo(DifficultySettingRef a, DifficultySettingRef b) => a?.value == b?.value;
}
