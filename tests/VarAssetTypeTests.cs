/*
 * Tests the manager's new-game reset: vars in its GlobalState and SceneState sets go to zero and
 * are left clean, a var in another set keeps its value, the manager becomes the instance, and
 * afterReset fires for each reset set in order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class VarAssetTypeTests
{
    // A var asset as the editor files it: named, with its type, and listed in that type's set.
    static IntVar Var(string name, VarAssetType type, int value)
    {
        var v = ScriptableObject.CreateInstance<IntVar>();
        v.name = name;
        v.varAssetType = type;
        type.vars.Add(v);
        v.value = value;
        return v;
    }

    [Fact]
    public void ANewGameResetsTheGlobalAndSceneVarsButNoOtherSetAndTellsListeners()
    {
        EngineLoop.Reset();
        var manager = ScriptableObject.CreateInstance<VarAssetTypeManager>();
        manager.GlobalState = ScriptableObject.CreateInstance<VarAssetType>();
        manager.SceneState = ScriptableObject.CreateInstance<VarAssetType>();
        var preferences = ScriptableObject.CreateInstance<VarAssetType>();
        var money = Var("money", manager.GlobalState, 50);
        var round = Var("round", manager.SceneState, 3);
        var volume = Var("volume", preferences, 7);
        var resets = new List<VarAssetType>();
        // The method-group delegate compares equal to the one removed in finally, so the static
        // event is cleared even if the reset throws.
        VarAssetType.afterReset += resets.Add;
        try
        {
            manager.NewGameReset();
        }
        finally
        {
            VarAssetType.afterReset -= resets.Add;
        }

        Assert.Same(manager, VarAssetTypeManager.instance);
        Assert.Equal(0, money.value);
        Assert.Equal(0, round.value);
        Assert.False(money.IsDirty);
        // preferences is not held by the manager, so volume keeps 7.
        Assert.Equal(7, volume.value);
        Assert.Equal(new[] { manager.GlobalState, manager.SceneState }, resets);
    }
}
