/*
 * Holds the local scene state: the two score counters shown on the board texts, the menu animator,
 * and the objects switched on to start a game. ChangePoint applies score changes and plays a
 * sound, the click methods relay input to every Player-tagged controller, and Connect starts a
 * network client.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager main;

    [Header("Prepare")]
    public GameObject playerOne;
    public GameObject playerTwo;
    public GameObject ball;
    public GameObject table;
    public Animator UIAnim;

    [Header("Game")]
    public int pointOne;
    public int pointTwo;

    [Header("UI")]
    public Text boardOne;
    public Text boardTwo;

    [Header("Other")]
    public AudioClip pointSnd;
    public GameObject networkManager;

    AudioSource audioSource;

    void Awake()
    {
        main = this;
    }

    void Start()
    {
        audioSource = GetComponent<AudioSource>();

        // timeScale survives scene loads and Pause sets it to 0, so it is reset here after EndGame
        // reloads the scene.
        Time.timeScale = 1;
        playerOne.SetActive(true);
    }

    void Update()
    {
        // For the non-main player in a networked match the camera is turned 180 degrees about z.
        if(NetworkPlayerPrefabPonStar.main != null && !NetworkPlayerPrefabPonStar.main.isMainPlayer)
        {
            Camera.main.transform.eulerAngles = new Vector3(0,0,180);
        }

        boardOne.text = pointOne.ToString();
        boardTwo.text = pointTwo.ToString();
    }

    public void ChangePoint(int index, int delta)
    {
        if (index == 1)
        {
            pointOne += delta;
        }
        if (index == 2)
        {
            pointTwo += delta;
        }

        audioSource.clip = pointSnd;
        audioSource.Play();
    }

    public void StartGame()
    {
        playerTwo.SetActive(true);
        ball.SetActive(true);
        table.SetActive(true);

        UIAnim.SetTrigger("Start");
    }

    public void EndGame()
    {
        // Reloads the active scene, which resets every field here to its scene value.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void Connect()
    {
        networkManager.GetComponent<NetworkManagerPonStar>().StartClient();
        UIAnim.SetTrigger("Connect");
    }

    public void StartMatch()
    {
        Debug.Log("Start Match");
        UIAnim.SetTrigger("Start");
    }

    public void LeftClick()
    {
        // Each controller decides for itself whether to react, based on network authority.
        foreach (var item in GameObject.FindGameObjectsWithTag("Player"))
        {
            item.GetComponent<PlayerController>().LeftClick();
        }
    }

    public void RightClick()
    {
        foreach (var item in GameObject.FindGameObjectsWithTag("Player"))
        {
            item.GetComponent<PlayerController>().RightClick();
        }
    }
}
