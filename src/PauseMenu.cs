/*
 * Pauses the offline game on Escape by showing the menu animation, pausing the main audio and
 * setting timeScale to 0; Resume undoes each step.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public bool gameIsPaused;
    public AudioSource mainAudioSource;

    private Animator anim;

    void Start()
    {
        anim = GetComponent<Animator>();
    }

    void Update()
    {
        // Escape is ignored whenever networking is active.
        if (NetworkManagerPonStar.main.isNetworkActive)
        {
            return;
        }
        // Escape only pauses; resuming goes through Resume.
        if (Input.GetKeyDown(KeyCode.Escape) && !gameIsPaused)
        {
            Pause();
        }
    }

    //재시작
    public void Resume()
    {
        anim.SetTrigger("Idle");
        mainAudioSource.UnPause();
        Time.timeScale = 1;
        gameIsPaused = false;
    }

    //정지
    public void Pause()
    {
        anim.SetTrigger("Appear");
        mainAudioSource.Pause();
        Time.timeScale = 0;
        gameIsPaused = true;
    }
}
