/*
 * A typed variable asset that holds _value, a default and an optional override reference. Reads go
 * through value, which returns the override reference's result while UseOverrideValue is set.
 * Writes are refused on read-only vars; otherwise they mark the var dirty, may log and raise the
 * event. Save and Load persist the value through SaveSystem under ValueKey, using GenericRef's
 * string helpers. Subclasses override these methods for types that the helpers cannot round-trip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GenericVar<T, TV, TF, TR> : GenericVar
    where TV : GenericVar<T, TV, TF, TR>
    where TF : GenericFunc<T>
    where TR : GenericRef<T, TV, TF, TR>
{
    [SerializeField] protected T _value;
    [Space]
    [SerializeField] private T defaultValue;
    [Space]
    [SerializeField] private TR overrideValue;

    /// <summary>
    /// Re-entrancy guard: if the override reference resolves back to this same var, the nested read
    /// returns _value instead of recursing without end.
    /// </summary>
    private bool m_readingValue;
    public virtual T value
    {
        get
        {
            T value;

            if (UseOverrideValue)
            {
                if (m_readingValue)
                {
                    value = _value;
                }
                else
                {
                    m_readingValue = true;
                    value = overrideValue.value;
                    m_readingValue = false;
                }
            }
            else
            {
                value = _value;
            }

            return value;
        }
        set
        {
            if (readOnly)
            {
                Debug.LogError($"Attempting to modify read only Var: {name}.");
                return;
            }

            _value = value;
            IsDirty = true;
            if (logOnSet)
            {
                Debug.Log($"Var {name} being set to {value}");
            }

            if (FireEventOnChange)
            {
                Raise();
            }
        }
    }

    public static implicit operator T(GenericVar<T, TV, TF, TR> var) => var.value;

    public override object _directValueAccess
    {
        // Direct access to _value with no override, no read-only check, no log and no event,
        // although IsDirty is still set on write.
        get => _value;
        set
        {
            _value = (T)value;
            IsDirty = true;
        }
    }

    /// <summary>
    /// For example, "Player Gold" gives "var.player_gold". Names that differ only in letter case,
    /// or in a space versus an underscore, share one key.
    /// </summary>
    public string ValueKey => "var." + name.ToLowerInvariant().Replace(' ', '_');

    public override void Save()
    {
        string valueString = GenericRef.SerializeConstantValue(_value);
        SaveSystem.WriteString(ValueKey, valueString);
    }

    public override void Load(Action<string, bool> onLoadComplete)
    {
        // Reading is handed to SaveSystem together with the caller's callback; turning the stored
        // string into a value is the separate OnLoadComplete step.
        SaveSystem.Read(ValueKey, onLoadComplete);
    }

    public override void OnLoadComplete(string saveData)
    {
        T value = (T)GenericRef.DeserializeConstantValue(saveData, typeof(T));
        // Assigning through value means a read-only var logs an error and keeps its value, and an
        // accepted load marks the var dirty and may raise the event.
        this.value = value;
    }
    public override void Reset()
    {
        base.Reset();
        ResetValue();
    }

    /// <summary>
    /// Read-only vars keep their value. For reference types the default object itself becomes
    /// _value, so later changes made through _value also change defaultValue.
    /// </summary>
    public override void ResetValue()
    {
        if(readOnly) { return; }
        if (resetToDeafault)
        {
            _value = defaultValue;
            IsDirty = false;
        }
    }

    /// <summary>
    /// Uses EqualityComparer&lt;T&gt;.Default, which compares by reference for classes that do not
    /// override Equals.
    /// </summary>
    public override bool IsDefault => EqualityComparer<T>.Default.Equals(_value, defaultValue);

    protected T DefaultValue => defaultValue;
    
    private bool IsGlobalState => varAssetType == VarAssetTypeManager.instance.GlobalState;
    private bool IsSceneState => varAssetType == VarAssetTypeManager.instance.SceneState;
}
