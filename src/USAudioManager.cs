/*
 * Plays a short sound whenever the game raises one of five named events, such as a card being
 * placed, flipped or dealt, or the waste being recycled. Awake registers the handlers, and each
 * plays its own clip as a one-shot on this object's AudioSource, so sounds from events close
 * together overlap.
 */
using UnityEngine;
using UnityEngine.Events;

public class USAudioManager : MonoBehaviour {

    public AudioSource audioSource;

    public AudioClip cardPlace;
    public AudioClip wasteToStack;
    public AudioClip cardFlip;
    public AudioClip cardDeal;
    public AudioClip cardsDeal;

    private void Awake() {
        // Overrides any source assigned in the inspector with the one on this object.
        audioSource = GetComponent<AudioSource>();
        USEventManager.StartListening("CardPlace", PlayCardPlace);
        USEventManager.StartListening("RecycleWaste", PlayWasteToStack);
        USEventManager.StartListening("CardFlip", PlayCardFlip);
        USEventManager.StartListening("DealCard", PlayCardDeal);
        USEventManager.StartListening("DealCards", PlayCardsDeal);
    }

    public void PlayCardPlace() {
        audioSource.PlayOneShot(cardPlace);
    }

    public void PlayWasteToStack() {
        audioSource.PlayOneShot(wasteToStack);
    }

    public void PlayCardFlip() {
        audioSource.PlayOneShot(cardFlip);
    }

    public void PlayCardDeal() {
        audioSource.PlayOneShot(cardDeal);
    }

    public void PlayCardsDeal() {
        audioSource.PlayOneShot(cardsDeal);
    }
}
