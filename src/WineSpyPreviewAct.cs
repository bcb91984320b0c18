/*
 * Listens for a game event and, when it is raised, sets up a frozen still of the Wine Spy scene.
 * The still shows the player at the end of the pour animation, the wine stream at the bottle mouth
 * with its last skin, the cup at 70% of its filling animation, and the spy window fully peaked
 * through WineSpyAct.RunPreview. The player and cup time scales are set to 0 so their frames hold.
 */
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Plays a preview for the intro to the Wine Spy technique.
/// </summary>
public class WineSpyPreviewAct : MonoBehaviour, IGameEventListener {
    [SerializeField] private GameEvent startPreviewEvent;

    [SerializeField] private WineSpyAct wineSpy;

    [SerializeField] private SkeletonAnimation player;
    [SerializeField] [SpineAnimation(dataField:nameof(player))] private string pourAnim;

    [SerializeField] private SkeletonAnimation wineStream;
    [SpineSkin(dataField: nameof(wineStream))]
    [SerializeField] private string[] wineStreamSkins;

    [SerializeField] private SkeletonAnimation wineCup;
    private Spine.TrackEntry wineCupTrack;
    [SerializeField] [SpineAnimation(dataField: nameof(wineCup))] private string wineCupFillingAnim;
    [SerializeField] [SpineSkin(dataField: nameof(wineCup))] private string wineFillingUpSkin;

    private Spine.AnimationState playerAnim => player.AnimationState;

    public void OnEnable() {
        startPreviewEvent.RegisterListener(this);
    }

    public void OnDisable() {
        startPreviewEvent.UnregisterListener(this);
    }

    public void OnEventRaised(GameEvent raisedEvent) {
        Run();
    }

    /// <summary>
    /// Plays the Wine Spy preview.
    /// </summary>
    public void Run() {
        Camera.main.transform.rotation = Quaternion.identity;
        player.Initialize(false);
        wineCup.Initialize(false);
        wineStream.Initialize(false);

        wineCup.AnimationState.TimeScale = 0f;
        wineCupTrack = wineCup.AnimationState.SetAnimation(0, wineCupFillingAnim, false);

        playerAnim.ClearTrack(0);
        playerAnim.TimeScale = 0f;
        playerAnim.SetAnimation(0, pourAnim, false);
        var trackEntry = playerAnim.GetCurrent(0);
        trackEntry.TrackTime = trackEntry.AnimationEnd;

        // Updating with zero delta applies the poses, so the BottleMouth bone position read below
        // matches the last pour frame.
        player.Update(0f);
        wineCup.Update(0f);
        wineStream.Update(0f);

        wineSpy.RunPreview();

        wineStream.gameObject.SetActive(true);

        wineStream.transform.position = player.Skeleton.FindBone("BottleMouth").GetWorldPosition(player.transform);
        // Uses the last entry of wineStreamSkins, so the array must not be empty.
        wineStream.Skeleton.SetSkin(wineStreamSkins[wineStreamSkins.Length - 1]);

        // The cup's time scale is 0, so it stays at 70% of the fill.
        wineCupTrack.TrackTime = 0.7f * wineCupTrack.AnimationEnd;
        wineCup.Skeleton.SetSkin(wineFillingUpSkin);
    }

}
