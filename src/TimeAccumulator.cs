/*
 * Adds the time this component spends enabled to a shared float, measured in either real time
 * since startup or scaled game time. OnEnable marks a start point and OnDisable adds the span
 * since then; with updateContinuously set, Update adds each frame's span instead.
 */
using UnityEngine;

public class TimeAccumulator : MonoBehaviour
{
    [SerializeField] private TimeMode mode;

    [SerializeField] private FloatVar time;

    [SerializeField] private bool updateContinuously;

    private float m_beginTime;

    private float CurrentTime
	{
        get
		{
            switch (mode)
			{
                case TimeMode.RealtimeSinceStartup:
                    return Time.realtimeSinceStartup;

                case TimeMode.GameTime:
                    return Time.time;
            }

            // Only reached for a mode outside the two cases.
            return -1;
		}
	}

    private void OnEnable()
	{
        m_beginTime = CurrentTime;
	}

    private void Update()
    {
        if (!updateContinuously)
            return;

        float now = CurrentTime;
        // Moving the start point to now after each add keeps OnDisable from counting the same span
        // twice.
        time.value += now - m_beginTime;
        m_beginTime = now;
    }

    private void OnDisable()
    {
        // A negative start means this span was already added, so a repeated disable adds nothing.
        if (m_beginTime < 0f)
            return;

        time.value += CurrentTime - m_beginTime;
        m_beginTime = -1;
    }

    private enum TimeMode
	{
        RealtimeSinceStartup,
        GameTime,
    }
}
