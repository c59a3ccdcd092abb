/*
 * Shows a game selection list built from the queue state JSON and opens the chosen game. Two
 * seconds after Start it reads the state, parses each bet separately and adds one button showing
 * the queue size and player count. Selecting that button plays the exit animation. A second later
 * it shows the multiplayer panel and sets and locks the size dropdown, and three seconds after
 * that it places every existing bet.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectGame : MonoBehaviour
{
    public RectTransform mpPanel;
    public RectTransform mpButton;
    public GameObject gameButtonPrefab;
    public RectTransform gamesPanel;
    private Animator animator;
    public JS_API_InteropLayer apiLayer;
    private JS_API_InteropLayer.GameState stateFromJson;

    void Start()
    {
        animator = GetComponent<Animator>();
        Invoke("GetState", 2f);
    }
    
    public void SelectedGame()
    {
        animator.SetTrigger("selectedTrigger");

        Invoke("PopulateGame", 1f);
    }

    public void PopulateGame()
    {
        mpPanel.gameObject.SetActive(true);
        mpButton.gameObject.SetActive(true);
        gameObject.SetActive(false);
        // The dropdown index is size - 2, so a queue of size 5 selects "Q size 5".
        GameManager_LMP.gmInstance.dynTextureBehavior.dropdown.value = stateFromJson.size - 2;
        Invoke("AddBets", 3f);
        GameManager_LMP.gmInstance.dynTextureBehavior.dropdown.interactable = false;
    }

    void AddBets()
    {
        for (int i = 0; i < stateFromJson.bets.Length; i++)
        {
            GameManager_LMP.gmInstance.dynTextureBehavior.PlaceBet(stateFromJson.bets[i].winningProbabilityNumerator);
        }
    }

    void GetState()
    {
        string gameStateString = apiLayer.AskForGameState();
        stateFromJson = JsonUtility.FromJson<JS_API_InteropLayer.GameState>(gameStateString);
        
        var betJsonArray = JsonHelper.GetJsonObjectArray(gameStateString, "bets");
        Debug.Log("gameStateString: " + gameStateString);
        if (betJsonArray.Length > 0)
        {
            Debug.Log(" Bets Array 0: " + betJsonArray[0]);
        }

        // Replaces whatever JsonUtility produced for bets with objects parsed one by one from the
        // strings that JsonHelper extracts.
        stateFromJson.bets = new JS_API_InteropLayer.PlayerBets[betJsonArray.Length];
        for (int i = 0; i < stateFromJson.bets.Length; i++)
        {
            stateFromJson.bets[i]  = JsonUtility.FromJson<JS_API_InteropLayer.PlayerBets>(betJsonArray[i]);
        }
        if (stateFromJson.bets.Length > 0)
        {
            Debug.Log("stateFromJson contents " + stateFromJson.bets[0].player + " :player | bet: " + stateFromJson.bets[0].winningProbabilityNumerator);
        }

        CreateButton(stateFromJson);
    }

    void CreateButton(JS_API_InteropLayer.GameState state)
    {
        GameObject game = Instantiate(gameButtonPrefab, gamesPanel);
        Text text = game.GetComponentInChildren<Text>();
        // Active Players is the length of the bets array.
        text.text = "Game Q size : " + state.size + " | Active Players : " + state.bets.Length;
        Button button = game.GetComponent<Button>();
        button.onClick.AddListener(SelectedGame);
    }
}
