using UnityEngine;

// Allows you to set the value of a GenericVar to some other value when the scene loads.
public class GenericVarInit<T, TV, TF, TR> : MonoBehaviour
    where TV : GenericVar<T, TV, TF, TR>
    where TF : GenericFunc<T>
    where TR : GenericRef<T, TV, TF, TR>
{
    public TV target;
    public T with;

    /// <summary>
    /// Runs on every enable, not just on scene load. It goes through the setter, so read-only
    /// targets log an error and stay unchanged.
    /// </summary>
    private void OnEnable()
    {
        target.value = with;
    }
}
