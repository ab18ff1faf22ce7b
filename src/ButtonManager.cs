/*
 * Menu button handlers play the click sound, then after half a second load a scene by build index
 * or quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class ButtonManager : MonoBehaviour
{
    [SerializeField] AudioPlays audioPlay;

    IEnumerator Delay(float delay, System.Action then)
    {
        // Realtime waiting ignores Time.timeScale, so the delay still ends while the game is
        // paused.
        yield return new WaitForSecondsRealtime(delay);
        then();
    }
    public void MainMenuButton()
    {
        audioPlay.PlayButtonClick();
        StartCoroutine(Delay(0.5f, () => SceneManager.LoadScene(0)));
    }
    public void CreditButton()
    {
        audioPlay.PlayButtonClick();
        StartCoroutine(Delay(0.5f, () => SceneManager.LoadScene(2)));
    }
    public void PlayButton()
    {
        audioPlay.PlayButtonClick();
        StartCoroutine(Delay(0.5f, () => SceneManager.LoadScene(1)));
    }
    public void QuitButton()
    {
        audioPlay.PlayButtonClick();
        StartCoroutine(Delay(0.5f, () => Application.Quit()));
    }
}
