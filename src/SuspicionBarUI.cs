/*
 * Drives a suspicion bar every frame from three shared float references: the current value fills
 * the main bar, value plus preview fills the preview bar, and the span between value and target is
 * drawn as a band. The current value picks a segment from the configured list, whose colour tints
 * the bar and portrait border and whose mood, shifted by the preview size, picks the portrait
 * sprite. Entering a different segment punches the portrait, toggles the shaking negative emotes
 * and starts or stops a looping heart sound. The cached colour, mood and segment are reset on
 * enable so the next frame applies them afresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fentafen.Audio;

/// <summary>
/// A visual element which represents the current level of previous and projected suspicion.
/// </summary>
public class SuspicionBarUI : MonoBehaviour
{
	private enum Moods
	{
		None = -1,
		Positive = 0,
		Neutral = 1,
		Negative = 2
	}

	[Serializable]
	private struct PunchInfo
	{
		public Vector3 m_Scale;
		public float m_Duration;
		public int m_Vibrato;
		public float m_Elasticity;
	}

	[Serializable]
	private struct SegmentInfo
	{
		public Moods m_Mood;
		public Color m_Colour;
	}

	[Header("Portrait")]
	[SerializeField]
	private TalkerRef m_Talker;
	[SerializeField]
	private Image m_Portrait;
	[SerializeField]
	private Image m_PortraitBorder;
	[SerializeField]
	private RectTransform m_PortraitContainer;

	[Header("Settings")]
	[SerializeField]
	[FloatRef.Range]
	private FloatRef m_SuspicionValue;
	[SerializeField]
	[FloatRef.Range]
	private FloatRef m_SuspicionPreview;
	[SerializeField]
	[FloatRef.Range]
	private FloatRef m_SuspicionTarget;

	[SerializeField]
	private List<SegmentInfo> m_Segments;

	[Header("Bar")]
	[SerializeField]
	private Image m_PreviewFillBar;
	[SerializeField]
	private Image m_SuspicionFillBar;
	[SerializeField]
	private RectTransform m_TargetFillBar;

	[Header("Animation")]
	[SerializeField]
	private PunchInfo m_PortraitPunch;

	[SerializeField]
	private List<GameObject> m_NegativeEmotes;

	[Header("Audio")]
	[SerializeField]
	private SoundEffect m_HeartSfx;

	/// <summary>
	/// Null until the first colour is applied after enable, which makes SetColour snap the colour
	/// instead of tweening it.
	/// </summary>
	private Color? m_CurrentColour = null;
	private Moods m_CurrentMood = Moods.None;
	private int m_CurrentSegmentID = -1;
	/// <summary>
	/// Zero means no heart sound is playing; a non-zero value is the handle later passed to Stop.
	/// </summary>
	private int m_HeartVoiceID = 0;

	// Maximum suspicion -- used to prevent the bar popping back down immediately.
	private float m_MaxSuspicion;
	private float m_MaxSuspicionTime;

	protected void Start()
	{
		foreach (GameObject emote in m_NegativeEmotes)
		{
			if (emote != null)
			{
				// Each emote gets an endless shake lasting a random 1 to 2 seconds with a strength
				// of 3 to 4; SyncEmotes later pauses and restarts these tweens.
				emote.transform.DOShakePosition(
					UnityEngine.Random.Range(1.0f, 2.0f),
					UnityEngine.Random.Range(3.0f, 4.0f),
				10, 90, false, true).SetLoops(-1);
			}
		}
	}

	protected void OnEnable()
	{
		m_CurrentSegmentID = -1;
		m_CurrentColour = null;
		m_CurrentMood = Moods.None;
	}

	protected void OnDisable()
	{
		StopHeartSfx();
	}

	protected void Update()
	{
		float suspicion = Mathf.Clamp01(m_SuspicionValue);
		float preview = Mathf.Clamp01(m_SuspicionPreview);
		float target = Mathf.Clamp01(m_SuspicionTarget);
		SetSuspicion(suspicion, preview, target);
	}

	private void SetSuspicion(float suspicion, float preview, float target)
	{
		// Set the max suspicion value, which will force us to show that much suspicion
		if (suspicion >= m_MaxSuspicion)
		{
			m_MaxSuspicion = suspicion;
			m_MaxSuspicionTime = Time.time;
		}
		else if (m_MaxSuspicionTime < Time.time - 1.0f)
		{
			// Once the peak has been held for one second, it falls toward the current value at one
			// unit per second, so the preview bar sinks smoothly instead of dropping at once.
			m_MaxSuspicion = Mathf.MoveTowards(m_MaxSuspicion, suspicion, Time.deltaTime);
		}

		float totalSuspicion = Mathf.Clamp01(suspicion + preview);
		// With four segments, suspicion 0.6 gives floor(2.4) = 2, and suspicion 1.0 gives 4, which
		// is clamped to the last index 3.
		int segmentID = Mathf.Clamp(Mathf.FloorToInt(suspicion * m_Segments.Count), 0, m_Segments.Count - 1);
		SegmentInfo segment = m_Segments.ElementAtOrDefault(segmentID);

		m_SuspicionFillBar.fillAmount = suspicion;
		m_PreviewFillBar.fillAmount = Mathf.Max(totalSuspicion, m_MaxSuspicion);

		// The band runs from the lower to the higher of value and target, so it shows both a
		// pending rise and a pending fall.
		m_TargetFillBar.anchorMin = m_TargetFillBar.anchorMin.NewX(Mathf.Min(suspicion, target));
		m_TargetFillBar.anchorMax = m_TargetFillBar.anchorMax.NewX(Mathf.Max(suspicion, target));

		float containerProgress = Mathf.Max(suspicion, totalSuspicion);
		m_PortraitContainer.anchorMin = m_PortraitContainer.anchorMin.NewX(containerProgress);
		m_PortraitContainer.anchorMax = m_PortraitContainer.anchorMax.NewX(containerProgress);

		SetColour(segment);
		SyncPortraitSprite(segment, preview);

		if (m_CurrentSegmentID != segmentID)
		{
			m_CurrentSegmentID = segmentID;

			SyncEmotes(segment);
			DoPortraitPunch();
			SyncHeartSfx(segment);
		}
	}

	private void SetColour(SegmentInfo segment)
	{
		bool trInstant = m_CurrentColour == null;

		// Update the graphic's colour
		if (m_CurrentColour != segment.m_Colour)
		{
			if (trInstant)
			{
				m_SuspicionFillBar.color = segment.m_Colour;
				m_PortraitBorder.color = segment.m_Colour;
			}
			else
			{
				m_SuspicionFillBar.DOColor(segment.m_Colour, 0.3f);
				m_PortraitBorder.DOColor(segment.m_Colour, 0.3f);
			}
		}

		m_CurrentColour = segment.m_Colour;
	}

	private void SyncEmotes(SegmentInfo segment)
	{
		bool enableEmote = segment.m_Mood == Moods.Negative;

		foreach (GameObject emote in m_NegativeEmotes)
		{
			if (emote != null)
			{
				if (emote.activeSelf != enableEmote)
				{
					emote.SetActive(enableEmote);

					if (enableEmote)
					{
						emote.transform.DORestart();
					}
					else
					{
						emote.transform.DOPause();
					}
				}
			}
		}
	}

	private void SyncPortraitSprite(SegmentInfo segment, float preview)
	{
		Moods expectedMood = segment.m_Mood;

		if (preview > 0.2f)
		{
			// Larger previews push the mood toward Negative: a Positive segment with preview 0.15
			// becomes Neutral and with 0.25 becomes Negative, and the Min below caps a Negative
			// segment plus 2 at Negative.
			expectedMood += 2;
		}
		else if (preview > 0.1f)
		{
			expectedMood += 1;
		}

		expectedMood = (Moods)Mathf.Min((int)expectedMood, 2);

		string state = expectedMood switch
		{
			Moods.Neutral => "neutral",
			Moods.Negative => "negative",
			_ => "positive",
		};

		if (m_CurrentMood != expectedMood)
		{
			m_CurrentMood = expectedMood;

			// Update the portrait sprite
			Talker talker = m_Talker.value.Ref();
			// The sprite is swapped only when the mood changes; if no talker resolves, the
			// portrait sprite is set to null.
			Sprite sprite = talker?.GetPortrait(state, true);

			m_Portrait.sprite = sprite;
		}
	}


	private void DoPortraitPunch()
	{
		m_PortraitContainer.DOPunchScale(m_PortraitPunch.m_Scale, m_PortraitPunch.m_Duration, m_PortraitPunch.m_Vibrato, m_PortraitPunch.m_Elasticity);
	}

	private void SyncHeartSfx(SegmentInfo segment)
	{
		if (segment.m_Mood == Moods.Negative)
		{
			PlayHeartSfx();
		}
		else
		{
			StopHeartSfx();
		}
	}

	private void PlayHeartSfx()
	{
		if (m_HeartVoiceID == 0)
		{
			// If the audio manager has no effects player, the handle stays 0, so the next change
			// into a Negative segment tries again.
			m_HeartVoiceID = AudioManager.Sfx?.Play(m_HeartSfx, null, true, 1f, null) ?? 0;
		}
	}

	private void StopHeartSfx()
	{
		if (m_HeartVoiceID > 0)
		{
			AudioManager.Sfx?.Stop(m_HeartVoiceID, 0.5f);
			m_HeartVoiceID = 0;
		}
	}
}
