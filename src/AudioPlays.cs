/*
 * Plays one sound effect at a time through a single shared AudioSource. Each Play method assigns
 * its clip to that source and then starts it, so a new call replaces whatever was playing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class AudioPlays : MonoBehaviour
{
    //audio clips
    [Header("AudioClips")]
    public AudioClip buttonClick;
    public AudioClip cageBreak;
    public AudioClip cageInside;
    public AudioClip counterUp;
    public AudioClip[] peopleScream; 
    public AudioClip squash;
    public AudioClip steamroller;

    //audio source
    [Header("AudioSource")]
    public AudioSource audioSource;
    void Start()
    {
        // Replaces any Inspector-assigned source with the AudioSource on this GameObject.
        audioSource = GetComponent<AudioSource>();
    }
    public void PlayAudioSource(){
        audioSource.Play();
    }
    public void PlayButtonClick(){
        audioSource.clip = buttonClick;
        PlayAudioSource();
    } 
    public void PlayCageBreak(){
        audioSource.clip = cageBreak;
        PlayAudioSource();
    } 
    public void PlayCageInside(){
        audioSource.clip = cageInside;
        PlayAudioSource();
    } 
    public void PlayCounterUp(){
        audioSource.clip = counterUp;
        PlayAudioSource();
    } 
    public void PlayPeopleScream(){
        // Integer Random.Range excludes its upper bound, so with three clips the index is 0, 1 or
        // 2.
        audioSource.clip = peopleScream[Random.Range(0, peopleScream.Length)];
        PlayAudioSource();
    } 
    public void PlaySquash(){
        audioSource.clip = squash;
        PlayAudioSource();
    } 
    public void PlaySteamRoller(){
        audioSource.clip = steamroller;
        PlayAudioSource();
    } 
}
