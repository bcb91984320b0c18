using System;
using UnityEngine;

#region Var class.

#nullable enable
/// <summary>
/// Exposes difficulty checks on a difficulty setting variable as named functions. It also exposes a
/// hint check that combines the difficulty with a separate bool variable.
/// </summary>
[Serializable]
[CreateAssetMenu(menuName = "Vars / DifficultySetting")]
public class DifficultySettingVar : GenericVar<DifficultySetting, DifficultySettingVar, DifficultySettingFunc, DifficultySettingRef>
{
    #region Function Library
    [ExposedFunction("Settings/Difficulty Is Easy")]
    static bool DifficultyIsEasy(DifficultySettingVar difficulty)
    {
        // Each check compares the variable's current value with one setting, so at most one of the
        // three checks is true at a time.
        return difficulty.value == DifficultySetting.Easy;
    }

    [ExposedFunction("Settings/Difficulty Is Normal")]
    static bool DifficultyIsNormal(DifficultySettingVar difficulty)
    {
        return difficulty.value == DifficultySetting.Normal;
    }

    [ExposedFunction("Settings/Difficulty Is Hard")]
    static bool DifficultyIsHard(DifficultySettingVar difficulty)
    {
        return difficulty.value == DifficultySetting.Hard;
    }

    [ExposedFunction("Settings/Is Hint Shown")]
    static bool IsHintShown(DifficultySettingVar difficulty, BoolVar showHint)
    {
        // Hard difficulty hides hints whatever showHint holds. On any other setting the bool
        // variable decides, so Easy with showHint false shows no hint.
        if (DifficultyIsHard(difficulty))
        {
            return false;
        }

        return showHint.value;
    }
    #endregion
}
#nullable restore
#endregion
