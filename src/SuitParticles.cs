/*
 * Spawns the particle prefab for a given suit at this object's position, parented under the
 * container; any value other than the four single suits only logs a message and spawns nothing.
 */
using UnityEngine;

public class SuitParticles : MonoBehaviour
{
  [SerializeField] private Transform container;
  [SerializeField] private GameObject clubs, hearts, spades, diamonds;

  public void PlayBurst( Suit suit )
  {
    switch( suit ) {
      case Suit.Hearts:
        Instantiate( hearts, transform.position, Quaternion.identity, container );
        break;
      case Suit.Spades:
        Instantiate( spades, transform.position, Quaternion.identity, container );
        break;
      case Suit.Diamonds:
        Instantiate( diamonds, transform.position, Quaternion.identity, container );
        break;
      case Suit.Clubs:
        Instantiate( clubs, transform.position, Quaternion.identity, container );
        break;
      default:
        Debug.Log("SuitParticles instructed to play burst but no single suit specified.");
        break;
    }
  }
}
