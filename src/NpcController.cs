/*
 * Spawns background NPCs that cross the scene between two x limits and keeps their objects in a
 * pool for reuse. Each spawn takes a free sort-order slot from a layer, which sets the NPC's
 * height, scale and draw order. It also picks a persona for the skin and animation and starts the
 * NPC at one edge, facing the other. Update removes NPCs that have reached the far edge and
 * returns them to the pool, freeing their layer slot and skin. It then spawns another NPC when the
 * randomly delayed timer expires. OnValidate checks the layer, count and persona settings.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

public class NpcController : Tintable
{
    /// <summary>
    /// Pairs a skin with the animation that loops on it. anim defaults to the common walk.
    /// </summary>
    [System.Serializable]
    private class Persona
    {
        private const string DEFAULT_ANIMATION = "Common/Walk";

        [SpineSkin(dataField = nameof(characterData))]
        public string skin;

        [SpineAnimation(dataField = nameof(characterData))]
        public string anim = DEFAULT_ANIMATION;
    }

    /// <summary>
    /// A horizontal lane of NPCs. count tracks how many active NPCs hold one of its sort orders,
    /// and IsFull blocks new spawns once every order is taken.
    /// </summary>
    [System.Serializable]
    private class Layer
    {
        [Tooltip("Only one character per sort order value in the range at a time.")]
        [FloatRange.Options(-100, 100, 1f)]
        public FloatRange sortOrderRange;
        public float scale;
        public float y;
        private int offset;
        private int count;
        /// <summary>
        /// Cycles offset through 0 to Size-1, starting from 1. With min -10 and Size 3, successive
        /// calls return -9, -8, -10, -9. Clear resets count but not offset.
        /// </summary>
        public int GetNextSortOrder()
        {
            count++;
            offset = (offset + 1) % Size;
            return (int)sortOrderRange.min + offset;
        }
        public void Clear()
        {
            count = 0;
        }
        public void ReduceCount() => count--;
        public bool IsFull => count >= Size;
        public int Size => (int)sortOrderRange.size;
    }

    #region FIELDS

    private readonly HashSet<string> usedSkins = new HashSet<string>();
    private readonly List<SkeletonAnimation> availableNpcs = new List<SkeletonAnimation>();
    private readonly List<SkeletonAnimation> activeNpcs = new List<SkeletonAnimation>();
    [InspectorText("While there are entries in 'Skins Old', they will be used in place of 'Personas' using the 'Common/Walk' animation. Please let Alex know when there are no instances of Skins Old in use anymore.", InspectorText.MessageType.Warning)]
    [SerializeField]
    private SkeletonDataAsset characterData;
    [SerializeField]
    private GameObject npcPrefab;
    [FormerlySerializedAs("skins")]
    [SerializeField, SpineSkin(dataField = nameof(characterData))]
    private string[] skinsOld;
    [SerializeField]
    private Persona[] personas;
    [SerializeField]
    private Layer[] layers;
    [SerializeField, FloatRange.Options(-50, 50, -1f)]
    private FloatRange sceneExtents;
    [SerializeField]
    private int maxCount;
    [Tooltip("Likelihood of each potential NPC out of maxCount to spawn somewhere at scene start.")]
    [SerializeField, Range(0, 1)]
    private float prePopulationFactor;
    [SerializeField, FloatRange.Options(0, 60, -1f)]
    private FloatRange spawnDelayRange;
    [FormerlySerializedAs("preventDuplicateSkins")]
    [SerializeField]
    private bool preventDuplicatePersonas;
    private int poolCount;
    private float nextSpawnTime;
    private List<int> m_layerIndices;
    /// <summary>
    /// Built once in layer order, then passed through Util.FSShuffle on every read, before
    /// ActivateNpc walks it.
    /// </summary>
    private List<int> layerIndices
    {
        get
        {
            if (m_layerIndices == null)
            {
                m_layerIndices = new List<int>();
                for (int i = 0; i < layers.Length; i++)
                {
                    m_layerIndices.Add(i);
                }
            }
            Util.FSShuffle(m_layerIndices);
            return m_layerIndices;
        }
    }
    private List<int> m_personaIndices;
    /// <summary>
    /// Built lazily in the same way as layerIndices, and also passed through Util.FSShuffle on each
    /// read.
    /// </summary>
    private List<int> PersonaIndices
    {
        get
        {
            if (m_personaIndices == null)
            {
                m_personaIndices = new List<int>();
                for (int i = 0; i < personas.Length; i++)
                {
                    m_personaIndices.Add(i);
                }
            }
            Util.FSShuffle(m_personaIndices);
            return m_personaIndices;
        }
    }

    /// <summary>
    /// The sorting layer ID given to newly instantiated NPCs. 0 leaves the prefab's own layer.
    /// OnValidate sets it from the container's name.
    /// </summary>
    public int sortingLayer;

    #endregion
    ///########################################################################

    #region UNITY

    private void Awake()
    {
        // Runs before any spawn so that personas already holds the converted skins.
        UseSkinsOldIfPresent();
        foreach (Layer layer in layers)
        {
            layer.Clear();
        }
        nextSpawnTime = Time.time + spawnDelayRange.Random();
        for (int i = 0; i < maxCount; i++)
        {
            // Each of the maxCount tries spawns with probability prePopulationFactor, so a value
            // of 0.3 spawns about 30% of them. A null result means the pool or the layers are
            // full, so the remaining tries are skipped.
            if (Random.value > prePopulationFactor) continue;
            SkeletonAnimation npc = ActivateNpc();
            if (npc == null) return;
            // NPCs created at start are placed at a random x within the extents rather than at an
            // edge.
            npc.transform.position = npc.transform.position.NewX(sceneExtents.Random());
        }
    }

    private void UseSkinsOldIfPresent()
    {
        if (skinsOld.Length == 0) return;
        this.personas = new Persona[skinsOld.Length];
        for (int i = 0; i < personas.Length; i++)
        {
            personas[i] = new Persona();
            personas[i].skin = skinsOld[i];
        }
    }

    private void Update()
    {
        RemoveCompletedNpcs();
        if (nextSpawnTime < Time.time)
        {
            // Adding to the previous spawn time, not to Time.time, keeps lateness in frames from
            // shifting the schedule. After a long stall, one NPC spawns per frame until the
            // schedule catches up.
            nextSpawnTime += spawnDelayRange.Random();
            ActivateNpc();
        }
    }

    private SkeletonAnimation ActivateNpc()
    {
        // Fails here only when nothing is pooled and maxCount objects already exist.
        if (availableNpcs.Count == 0 && poolCount >= maxCount) return null;
        
        //find layer
        Layer layer = null;
        foreach(int index in layerIndices)
        {
            Layer candidate = layers[index];
            if (!candidate.IsFull)
            {
                layer = candidate;
                break;
            }
        }
        // Reached when every layer is full, because free sort slots and pool size are counted
        // separately.
        if(layer == null)
        {
            Debug.LogError("Failed to find layer with capacity for new background npc");
            return null;
        }

        //add npc
        SkeletonAnimation newNpc;
        if (availableNpcs.Count > 0)
        {
            //use exisiting pooled one
            SkeletonAnimation existing = availableNpcs[availableNpcs.Count - 1];
            availableNpcs.RemoveAt(availableNpcs.Count - 1);
            newNpc = existing;
        }
        else
        {
            poolCount++;
            // Parented to this controller. poolCount counts every instantiated NPC, whether active
            // or pooled.
            GameObject spawned = Instantiate(npcPrefab, transform);
            newNpc = spawned.GetComponent<SkeletonAnimation>();
            if (sortingLayer != 0)
            {
                newNpc.GetComponent<MeshRenderer>().sortingLayerID = sortingLayer;
            }
        }
        
        //activate and cache
        newNpc.gameObject.SetActive(true);
        activeNpcs.Add(newNpc);

        //randomize
        int i = GetPersonaIndex();
        newNpc.Skeleton.SetSkin(this.personas[i].skin);
        newNpc.Skeleton.SetSlotsToSetupPose();
        newNpc.AnimationState.SetAnimation(0, this.personas[i].anim, true);

        //position
        Transform t = newNpc.transform;
        // The 0.25 base factor is multiplied by the layer's scale, so a layer scale of 2 gives
        // 0.5.
        t.localScale = 0.25f * layer.scale * Vector3.one;
        newNpc.GetComponent<MeshRenderer>().sortingOrder = layer.GetNextSortOrder();
        // ScaleX 1 starts at the left extent and is removed at the right one, and ScaleX -1 does
        // the reverse. This matches the checks in RemoveCompletedNpcs.
        if (Random.value > .5f)
        {
            newNpc.Skeleton.ScaleX = 1f;
            t.position = t.position.NewX(sceneExtents.min).NewY(layer.y);
        }
        else
        {
            newNpc.Skeleton.ScaleX = -1f;
            t.position = t.position.NewX(sceneExtents.max).NewY(layer.y);
        }
        return newNpc;
    }

    private int GetPersonaIndex()
    {
        if (!preventDuplicatePersonas) return Util.RandInt(0, personas.Length);
        foreach(int index in PersonaIndices)
        {
            string skin = personas[index].skin;
            // Uniqueness is judged by skin name, so two personas that share a skin count as one.
            if (usedSkins.Contains(skin)) continue;
            usedSkins.Add(skin);
            return index;
        }
        // When every skin is in use, persona 0 is returned, and it may repeat one already shown.
        return 0;
    }

    private

void RemoveCompletedNpcs()
    {
        void RemoveNpcAtIndex(int index)
        {
            SkeletonAnimation npc = activeNpcs[index];
            activeNpcs.RemoveAt(index);
            availableNpcs.Add(npc);
            if (preventDuplicatePersonas) usedSkins.Remove(npc.Skeleton.Skin.Name);
            
            npc.gameObject.SetActive(false);
            foreach (Layer layer in layers)
            {
                // GetNextSortOrder returns whole numbers from min to min+Size-1. Adding .5 tests
                // the middle of the slot, so an order on a shared boundary matches the range that
                // starts there. For example, order -8 tests -7.5.
                if (layer.sortOrderRange.Contains(npc.GetComponent<MeshRenderer>().sortingOrder + .5f))
                {
                    layer.ReduceCount();
                    break;
                }
            }
        }
        
        // Walks backward so that RemoveAt inside the loop does not shift entries that have not
        // been visited yet.
        for (int i = activeNpcs.Count - 1; i >= 0; i--)
        {
            SkeletonAnimation npc = activeNpcs[i];
            if (npc.Skeleton.ScaleX > 0 && npc.transform.position.x >= sceneExtents.max)
            {
                RemoveNpcAtIndex(i);
            }
            else if (npc.Skeleton.ScaleX < 0 && npc.transform.position.x <= sceneExtents.min)
            {
                RemoveNpcAtIndex(i);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Color c = Gizmos.color;
        Gizmos.color = new Color(1f, .95f, 0.3f);
        Vector3 p = transform.position;
        // Draws the two extents as yellow vertical lines, 40 units tall, around the controller's
        // y.
        Gizmos.DrawLine(new Vector2(sceneExtents.min, p.y - 20), new Vector2(sceneExtents.min, p.y + 20));
        Gizmos.DrawLine(new Vector2(sceneExtents.max, p.y - 20), new Vector2(sceneExtents.max, p.y + 20));
        Gizmos.color = new Color(1, 0, 1);
        foreach (Layer layer in layers)
        {
            Gizmos.DrawLine(new Vector2(sceneExtents.min, layer.y), new Vector2(sceneExtents.max, layer.y));
            // Each following layer's line is drawn an eighth closer to black.
            Gizmos.color = Color.Lerp(Gizmos.color, Color.black, .125f);
        }
        Gizmos.color = c;
    }

    private void OnValidate()
    {
        Transform container = Util.FindContainer(transform);
        if (container != null)
        {
            sortingLayer = SortingLayer.NameToID(container.name);
        }
        else
        {
            sortingLayer = 0;
            Debug.LogError("No container found for NPC controller, defaulting to background", gameObject);
        }
        // Clears the cached layer order so that a changed layer count is picked up on the next
        // read.
        m_layerIndices = null;
        int allSortSlots = 0;
        foreach (Layer layer in layers)
        {
            allSortSlots += layer.Size;
        }
        if (allSortSlots < maxCount)
        {
            Debug.LogError($"Not enough sort orders slots across layers ({allSortSlots}) for maxCount of {maxCount}");
            // Every active NPC needs its own sort slot, so maxCount is capped at the total slots
            // across all layers. For example, layer sizes 3 and 4 cap it at 7.
            maxCount = allSortSlots;
        }

        if (skinsOld.Length == 0)
        {
            if(preventDuplicatePersonas && personas.Length < maxCount)
            {
                Debug.LogError($"Not enough personas ({personas.Length}) for maxCount of {maxCount} while preventing duplicates");
            }
        }
        else
        {
            if(preventDuplicatePersonas && skinsOld.Length < maxCount)
            {
                Debug.LogError($"Not enough skins ({skinsOld.Length}) for maxCount of {maxCount} while preventing duplicates. (Using 'Skins Old' rather than 'Personas', see note in inspector.");
            }
        }

        for(int i = 0; i < layers.Length; i++)
        {
            for(int j = 0; j < layers.Length; j++)
            {
                if(i != j)
                {
                    FloatRange rangeA = layers[i].sortOrderRange;
                    FloatRange rangeB = layers[j].sortOrderRange;
                    // Strict comparisons treat ranges that only touch at an end as not
                    // overlapping. Each pair is checked in both orders, and break leaves only the
                    // inner loop.
                    if (rangeA.max > rangeB.min && rangeA.min < rangeB.max)
                    {
                        Debug.LogError($"Layer's sort ranges should not overlap!");
                        break;
                    }
                }
            }
        }
    }

    #endregion
    ///########################################################################
    #region METHODS
    public override void SetColour(Color colour, float smoothingFactor)
    {
        foreach(SkeletonAnimation a in activeNpcs)
        {
            // Each call moves every active NPC's colour by smoothingFactor of the remaining gap,
            // so 0.1 closes 10% each time. Pooled NPCs keep their last colour.
            a.Skeleton.SetColor(Color.Lerp(a.Skeleton.GetColor(), colour, smoothingFactor));
        }
    }
    #endregion
}
