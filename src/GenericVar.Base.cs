/*
 * Non-generic base for variable assets. It derives from GameEvent so that listeners can be raised
 * when a value changes. It holds the inspector flags that the generic subclass reads: reset to
 * default, log on set, fire event on change, read-only and use override value. It declares the
 * save, load and reset contract and the IsDirty flag. The lifecycle callbacks do nothing unless
 * logLifecycleEvents is on, and Validate checks how the asset is configured.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class GenericVar : GameEvent, IValidatable
{
    public VarAssetType varAssetType;
    [Space]
    [SerializeField] private bool logLifecycleEvents;
    [SerializeField] protected bool resetToDeafault = true;
    [SerializeField] protected bool logOnSet;
    [SerializeField] protected bool fireEventOnChange = true;
    [Space]
    [SerializeField] protected bool readOnly;
    [Space]
    [SerializeField] protected bool useOverrideValue;

    /// <summary>
    /// In GenericVar&lt;...&gt; this reads and writes _value directly, skipping the override, the
    /// read-only check, logging and the change event.
    /// </summary>
    public abstract object _directValueAccess { get; set; }

    public abstract void Save();
    public abstract void Load(Action<string, bool> onLoadComplete);
    public abstract void OnLoadComplete(string saveData);
    public abstract bool IsDefault { get; }
    /// <summary>
    /// The generic subclass sets this on every accepted write; Reset and a reset to default clear
    /// it.
    /// </summary>
    public bool IsDirty { get; protected set; }

    public abstract void ResetValue();

    void Awake()
    {
        if (logLifecycleEvents)
        {
            Debug.Log($"Lifecycle Event Awake called for GenericVar '{name}'", this);
        }
    }

    void OnDestroy()
    {
        if (logLifecycleEvents)
        {
            Debug.Log($"Lifecycle Event OnDestroy called for GenericVar '{name}'", this);
        }
    }

    void OnEnable()
    {
        if (logLifecycleEvents)
        {
            Debug.Log($"Lifecycle Event OnEnable called for GenericVar '{name}'", this);
        }
    }

    void OnDisable()
    {
        if (logLifecycleEvents)
        {
            Debug.Log($"Lifecycle Event OnDisable called for GenericVar '{name}'", this);
        }
    }

    public override void Reset()
    {
        // GameEvent's own reset runs first, then the dirty flag is cleared.
        base.Reset();
        IsDirty = false;
    }

    protected bool FireEventOnChange => fireEventOnChange;

    public bool IsResetToDefault => resetToDeafault;
    public bool IsReadOnly => readOnly;

    public bool UseOverrideValue => useOverrideValue;

    /// <summary>
    /// Returns false for a missing type or for an override without read-only. A missing name only
    /// logs a warning and does not fail on its own.
    /// </summary>
    public bool Validate()
    {
        if (string.IsNullOrEmpty(name))
        {
            Debug.LogWarning($"Validate being called on GenericVar with no name?", this);
        }

        if (varAssetType == null)
        {
            Debug.LogError($"Var asset '{name}' has no type specified. Each var asset must have type specified so it can be properly maintained. See Variables google doc for more descriptions of each type.", this);
            return false;
        }

        if (UseOverrideValue && !IsReadOnly)
        {
            Debug.LogError($"Var asset '{name}' set to Use Override Value but not set to Read Only. This is only permitted for debug purposes. In builds, assets that Use Override Value must be Read Only.This will not be auto-fixed!", this);
            return false;
        }
        
        return true;
    }

}
