/*
 * Plays a wine-pouring preview when startPreviewEvent is raised. Run resets the player, stream and
 * cup skeletons and starts the Preview coroutine, which waits on the technique phase controller
 * and then drives everything each frame from a damped lean value. The player and cup animations
 * are frozen at a time scale of zero: lean sets the pour animation's track time, and the
 * accumulated wineAmount sets the cup's. A curve maps lean to a pour rate, which turns the pouring
 * sounds on and off and picks a stream skin. Once lean eases back below stopLeanThreshold, the
 * player goes idle and the "pouring" phase is reported.
 */
using System.Collections;
using Fentafen.Audio;
using Spine;
using Spine.Unity;
using UnityEngine;

public class AutoWinePourAct : MonoBehaviour, IGameEventListener
{
    [SerializeField] private TechniquePhaseController techPhaseController;
    [SerializeField] private GameEvent startPreviewEvent;
    
    [SerializeField] private SkeletonAnimation player;
    [SerializeField, SpineAnimation(dataField = nameof(player))] private string pourAnim;
    [SerializeField, SpineAnimation(dataField = nameof(player))] private string idleAnim;

    [SerializeField] private FloatVar leanAmount;
    private float targetLeanAmount;
    
    [SerializeField, BigCurveBox(3)] private AnimationCurve winePourRateCurve;
    [SerializeField] private float baseWinePourSpeed;
    
    [Tooltip("Higher values cause raw input to be adopted more quickly."), SerializeField, Range(0f, 5f)]
    private float smoothingRate;

    [SerializeField, Range(0f, 1f)] private float wineAmount;
    
    [SerializeField] private SkeletonAnimation wineStream;
    [SerializeField, SpineSkin(dataField = nameof(wineStream))] private string[] wineStreamSkins;
    
    [SerializeField] private SkeletonAnimation wineCup;
    private TrackEntry wineCupTrack;
    [SerializeField, SpineAnimation(dataField = nameof(wineCup))] private string wineCupFillingAnim;
    [SerializeField, SpineSkin(dataField = nameof(wineCup))] private string wineFillingUpSkin;
    [SerializeField, SpineSkin(dataField = nameof(wineCup))] private string wineStopSkin;

    private bool isPouring;
    [SerializeField] private SoundEffect sfxStart;
    [SerializeField] private SoundEffect sfxEnd;
    [SerializeField] private PlaySfxWhileEnabled winePourLoopPlayer;
    
    [SerializeField] private float fillingDuration;
    [SerializeField, Range(0f, 1f)] private float stopLeanThreshold;
    
    private Spine.AnimationState playerAnim => player.AnimationState;
    private Skin m_playerSkin;

    public void OnEnable()
    {
        startPreviewEvent.RegisterListener(this);
    }
    
    public void OnDisable()
    {
        startPreviewEvent.UnregisterListener(this, false);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        Run();
    }
    
    public void Run()
    {
        Camera.main.transform.rotation = Quaternion.identity;
        
        leanAmount.value = 0f;
        targetLeanAmount = 0f;
        
        player.Initialize(false);
        wineCup.Initialize(false);
        wineStream.Initialize(false);

        // The skin is set before SetSlotsToSetupPose so that the slots pick up the new skin's
        // attachments.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", player.Skeleton);
        player.Skeleton.SetSkin(m_playerSkin);
        player.Skeleton.SetSlotsToSetupPose();
        player.Skeleton.UpdateCache();
        playerAnim.Apply(player.Skeleton);
        
        // A time scale of zero stops the cup track from advancing on its own, so Preview can set
        // its TrackTime directly.
        wineCup.AnimationState.TimeScale = 0f;
        wineCupTrack = wineCup.AnimationState.SetAnimation(0, wineCupFillingAnim, false);
        wineAmount = 0;
        
        playerAnim.ClearTrack(0);
        playerAnim.TimeScale = 0f;
        playerAnim.SetAnimation(0, pourAnim, false);

        // Updating with a zero delta poses all three skeletons at their first frame without
        // advancing time.
        player.Update(0f);
        wineCup.Update(0f);
        wineStream.Update(0f);

        StartCoroutine(Preview());
    }

    private IEnumerator Preview()
    {
        // CompletedPhase returns the controller itself, whose MoveNext keeps this coroutine
        // waiting while the completed phase matches the current barrier.
        yield return techPhaseController.CompletedPhase("start");
        
        yield return new WaitForSeconds(0.5f);
        
        var startTime = Time.time;
        while (true)
        {
            // This is true only during the first fillingDuration seconds, which pushes lean toward
            // 1; after that, lean is pushed toward 0.
            var fillingFinished = Time.time - startTime < fillingDuration;
            // Only on the first frame past the window does the target still hold 1 from the
            // previous frame, so "when" is reported once. The result is not yielded, so the loop
            // does not wait here.
            if(targetLeanAmount > 0f && !fillingFinished) 
                techPhaseController.CompletedPhase("when");
            targetLeanAmount = fillingFinished ? 1f : 0f;
            leanAmount.value = Mathf.Clamp01(Util.DampenTo(leanAmount, targetLeanAmount, smoothingRate));

            // The loop ends only after the window, once lean has eased back under
            // stopLeanThreshold.
            if (!fillingFinished && leanAmount < stopLeanThreshold)
                break;
            
            var track = playerAnim.GetCurrent(0);
            // Lean maps linearly onto the pour animation, so a lean of 0.5 shows the animation's
            // midpoint.
            track.TrackTime = leanAmount * track.AnimationEnd;

            var pourRate = winePourRateCurve.Evaluate(leanAmount);

            // The sounds and the loop player change only when the rate crosses zero, not on every
            // frame.
            if (!isPouring && pourRate > 0f)
            {
                isPouring = true;
                sfxStart.Play();
                winePourLoopPlayer.enabled = true;
            }
            else if (isPouring && pourRate <= 0f)
            {
                isPouring = false;
                sfxEnd.Play();
                winePourLoopPlayer.enabled = false;
            }
            
            // With 4 skins, a rate of 0.3 gives ceil(1.2) - 1 = 1, and a rate of 0 gives -1, which
            // hides the stream. The index stays inside the array only for rates up to 1.
            var streamSkinIndex = Mathf.CeilToInt(pourRate * wineStreamSkins.Length) - 1;
            var streamVisible = streamSkinIndex != -1;
            wineStream.gameObject.SetActive(streamVisible);
            if (streamVisible)
            {
                wineStream.transform.position = player.Skeleton.FindBone("BottleMouth").GetWorldPosition(player.transform);
                wineStream.Skeleton.SetSkin(wineStreamSkins[streamSkinIndex]);
            }

            // wineAmount grows by rate × speed per second and is read as a fraction of the cup's
            // fill animation.
            wineAmount += pourRate * baseWinePourSpeed * Time.deltaTime;
            wineCupTrack.TrackTime = wineAmount * wineCupTrack.AnimationEnd;
            
            // The cup shows the filling skin only from the third stream skin upward.
            wineCup.Skeleton.SetSkin(streamSkinIndex >= 2 ? wineFillingUpSkin : wineStopSkin);
            
            yield return null;
        }

        // Normal playback is restored for the looping idle before the coroutine waits on the
        // "pouring" phase.
        playerAnim.SetAnimation(0, idleAnim, true);
        playerAnim.TimeScale = 1f;

        yield return techPhaseController.CompletedPhase("pouring");
    }
}
