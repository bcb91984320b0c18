/*
 * Drives a tossed card: on enable it resets its visual holder and starts a spin tied to the
 * rigidbody's speed, while Update sizes the holder by its x position. An edge trigger flips the
 * card and knocks it back. A ground collision freezes the body and, in training mode, reports
 * through the training act whether the card landed on the seat set by SetUpParent.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class HonestManSetupCardSprite : MonoBehaviour {
	private const int k_edgesLayer = 8;
	private const int k_groundLayer = 9;
	private const int k_sideEdgesLayer = 10;

	[SerializeField] private bool m_training;
	[Space]
	[SerializeField] private SpriteRenderer m_frontCard;
	[SerializeField] private SpriteRenderer m_backCard;
	[SerializeField] private Transform m_holder;
	[SerializeField] private Collider2D m_seatCollider;
	[SerializeField] private HonestManAct m_parent;

	[Header("Settings")] [SerializeField] private AnimationCurve m_xDistanceSizeCurve;

	private HonestManTrainingAct m_trainingAct;
	
	private Collider2D m_collider;
	private Rigidbody2D m_rb;
	
	private bool m_hitFloor;
	private bool m_edgeHit;
	private bool m_onSeat;
	private bool m_coliderHit;
	
	private GameObject m_edgeObject;
	private IEnumerator m_spinRoutine;

	/// <summary>
	/// Restores the start state for reuse, including re-enabling the last edge collider that a hit
	/// turned off.
	/// </summary>
	private void OnEnable() {
		if (m_rb == null || m_collider == null) {
			m_collider = GetComponent<Collider2D>();
			m_rb = GetComponent<Rigidbody2D>();
		}
		
		m_holder.localPosition = Vector3.zero;
		m_holder.localRotation = Quaternion.identity;
		m_holder.localScale = Vector3.one;

		m_coliderHit = false;
		
		m_rb.bodyType = RigidbodyType2D.Kinematic;
		m_collider.enabled = true;

		if (m_edgeObject != null) {
			m_edgeObject.GetComponent<Collider2D>().enabled = true;
		}
		
		if (m_spinRoutine != null) {
			StopCoroutine(m_spinRoutine);
			m_spinRoutine = null;
		}

		m_spinRoutine = Spin();
		StartCoroutine(m_spinRoutine);
	}

	private void Update() {
		if (m_holder.gameObject.activeInHierarchy) {
			float xDistance = transform.localPosition.x;
			float sizeMul = m_xDistanceSizeCurve.Evaluate(xDistance);
			m_holder.localScale = new Vector3(sizeMul, sizeMul, sizeMul);
		}
	}

	/// <summary>
	/// Every 0.1 seconds this tweens the holder's z angle forward by the current speed in degrees:
	/// at speed 3 it turns 0 to 3, then 3 to 6, so faster cards spin faster.
	/// </summary>
	private IEnumerator Spin() {
		float startAngle = 0f;
		float rotTime = 0.1f;

		while (true) {

			float velocity = m_rb.velocity.magnitude;

			m_holder.DOLocalRotate(new Vector3(0f, 0f, startAngle + velocity), rotTime);

			yield return new WaitForSeconds(rotTime);
			startAngle += velocity;
		}
	}

	public void SetCardSprite(Sprite sprite, int orderLayer) {
		m_frontCard.sprite = sprite;
		m_frontCard.sortingOrder = orderLayer;
		m_backCard.sortingOrder = orderLayer;
	}

	private void OnTriggerStay2D(Collider2D other) {
		m_coliderHit = true;
		
		if (other.gameObject.layer == k_edgesLayer ||
		    other.gameObject.layer == k_sideEdgesLayer) {
			// Reacts once, and only when the holder's centre is inside the edge. Turning the edge
			// off stops repeat hits, and edge-layer colliders are remembered so OnEnable can turn
			// them back on.
			if (!m_edgeHit && other.OverlapPoint(m_holder.position)) {
				m_edgeHit = true;
				other.enabled = false;

				if (other.gameObject.layer == k_edgesLayer) {
					m_edgeObject = other.gameObject;
				}

				if (m_spinRoutine != null) {
					StopCoroutine(m_spinRoutine);
					m_spinRoutine = null;
				}
				// Stopping the spin and killing tweens keeps them from overriding the flip over x
				// below.
				m_holder.DOKill();

				m_rb.velocity = -Vector2.one * 1.5f;
				m_holder.DOLocalRotate(new Vector3(180f, 0f, 0f), 0.5f).SetEase(Ease.InBounce);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D other) {
		if (other.gameObject.layer == k_edgesLayer ||
		    other.gameObject.layer == k_sideEdgesLayer) {
			if (m_edgeHit) {
				m_edgeHit = false;
			}
		}
	}

	private void OnCollisionEnter2D(Collision2D other) {
		if (m_spinRoutine != null) {
			StopCoroutine(m_spinRoutine);
			m_spinRoutine = null;
		}
		
		// Any collision ends the spin, but only a ground hit without an edge hit settles the card.
		if (other.gameObject.layer == k_groundLayer && !m_edgeHit) {
			if (m_seatCollider != null) {
				// Landing is judged at the card's pivot: inside the seat sets TossCount to 1,
				// elsewhere to 0.
				if (m_seatCollider.OverlapPoint(transform.position)) {
					m_onSeat = true;

					if (m_training && m_trainingAct != null) {
						m_trainingAct.TossCount = 1;
					}
				} else {
					if (m_training && m_trainingAct != null) {
						m_trainingAct.TossCount = 0;
					}
				}
			}

			// Turning the collider off and making the body static stop further physics until
			// OnEnable.
			m_collider.enabled = false;
			m_rb.velocity = Vector2.zero;
			m_rb.bodyType = RigidbodyType2D.Static;
		}
	}

	public void SetUpParent(HonestManTrainingAct parent, Collider2D seatCollider) {
		m_trainingAct = parent;
		m_seatCollider = seatCollider;
	}
}
