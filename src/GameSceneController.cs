/*
 * Runs the client side of a timed multiplayer word round in a SmartFoxServer room, keeping almost
 * all shared state in room variables: Variable1 to Variable20 hold answers, V1Owner to V20Owner
 * their authors, PNTZ_<name> scores, Voted_ and VOTED_ keys votes, and TheClock, rage and
 * HighScore are only read here. Update dispatches queued SmartFox events and ticks a local
 * countdown about three times a second, which refreshes the player count and scoreboard and resets
 * the round when the clock reads zero. Update also calls FetchRoomVariables on every frame, which
 * turns TheClock into prompts, timer text and panel states. Submitting an answer claims the first
 * free slot. Each room-variable update refills the twenty answer labels and hides the empty ones,
 * and vote buttons record a vote or a point against the slot's owner. StartNextRound nulls every
 * answer and owner variable and asks the room extension for a fresh clock.
 */
using UnityEngine;
using UnityEngine.UI; // Needed for UI Text components
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using TMPro;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;


/// <summary>
/// Overrides Update, HideModals and RemoveSmartFoxListeners from BaseSceneController; only Update
/// calls its base version.
/// </summary>
public class GameSceneController : BaseSceneController
{
    /// <summary>
    /// Shows the round's letters from the rage room variable. During the opening clock seconds
    /// FetchRoomVariables replaces them with a title and then a blank.
    /// </summary>
    [SerializeField] public TextMeshProUGUI MainGameAcro;   // Assign in Inspector

    /// <summary>
    /// Label for answer slot 1, paired with Variable1 and V1Owner, so every array and switch below
    /// lists it first, where an Acronym1 would go.
    /// </summary>
    [SerializeField] public TextMeshProUGUI output;   // Assign in Inspector
    /// <summary>
    /// Acronym2 to Acronym20 label slots 2 to 20 by number; the parent GameObject of each is the
    /// vote button that LoadAnswersIntoButtons hides while the label shows the placeholder.
    /// </summary>
    [SerializeField] public TextMeshProUGUI Acronym2;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym3;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym4;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym5;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym6;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym7;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym8;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym9;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym10;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym11;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym12;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym13;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym14;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym15;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym16;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym17;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym18;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym19;   // Assign in Inspector
    [SerializeField] public TextMeshProUGUI Acronym20;   // Assign in Inspector





    /// <summary>
    /// Shows the player count, which UpdatePlayerCount takes as the number of PNTZ_ room variables,
    /// not the number of users in the room.
    /// </summary>
    [SerializeField] public TextMeshProUGUI PointsTracker;
    [SerializeField] public TextMeshProUGUI HighScoreBetter;
    /// <summary>
    /// Scoreboard text, rebuilt by DisplayAllPNTZPoints on every timer tick.
    /// </summary>
    [SerializeField] public TextMeshProUGUI AcroPoints;

    
    /// <summary>
    /// Holds the player's answer text that SaveRoomVariables submits, whatever its name suggests.
    /// </summary>
    [SerializeField] public TMP_InputField userName;
    [SerializeField] public TMP_InputField NewChat;
    /// <summary>
    /// Legacy UI Text that UpdateVoteTracking fills with a vote tally per author.
    /// </summary>
    [SerializeField] public Text VotedList;
    [SerializeField] public TextMeshProUGUI chatTextArea;   // Public chat area
    [SerializeField] public TextMeshProUGUI MyPoints;
    [SerializeField] public LeavePanel leavePanel;
    [SerializeField] public ScrollRect chatScrollView;              // 🎯 Scroll view component

    [SerializeField] public GameObject showVotes; // Assign in Inspector
    [SerializeField] public GameObject votingRound; // Assign in Inspector
    [SerializeField] public GameObject showAnswers;

    /// <summary>
    /// Answer-entry panel, shown again by StartNextRound, by ResetGameRound and when the clock
    /// reads 88.
    /// </summary>
    [SerializeField] public GameObject BringItBack;

    [SerializeField] public GameObject Waiting4Players;


    [SerializeField] public GameObject LCDDisplay;


    /// <summary>
    /// Client fetched through GetSfsClient in Start; many methods return early while it or its
    /// LastJoinedRoom is null.
    /// </summary>
    private SmartFox sfs;

    [SerializeField] public TextMeshProUGUI TimerDisplay; // TextMeshPro for displaying the timer
    [SerializeField] public Button sendButton;
    List<TMP_InputField> inputFields = new List<TMP_InputField>();

    /// <summary>
    /// Local countdown in seconds. UpdateTimerDisplay overwrites it with TheClock whenever that
    /// value is positive, so it only drifts down by timerUpdateRate per tick between server values.
    /// </summary>
    private float localTimer = 90f; // ✅ Countdown timer (starts at 90s)
    private float timerUpdateRate = 0.333f; // ✅ Rate at which the timer updates (333ms)
    /// <summary>
    /// Time.time at which the next tick runs; it starts at 0, so the first Update ticks at once.
    /// </summary>
    private float nextTimerUpdate;

 /// <summary>
 /// The client must be fetched before any listener is added or the room is read, because
 /// AddSmartFoxListeners and the rage lookup use sfs without a null check.
 /// </summary>
 private void Start()
{
    // ✅ Get SmartFox connection
    sfs = gm.GetSfsClient();

    // ✅ Auto-detect all `TMP_InputField` components in the scene
    inputFields.AddRange(FindObjectsOfType<TMP_InputField>());

    // Assign button listener
    if (sendButton != null) {
        sendButton.onClick.AddListener(SendChatMessage);
    }

    // Enable "Enter" key submission for chat
    if (NewChat != null) {
        // With no validation the chat field accepts any character.
        NewChat.characterValidation = TMP_InputField.CharacterValidation.None; // ✅ Allow all characters
        // Enter in the chat field sends from here, and Update also sends on Enter; whichever call
        // runs second finds the field already cleared and stops at the empty check.
        NewChat.onSubmit.AddListener((t) => { SendChatMessage(); });
    }

    // ✅ Attach SmartFoxServer event listeners
    if (sfs != null && sfs.IsConnected)
    {
        sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
        sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
    }

    // ✅ SmartFox Event Listeners
    AddSmartFoxListeners();

    // Reads the prompt once on entry. If rage is unset, the null-conditional leaves the text null;
    // FetchRoomVariables updates it afterwards.
    string rage = sfs.LastJoinedRoom.GetVariable("rage")?.GetStringValue();
    MainGameAcro.text = rage;

    // Points come from local PlayerPrefs with 0 as the default and are read only here, not from
    // the PNTZ_ room variables.
    int myPoints = PlayerPrefs.GetInt("Points", 0);
            MyPoints.text = $"Points: {myPoints}";
}

protected override void Update()
{
    // Dispatches queued SmartFox events on the main thread, so the handlers below run inside
    // Update and can touch Unity objects.
    sfs?.ProcessEvents();


    base.Update(); // ✅ Ensure the base method is called

    // ✅ Detect "Enter" key press to send messages (fail-safe redundancy)
    if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
    {
        SendChatMessage();
    }
    // Ticks once per timerUpdateRate of game time, not once per frame: at 60 fps that is about
    // every 20th frame. This throttles the clock check, scoreboard and player count.
    if (Time.time >= nextTimerUpdate)
        {
            nextTimerUpdate = Time.time + timerUpdateRate;
            UpdateTimerDisplay();

            // Client-side countdown for votes
            if (localTimer > 0)
            {
                // Each tick removes 0.333, so 90 would reach about 0 after 270 ticks if TheClock
                // never refreshed it.
                localTimer -= timerUpdateRate;
                UpdatePlayerCount();
            }

            if(localTimer == 46) {
                Waiting4Players.SetActive(false);

            }
            if (localTimer == 45) {
                Waiting4Players.SetActive(false);
                votingRound.SetActive(true);
                

            }



        }

        // Runs on every frame, outside the throttle, so clock-driven text and panels follow
        // TheClock as soon as a new value arrives.
        FetchRoomVariables(); // ✅ Ensure variables are updated dynamically
}
/// <summary>
/// Stores the typed answer in the first free answer slot and records the local user as its owner.
/// Blank or whitespace-only input is dropped before any request is sent.
/// </summary>
public void SaveRoomVariables()
{
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: Not connected to SmartFoxServer or not in a room.");
        return;
    }

    Room room = sfs.LastJoinedRoom;
    string input = userName.text.Trim();

    if (string.IsNullOrEmpty(input))
    {
        return;
    }

    // ✅ Store in system variables
    List<RoomVariable> systemVariables = new List<RoomVariable>();
    
    // Slots are tried in this order, and the first one that is missing or null wins. For example,
    // with Variable1 and Variable2 set and Variable3 missing, the answer goes to Variable3.
    string[] variableNames = {
        "Variable1", "Variable2", "Variable3", "Variable4", "Variable5", 
        "Variable6", "Variable7", "Variable8", "Variable9", "Variable10", "Variable11", "Variable12", "Variable13",
        "Variable14", "Variable15", "Variable16", "Variable17", "Variable18", "Variable19", "Variable20"
    };

    string availableVar = null;
    foreach (string varName in variableNames)
    {
        if (!room.ContainsVariable(varName) || room.GetVariable(varName).IsNull())
        {
            availableVar = varName;
            break;
        }
    }

    // When all twenty slots are filled, the answer is dropped and the input field keeps its text.
    if (availableVar == null)
    {
        Debug.LogWarning("⚠️ No available answer slots found. All variables are already set.");
        return;
    }
     // ✅ Store the owner's name
    string ownerName = sfs.MySelf.Name;
    string ownerVar = availableVar + "Owner";

    // Derives the owner key by removing ariable, e.g. Variable3 becomes Variable3Owner and then
    // V3Owner, the key that SubmitVote, AwardPoint and UpdatePNTZForOwner read.
    ownerVar = ownerVar.Replace("ariable", "");

    // ✅ Store who owns the answer in the corresponding "Owner" variable
    sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable>
    {
        new SFSRoomVariable(ownerVar, ownerName)
    }));

    // ✅ Store the actual answer
    systemVariables.Add(new SFSRoomVariable(availableVar, input));

    // 🔄 Send request to update system variables
    sfs.Send(new SetRoomVariablesRequest(systemVariables));

        // After both writes are queued, sends the GetRoomVariables extension request for this room
        // with an empty payload.
        sfs.Send(new ExtensionRequest("GetRoomVariables", new SFSObject(), room));


    // ✅ Clear input field after saving
    userName.text = "";
    // StartVotingRound only inspects votingRound, and ArrangeButtons restacks whichever vote
    // buttons are now visible.
    StartVotingRound();
    ArrangeButtons();
    // ✅ Ensure input field remains focused after clearing
userName.ActivateInputField();
userName.Select();

}

/// <summary>
/// Both link openers pass a fixed address to Application.OpenURL, which hands it to the platform to
/// open.
/// </summary>
public void OpenDiscord()
{
    string discordLink = "https://discord.gg/EXAMPLE";
    Application.OpenURL(discordLink);
}


public void OpenWebsite()
{
    string websiteLink = "https://wordgame.example";
    Application.OpenURL(websiteLink);
}
// ✅ Initializes the voting round (but buttons update dynamically)
private void StartVotingRound()
{
    // Neither branch changes any state; the method only logs when the panel is unassigned or
    // already active.
    if (votingRound == null)
    {
        Debug.LogError("❌ ERROR: votingRound is not assigned in the Inspector!");
        return;
    }

    // ✅ Ensure the voting round is active before displaying buttons
    if (votingRound.activeSelf)
    {
        
        Debug.Log("⚠️ [DEBUG] Voting round already active. Ignoring duplicate start request.");
        return;
    }
}

/// <summary>
/// Runs on every ROOM_VARIABLES_UPDATE, whichever variables changed, and rebuilds all twenty answer
/// labels from the room's current state.
/// </summary>
private void OnRoomVariablesUpdate(BaseEvent evt)
{
    // The room comes from the event params, and a null room stops the refresh.
    Room room = (Room)evt.Params["room"];

    if (room == null)
    {
        Debug.LogError("❌ ERROR: No room found in OnRoomVariablesUpdate!");
        return;
    }

    LoadAnswersIntoButtons();
}
/// <summary>
/// Application.Quit does nothing in the Editor, so there the log line is the only sign that the
/// call ran.
/// </summary>
public void QuitApp()
{
    Application.Quit();

    
    Debug.Log("❌ Application.Quit() called - Closing application.");
}
/// <summary>
/// Gives one point to the author of slot ownerIndex: reads V{ownerIndex}Owner, then
/// PNTZ_&lt;owner&gt;, and writes back the value plus one. For example, V3Owner = alpha with
/// PNTZ_alpha = 4 sends PNTZ_alpha = 5.
/// </summary>
public void UpdatePNTZForOwner(int ownerIndex)
{
    if (sfs == null || !sfs.IsConnected || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ Not connected or no active room!");
        return;
    }

    Room room = sfs.LastJoinedRoom;

    // ✅ Get the owner's name from "V{ownerIndex}Owner"
    string ownerKey = $"V{ownerIndex}Owner";
    RoomVariable ownerVar = room.GetVariable(ownerKey);

    // An empty slot has no owner, so no point is given.
    if (ownerVar == null || string.IsNullOrEmpty(ownerVar.GetStringValue()))
    {
        return;
    }

    string username = ownerVar.GetStringValue();
    string pointsKey = "PNTZ_" + username;

    // ✅ Ensure the user's PNTZ exists, then increment it
    RoomVariable existingPoints = room.GetVariable(pointsKey);

    // The score variable must already exist; this method never creates one, so a player with no
    // PNTZ_ entry gets nothing.
    if (existingPoints == null)
    {
        Debug.LogError($"⚠️ '{pointsKey}' does not exist!");
        return;
    }

    // GetIntValue expects the score variable to hold an int.
    int currentPoints = existingPoints.GetIntValue();
    int newPoints = currentPoints + 1; // ✅ Add +1 point

    // ✅ Update PNTZ in the room
    SFSRoomVariable updatedPoints = new SFSRoomVariable(pointsKey, newPoints);
    sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable> { updatedPoints }));

    Debug.Log($"✅ Updated '{pointsKey}': {currentPoints} ➡️ {newPoints}");
}

/// <summary>
/// Records a vote for slot choice, from 1 to 20, by storing the slot owner's name under
/// VOTED_&lt;voter&gt;. There is one variable per voter, so a second vote replaces the first.
/// </summary>
public void SubmitVote(int choice)
{
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: Not connected to SmartFoxServer or not in a room.");
        return;
    }

    Room room = sfs.LastJoinedRoom;
    string voterName = sfs.MySelf.Name; // ✅ Get voter's name

    // ✅ Get the answer author instead of storing the raw answer
    string voteKey = "VOTED_" + voterName; 
    string selectedAnswer = ""; // ✅ Get actual displayed answer text

    // Reads the label the player sees for the chosen slot; slot 1 is the output field.
    switch (choice)
    {
        case 1: selectedAnswer = output.text; break;
        case 2: selectedAnswer = Acronym2.text; break;
        case 3: selectedAnswer = Acronym3.text; break;
        case 4: selectedAnswer = Acronym4.text; break;
        case 5: selectedAnswer = Acronym5.text; break;
        case 6: selectedAnswer = Acronym6.text; break;
        case 7: selectedAnswer = Acronym7.text; break;
        case 8: selectedAnswer = Acronym8.text; break;
        case 9: selectedAnswer = Acronym9.text; break;
        case 10: selectedAnswer = Acronym10.text; break;
        case 11: selectedAnswer = Acronym11.text; break;
        case 12: selectedAnswer = Acronym12.text; break;
        case 13: selectedAnswer = Acronym13.text; break;
        case 14: selectedAnswer = Acronym14.text; break;
        case 15: selectedAnswer = Acronym15.text; break;
        case 16: selectedAnswer = Acronym16.text; break;
        case 17: selectedAnswer = Acronym17.text; break;
        case 18: selectedAnswer = Acronym18.text; break;
        case 19: selectedAnswer = Acronym19.text; break;
        case 20: selectedAnswer = Acronym20.text; break;
        default:
            Debug.LogError($"❌ ERROR: Invalid vote choice {choice}");
            return;
    }

    // An empty label, or one containing the placeholder, marks a slot with no answer yet, and the
    // click is ignored without a log.
    if (string.IsNullOrEmpty(selectedAnswer) || selectedAnswer.Contains("Waiting for answer"))
    {
        return;
    }
    // The author is looked up by slot number, e.g. choice 7 reads V7Owner; the displayed answer
    // text is never sent.
    string authorName = room.GetVariable($"V{choice}Owner")?.GetStringValue();


    if (string.IsNullOrEmpty(authorName))
    {
        Debug.LogWarning("⚠️ Cannot vote for an answer with no author.");
        return;
    }

    // 🔄 Send request to store vote
    sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable>
    {
        new SFSRoomVariable(voteKey, authorName)
    }));

    // ✅ Hide the voting round after voting
    votingRound.SetActive(false);
}



// ✅ Dynamically arrange all buttons in a vertical list
private void ArrangeButtons()
{
    // Stacks active vote buttons downward from y 0 and skips missing or inactive ones, so no gaps
    // remain. For example, three active buttons 40 high with the 10 padding land at 0, -50 and
    // -100.
    float yOffset = 0;
    float padding = 10f; // ✅ Add spacing between buttons

    for (int i = 1; i <= 20; i++)
    {
        // GameObject.Find returns only active objects, and the name must match Vote Button{i}
        // exactly, including the space.
        GameObject button = GameObject.Find($"Vote Button{i}");

        if (button != null && button.activeSelf) // ✅ Only arrange active buttons
        {
            RectTransform rt = button.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchoredPosition = new Vector2(0, yOffset);
                yOffset -= (rt.sizeDelta.y + padding); // ✅ Move down after placing each button
            }
        }
    }

    // Rebuilds canvas layout immediately so the new positions apply this frame.
    Canvas.ForceUpdateCanvases();
}

// ✅ Ensures buttons dynamically update with answers
private void LoadAnswersIntoButtons()
{
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: SmartFoxServer connection or room is null.");
        return;
    }

    Room room = sfs.LastJoinedRoom;

    string[] variableNames = {
        "Variable1", "Variable2", "Variable3", "Variable4", "Variable5", 
        "Variable6", "Variable7", "Variable8", "Variable9", "Variable10", "Variable11", "Variable12", "Variable13",
        "Variable14", "Variable15", "Variable16", "Variable17", "Variable18", "Variable19", "Variable20"
    };
    
    // Index i pairs Variable{i+1} with the label at the same position, e.g. index 0 is Variable1
    // and output.
    TextMeshProUGUI[] buttonTexts = { 
       output, Acronym2, Acronym3, Acronym4, Acronym5, Acronym6,
       Acronym7, Acronym8, Acronym9, Acronym10, Acronym11, Acronym12, Acronym13,
       Acronym14, Acronym15, Acronym16, Acronym17, Acronym18, Acronym19, Acronym20 };

    // A slot whose variable is absent keeps its current text. A present one takes the stored
    // answer, or the placeholder when that answer is empty.
    for (int i = 0; i < variableNames.Length; i++) {
        if (room.ContainsVariable(variableNames[i])) {
            // ✅ Get the answer from "VariableX" (e.g., Variable1, Variable2)
            string answer = room.GetVariable(variableNames[i]).IsNull() ? "NULL" : room.GetVariable(variableNames[i]).GetStringValue();
             buttonTexts[i].text = !string.IsNullOrEmpty(answer) ? answer : "Waiting for answer...";
       }
    }
   
       // The placeholder text also acts as the visibility flag: each label's parent button is
       // hidden while it shows exactly the placeholder and shown otherwise. Slot 1 is not toggled
       // here.
       if(Acronym2.text == "Waiting for answer...")
        {
       	  Acronym2.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym2.transform.parent.gameObject.SetActive(true);
        }

        if(Acronym3.text == "Waiting for answer...")
        {
       	   Acronym3.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym3.transform.parent.gameObject.SetActive(true);
       	}

       	if(Acronym4.text == "Waiting for answer...")
        {
       	  Acronym4.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym4.transform.parent.gameObject.SetActive(true);
       	}

       	 if(Acronym5.text == "Waiting for answer...")
        {
       	  Acronym5.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym5.transform.parent.gameObject.SetActive(true);
       	}

       	if(Acronym6.text == "Waiting for answer...")
        {
       	  Acronym6.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym6.transform.parent.gameObject.SetActive(true);
       	}

       	if(Acronym7.text == "Waiting for answer...")
        {
       	  Acronym7.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym7.transform.parent.gameObject.SetActive(true);
       	}

       	if(Acronym8.text == "Waiting for answer...")
        {
       	  Acronym8.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym8.transform.parent.gameObject.SetActive(true);
       	}

       	if(Acronym9.text == "Waiting for answer...")
        {
       	  Acronym9.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym9.transform.parent.gameObject.SetActive(true);
       	}

       	if(Acronym10.text == "Waiting for answer...")
        {
       	  Acronym10.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym10.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym11.text == "Waiting for answer...")
        {
       	  Acronym11.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym11.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym12.text == "Waiting for answer...")
        {
       	  Acronym12.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym12.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym13.text == "Waiting for answer...")
        {
       	  Acronym13.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym13.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym14.text == "Waiting for answer...")
        {
       	  Acronym14.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym14.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym15.text == "Waiting for answer...")
        {
       	  Acronym15.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym15.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym16.text == "Waiting for answer...")
        {
       	  Acronym16.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym16.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym17.text == "Waiting for answer...")
        {
       	  Acronym17.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym17.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym18.text == "Waiting for answer...")
        {
       	  Acronym18.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym18.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym19.text == "Waiting for answer...")
        {
       	  Acronym19.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym19.transform.parent.gameObject.SetActive(true);
       	}
       	if(Acronym20.text == "Waiting for answer...")
        {
       	  Acronym20.transform.parent.gameObject.SetActive(false);
       	} else {
       	  Acronym20.transform.parent.gameObject.SetActive(true);
       	}
}

/// <summary>
/// Loads the Lobby scene directly; no leave-room request is sent from here.
/// </summary>
public void OnLeaveButtonClick()
{
    SceneManager.LoadScene("Lobby");
}



/// <summary>
/// Runs on each tick: refreshes the scoreboard, copies TheClock into localTimer, and resets the
/// answer labels when the clock reads 0.
/// </summary>
private void UpdateTimerDisplay()
{
    // ✅ Scoreboard
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: SmartFoxServer connection or room is null.");
        return;
    }
    // The scoreboard refreshes on every tick, even when TheClock is absent.
    DisplayAllPNTZPoints();


    Room room = sfs.LastJoinedRoom;
    RoomVariable clockVar = room.GetVariable("TheClock");
    if (clockVar != null)
    {
        int clockTime = clockVar.GetIntValue();

        // A clock of 90 marks a new round; the positive-value branch below then sets the same
        // value again.
        if(clockTime == 90) {
            localTimer = 90f;

        }

        // Any positive clock overrides the local countdown, so the server value wins whenever one
        // is present.
        if (clockTime > 0) {
            localTimer = clockTime;
            if (clockTime < 1)
            {
            	BringItBack.SetActive(true);
             showAnswers.SetActive(false);
             votingRound.SetActive(false);
             StartNextRound();
            }


        }
        // At exactly 0 the answer labels are reset and the input panel is shown. Because this runs
        // on every tick, it repeats about three times a second while the clock stays at 0.
        if (clockTime == 0)
        {

            ResetGameRound(); // 🔄 Reset round when time runs out
            BringItBack.SetActive(true);
        }
    }
}

/// <summary>
/// Clears the round in the room and locally: nulls the forty owner and answer variables, resets the
/// labels and panels, and asks the extension for the clock.
/// </summary>
private void StartNextRound()
{
    Debug.Log("🔄 [DEBUG] Resetting for Next Round...");

    // ✅ Ensure SmartFoxServer is connected
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: SmartFoxServer connection or room is null.");
        return;
    }

    // Owners and answers go out in one request so they clear together. SaveRoomVariables treats a
    // missing or null slot as free, so the slots become claimable again.
    Room room = sfs.LastJoinedRoom;

    // ✅ Create a new list of room variables to reset
    List<RoomVariable> roomVariables = new List<RoomVariable>();

    // ✅ Reset "VoteOwner" variables
    roomVariables.Add(new SFSRoomVariable("V1Owner", null));
    roomVariables.Add(new SFSRoomVariable("V2Owner", null));
    roomVariables.Add(new SFSRoomVariable("V3Owner", null));
    roomVariables.Add(new SFSRoomVariable("V4Owner", null));
    roomVariables.Add(new SFSRoomVariable("V5Owner", null));
    roomVariables.Add(new SFSRoomVariable("V6Owner", null));
    roomVariables.Add(new SFSRoomVariable("V7Owner", null));
    roomVariables.Add(new SFSRoomVariable("V8Owner", null));
    roomVariables.Add(new SFSRoomVariable("V9Owner", null));
    roomVariables.Add(new SFSRoomVariable("V10Owner", null));
    roomVariables.Add(new SFSRoomVariable("V11Owner", null));
    roomVariables.Add(new SFSRoomVariable("V12Owner", null));
    roomVariables.Add(new SFSRoomVariable("V13Owner", null));
    roomVariables.Add(new SFSRoomVariable("V14Owner", null));
    roomVariables.Add(new SFSRoomVariable("V15Owner", null));
    roomVariables.Add(new SFSRoomVariable("V16Owner", null));
    roomVariables.Add(new SFSRoomVariable("V17Owner", null));
    roomVariables.Add(new SFSRoomVariable("V18Owner", null));
    roomVariables.Add(new SFSRoomVariable("V19Owner", null));
    roomVariables.Add(new SFSRoomVariable("V20Owner", null));
    

    // ✅ Reset "Variable"- Player's answer
    roomVariables.Add(new SFSRoomVariable("Variable1", null));
    roomVariables.Add(new SFSRoomVariable("Variable2", null));
    roomVariables.Add(new SFSRoomVariable("Variable3", null));
    roomVariables.Add(new SFSRoomVariable("Variable4", null));
    roomVariables.Add(new SFSRoomVariable("Variable5", null));
    roomVariables.Add(new SFSRoomVariable("Variable6", null));
    roomVariables.Add(new SFSRoomVariable("Variable7", null));
    roomVariables.Add(new SFSRoomVariable("Variable8", null));
    roomVariables.Add(new SFSRoomVariable("Variable9", null));
    roomVariables.Add(new SFSRoomVariable("Variable10", null));
    roomVariables.Add(new SFSRoomVariable("Variable11", null));
    roomVariables.Add(new SFSRoomVariable("Variable12", null));
    roomVariables.Add(new SFSRoomVariable("Variable13", null));
    roomVariables.Add(new SFSRoomVariable("Variable14", null));
    roomVariables.Add(new SFSRoomVariable("Variable15", null));
    roomVariables.Add(new SFSRoomVariable("Variable16", null));
    roomVariables.Add(new SFSRoomVariable("Variable17", null));
    roomVariables.Add(new SFSRoomVariable("Variable18", null));
    roomVariables.Add(new SFSRoomVariable("Variable19", null));
    roomVariables.Add(new SFSRoomVariable("Variable20", null));

      // ✅ Re-enable Button1
    Button button1 = GameObject.Find("Button1")?.GetComponent<Button>();
    // Button1 is found by name among active objects only; if it is missing or inactive, this step
    // is skipped.
    if (button1 != null)
    {
    button1.interactable = true;
    }

    // ✅ Send request to update room variables
    sfs.Send(new SetRoomVariablesRequest(roomVariables));
    Debug.Log("📡 [DEBUG] Cleared all answer variables for the new round.");

    // ✅ Reset UI Elements
    output.text = "Waiting for answer...";
    // Labels go back to the exact placeholder, which both the hide rule in LoadAnswersIntoButtons
    // and the check in SubmitVote treat as no answer.
    Acronym2.text = "Waiting for answer...";
    Acronym3.text = "Waiting for answer...";
    Acronym4.text = "Waiting for answer...";
    Acronym5.text = "Waiting for answer...";
    Acronym6.text = "Waiting for answer...";
    Acronym7.text = "Waiting for answer...";
    Acronym8.text = "Waiting for answer...";
    Acronym9.text = "Waiting for answer...";
    Acronym10.text = "Waiting for answer...";
    Acronym11.text = "Waiting for answer...";
    Acronym12.text = "Waiting for answer...";
    Acronym13.text = "Waiting for answer...";
    Acronym14.text = "Waiting for answer...";
    Acronym15.text = "Waiting for answer...";
    Acronym16.text = "Waiting for answer...";
    Acronym17.text = "Waiting for answer...";
    Acronym18.text = "Waiting for answer...";
    Acronym19.text = "Waiting for answer...";
    Acronym20.text = "Waiting for answer...";
    userName.text = "";

    // ✅ Show input field again
    BringItBack.SetActive(true);
    votingRound.SetActive(false);

    Debug.Log("📡 Requesting new clock time from server...");
    // Sends GetClockTime to the room extension with an empty payload.
    sfs.Send(new ExtensionRequest("GetClockTime", new SFSObject(), room)); 

    // Invoke finds the method by its name string, so renaming FetchRoomVariables breaks this
    // refresh one second later.
    Invoke("FetchRoomVariables", 1.0f); // ✅ Ensure UI loads fresh data

}

/// <summary>
/// Refreshes the clock-driven UI and posts an italic join notice to chat.
/// </summary>
private void OnUserEnterRoom(BaseEvent evt)
    {
        User user = (User)evt.Params["user"];

        // ✅ Refresh UI to show user has joined
        FetchRoomVariables();
        PrintSystemMessage($"{user.Name} joined the game.");
    }
/// <summary>
/// Counts PNTZ_ room variables as players, e.g. PNTZ_alpha and PNTZ_beta give Players: 2. A user
/// without a score variable is not counted.
/// </summary>
private void UpdatePlayerCount()
{
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: SmartFoxServer connection or room is null.");
        return;
    }

    Room room = sfs.LastJoinedRoom;

    int playerCount = 0;
    foreach (RoomVariable roomVar in room.GetVariables())
    {
        if (roomVar.Name.StartsWith("PNTZ_"))
        {
            playerCount += 1;
        }
    }
    
        if (PointsTracker != null)
        {
            PointsTracker.text = $"Players: {playerCount}";
        }
    

    Debug.Log($"📊 [DEBUG] Updated Player Count: {playerCount}");
}

/// <summary>
/// ✅ Updates the UI with the vote count of each player who received votes
/// </summary>
private void UpdateVoteTracking()
{
    // Tallies Voted_ variables by the author they name. For example, Voted_a and Voted_b both
    // holding alpha produce the line alpha: 2 votes.
    Room room = sfs?.LastJoinedRoom;
    if (room == null)
    {
        Debug.LogError("❌ ERROR: No room found in UpdateVoteTracking!");
        return;
    }

    Debug.Log("📊 [DEBUG] Updating vote tracking...");

    Dictionary<string, int> voteCounts = new Dictionary<string, int>();
    string voteText = "🗳️ Votes:\n";

    // ✅ Tally votes from Voted_<Player> variables
    foreach (RoomVariable roomVar in room.GetVariables())
    {
        if (roomVar.Name.StartsWith("Voted_"))
        {
            string votedFor = roomVar.GetStringValue();
            Debug.Log($"🗳️ {roomVar.Name} -> {votedFor}");

            // The first time an author is seen, the count starts at 0 before the increment.
            if (!voteCounts.ContainsKey(votedFor))
            {
                voteCounts[votedFor] = 0;
            }
            voteCounts[votedFor]++;
        }
    }

    // ✅ Show every entry that received votes
    foreach (var kvp in voteCounts)
    {
        // Writes one line per author; Dictionary gives no guaranteed order, so the lines may
        // appear in any order.
        voteText += $"{kvp.Key}: {kvp.Value} votes\n";
    }


    // ✅ Ensure UI element is assigned
    if (VotedList != null)
    {
        VotedList.text = voteText;
    }

    Debug.Log(voteText);
    
}


/// <summary>
/// ✅ Displays all players' PNTZ points, filtering out zero values
/// </summary>
public void DisplayAllPNTZPoints()
{
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: Not connected or no active room!");
        return;
    }
    // Checked before the loop, so a missing label stops the whole refresh and not just the final
    // assignment.
    if (AcroPoints == null)
    {
        Debug.LogError("❌ ERROR: AcroPoints is not assigned in the Inspector!");
        return;
    }

    Room room = sfs.LastJoinedRoom;
    string pointsDisplay = ""; // ✅ Store formatted point data

    // ✅ Gather all PNTZ_ variables and format the display
    foreach (RoomVariable roomVar in room.GetVariables())
    {
        if (roomVar.Name.StartsWith("PNTZ_"))
        {
            string username = roomVar.Name.Replace("PNTZ_", ""); // ✅ Extract username
            int points = roomVar.GetIntValue();

            // ✅ Only add to the string if the player has more than 0 points
            if (points > 0)
            {
                // Scores of zero or below are left out, and an empty result clears the label.
                pointsDisplay += $"{points} {username}\n"; // ✅ Must have `\n` AFTER each line for readability
            }
        }
    }

    // ✅ Ensure UI updates with the formatted points list
    AcroPoints.text = pointsDisplay;
}

/// <summary>
/// Only the leave panel is closed; every other panel keeps its state.
/// </summary>
protected override void HideModals() 
    {
        leavePanel.Hide();
    }
/// <summary>
/// Called on every frame from Update and one second after a round reset. Each branch acts on every
/// frame for which TheClock holds its value.
/// </summary>
private void FetchRoomVariables()
{
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        return;
    }

    Room room = sfs.LastJoinedRoom;
    if (room.ContainsVariable("Variable1"))
    {
        // Slot 1 is refreshed here as well, separately from LoadAnswersIntoButtons.
        string answer1 = room.GetVariable("Variable1")?.GetStringValue();
        output.text = !string.IsNullOrEmpty(answer1) ? answer1 : "Waiting for answer...";
    }

    if (room.ContainsVariable("rage"))
    {
        string TheRage = room.GetVariable("rage")?.GetStringValue();
      

        // The prompt shows the title at clock 89 and above, a blank at 88 and the rage letters at
        // 85. At other values it keeps whatever was set last.
        if (!string.IsNullOrEmpty(TheRage))
        {
        // TheClock is read without a ContainsVariable check, so this branch expects it to exist
        // whenever rage is set.
        int ClockToCheck = room.GetVariable("TheClock").GetIntValue();
           if (ClockToCheck > 89)
            {
                MainGameAcro.text = "ACRO RAGE";
            }
        else if (ClockToCheck == 89)
            { 
                MainGameAcro.text = "ACRO RAGE";
            }
            else if (ClockToCheck == 88)
            { 
                MainGameAcro.text = "";
            }
            else if(ClockToCheck == 85)
            {
            MainGameAcro.text = TheRage;

            }


        }


    }


    if (room.ContainsVariable("TheClock"))
    {
         int ClockToCheck = room.GetVariable("TheClock").GetIntValue();

            // The timeline runs down from 90: blank at 90 and above, two prompt lines at 88 and
            // 87, GO at 86, a 60s answer phase from 85, voting announced at 23 and opened at 22,
            // and Time's Up at 1. Clock 89 matches no branch, so the blank from 90 remains.
            if (ClockToCheck > 89)
            {
                TimerDisplay.text = "";
            }
            else if (ClockToCheck == 88)
            {
                TimerDisplay.text = "Create 4 words";
                BringItBack.SetActive(true);
            }
            else if (ClockToCheck == 87)
            {
                TimerDisplay.text = "with random letters";
            }
            else if (ClockToCheck == 86)
            {
                TimerDisplay.text = "";
                LCDDisplay.SetActive(true);
                TimerDisplay.text = "GO!";
            }


            

            else if (ClockToCheck == 84)
            {
                TimerDisplay.text = "Time: 60s";
            }
            else if (ClockToCheck == 1)
            {
                // Clock 1 hides voting, clears the prompt and calls StartNextRound, which nulls
                // every answer and owner variable.
                TimerDisplay.text = "Time's Up!";
                votingRound.SetActive(false);
                MainGameAcro.text = "";
                StartNextRound();
            }
            else if (ClockToCheck == 22)
            {
                // The == 22 test comes before the under-23 branch, so 22 opens voting but leaves
                // the timer text set at 23.
                Waiting4Players.SetActive(false);
                votingRound.SetActive(true);
            }

            else if (ClockToCheck == 85)
            {
                TimerDisplay.text = "Time: 60s";
                LCDDisplay.SetActive(true);
            
                // The search includes inactive objects, so every Button it returns is made
                // interactable, hidden ones included.
                Button[] allButtons = GameObject.FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                Debug.Log("Found " + allButtons.Length + " buttons.");

                foreach (Button btn in allButtons)
                {
                    btn.interactable = true; // ✅ Forcefully enable all buttons
                }
            }
            else if(ClockToCheck < 84 && ClockToCheck > 24)
            {
                // Maps clock 83 to 25 onto 59 to 1 seconds of answer time, e.g. clock 54 shows
                // Time: 30s. Clock 24 matches no branch.
                int timeLeft = ClockToCheck - 24;
                TimerDisplay.text = $"Time: {timeLeft}s";
            }   
            else if (ClockToCheck == 23)
            {
                TimerDisplay.text = "Time to vote!";
            }
            else if(ClockToCheck < 23 && ClockToCheck  > 0)
            {
                // From 21 down to 2 the raw clock is shown, because 22 and 1 are taken by earlier
                // branches.
                TimerDisplay.text = $"{ClockToCheck}s";
            }         
    }


     if (room.ContainsVariable("HighScore"))
    {
        string HighScore = room.GetVariable("HighScore")?.GetStringValue();
        // HighScore is read as a string and shown exactly as stored.
        HighScoreBetter.text = "HIGH SCORE: " + HighScore;
    }
    

}

/// <summary>
/// Records the local user's vote for slot buttonIndex under Voted_&lt;voter&gt;, then rebuilds the
/// tally from the room variables as this client currently holds them.
/// </summary>
public void AwardPoint(int buttonIndex)
{
    if (sfs == null || sfs.LastJoinedRoom == null)
    {
        Debug.LogError("❌ ERROR: SmartFoxServer connection or room is null.");
        return;
    }

    string voterName = sfs.MySelf.Name;
    Room room = sfs.LastJoinedRoom;

    // ✅ Get the author of the voted answer from "VXOwner"
    if (buttonIndex < 1 || buttonIndex > 20)
    {
        // Indices outside 1 to 20 have no owner variable and are rejected before any lookup.
        Debug.LogWarning("⚠️ Invalid button index in AwardPoint.");
        return;
    }
    string authorOfVote = room.GetVariable($"V{buttonIndex}Owner")?.GetStringValue();

    if (string.IsNullOrEmpty(authorOfVote))
    {
        Debug.LogWarning($"⚠️ No valid answer owner found for button {buttonIndex}.");
        return;
    }

    // ✅ Store the vote under the voter's name (saved as a string)
    string voteKey = "Voted_" + voterName; 
    // There is one key per voter, so a later vote overwrites the earlier one. IsPersistent keeps
    // the variable in the room after its creator leaves.
    SFSRoomVariable voteVar = new SFSRoomVariable(voteKey, authorOfVote)
    {
        IsPersistent = true,
        IsPrivate = false
    };

    var roomVariables = new List<RoomVariable> { voteVar };
    sfs.Send(new SetRoomVariablesRequest(roomVariables));

    Debug.Log($"✅ {voterName} voted for {authorOfVote} (Stored as {voteKey}).");

    // ✅ Refresh UI with updated vote counts
    UpdateVoteTracking();
}

/// <summary>
/// Calls the private SendMessage, not SendChatMessage; both send the trimmed chat text as a public
/// message.
/// </summary>
public void OnSendButtonClick()
    {
        // 🔄 Call the SendMessage function when the button is clicked
        SendMessage();
    }
private void SendMessage()
    {
        if (!string.IsNullOrEmpty(NewChat.text))
        {
            string message = NewChat.text.Trim();

            Debug.Log("Sending Message: " + message);

            // ✅ Log Unicode values correctly
            foreach (char character in message)
            {
                // Logs each character with its UTF-16 code unit as four hex digits, e.g. A logs as
                // 0041.
                Debug.Log(string.Format("Char: {0} | Unicode: {1}", character, ((int)character).ToString("X4")));
            }

            sfs.Send(new PublicMessageRequest(message));

            NewChat.text = ""; // ✅ Clear input field after sending
            NewChat.ActivateInputField(); // ✅ Ensure user can immediately type again
            NewChat.Select(); // ✅ Keep focus for continuous typing
        }
    }
/// <summary>
/// Resets only this client: restores the placeholders, clears the answer field and asks for the
/// clock. Unlike StartNextRound it sends no room-variable changes, so stored answers remain and can
/// refill the labels on the next update.
/// </summary>
private void ResetGameRound() {
    Debug.Log("🔄 [DEBUG] Resetting Game Round...");

   output.text= "Waiting for answer...";
   Acronym2.text= "Waiting for answer...";
   Acronym3.text= "Waiting for answer...";
   Acronym4.text= "Waiting for answer...";
   Acronym5.text= "Waiting for answer...";
   Acronym6.text= "Waiting for answer...";
   Acronym7.text= "Waiting for answer...";
   Acronym8.text= "Waiting for answer...";
   Acronym9.text= "Waiting for answer...";
   Acronym10.text= "Waiting for answer...";
   Acronym11.text= "Waiting for answer...";
   Acronym12.text= "Waiting for answer...";
   Acronym13.text= "Waiting for answer...";
   Acronym14.text= "Waiting for answer...";
   Acronym15.text= "Waiting for answer...";
   Acronym16.text= "Waiting for answer...";
   Acronym17.text= "Waiting for answer...";
   Acronym18.text= "Waiting for answer...";
   Acronym19.text= "Waiting for answer...";
   Acronym20.text= "Waiting for answer...";
   userName.text = "";

   // ✅ Show input field again
BringItBack.SetActive(true);
sfs.Send(new ExtensionRequest("GetClockTime", new SFSObject(), sfs.LastJoinedRoom)); 
// Same delayed refresh by method name as in StartNextRound.
Invoke("FetchRoomVariables", 1.0f); // ✅ Ensure UI loads fresh data
}

    /// <summary>
    /// Registered for BUDDY_ADD, but the body is empty, so adding a buddy has no visible effect
    /// here.
    /// </summary>
    public void OnBuddyAdd(BaseEvent evt)
    {
      
    }
    /// <summary>
    /// Posts a leave notice; unlike the join handler, it does not refresh the UI.
    /// </summary>
    private void OnUserExitRoom(BaseEvent evt)
    {
        User user = (User)evt.Params["user"];
        PrintSystemMessage($"{user.Name} left the game.");
    }

/// <summary>
/// ✅ **Sends a chat message**
/// </summary>
    public void SendChatMessage()
    {
        // Returns without sending when the field is unassigned or holds only whitespace; the same
        // trim is used for the check and for the sent text.
        if (NewChat == null)
        {
            Debug.LogError("❌ ERROR: NewChat (TMP_InputField) is not assigned in the Inspector!");
            return;
        }

        if (string.IsNullOrEmpty(NewChat.text.Trim()))
        {
            Debug.LogWarning("⚠️ WARNING: Message input is empty.");
            return;
        }

        string message = NewChat.text.Trim();
        Debug.Log("📩 Sending Message: " + message);

        // ✅ Send chat message to SmartFoxServer
        sfs.Send(new PublicMessageRequest(message));

        // ✅ Clear input field after sending
        NewChat.text = "";
        NewChat.ActivateInputField(); // ✅ Keeps focus in the input field for continuous typing
    }

/// <summary>
/// ✅ **Handles incoming chat messages**
/// </summary>
private void OnPublicMessage(BaseEvent evt)
{
    // Casts the sender and message params directly and appends the message with the sender's name
    // in bold gold. Setting verticalNormalizedPosition to 0 moves the ScrollRect to its bottom.
    User sender = (User)evt.Params["sender"];
    string message = (string)evt.Params["message"];

    Debug.Log("Received Message: " + message);

    // ✅ Log Unicode values correctly
    foreach (char character in message)
    {
        Debug.Log(string.Format("Char: {0} | Unicode: {1}", character, ((int)character).ToString("X4")));
    }


    // ✅ Append message to chat log
    chatTextArea.text += $"<color=#ffcc00><b>{sender.Name}:</b></color> {message}\n";

    // ✅ Auto-scroll to the bottom when a new message arrives
    chatScrollView.verticalNormalizedPosition = 0f;
}

/// <summary>
/// ✅ **Prints plain system messages (for user join/leave notifications)**
/// </summary>
private void PrintSystemMessage(string message)
{
    // System notices are white italics in the same chat text as messages, and the view is not
    // scrolled for them.
    chatTextArea.text += $"<color=#ffffff><i>{message}</i></color>\n";
}

/// <summary>
/// Every event added here needs a matching removal in RemoveSmartFoxListeners, or the client keeps
/// calling into this controller after it is destroyed.
/// </summary>
private void AddSmartFoxListeners()
    {
       // 👇 Receive Public Chat Messages
        sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);

        sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);  // New user joins
        sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);    // User leaves
        sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate); // Listen for updates
        //Buddy messages/Sys messages
        sfs.AddEventListener(SFSBuddyEvent.BUDDY_MESSAGE, OnBuddyMessage);
        sfs.AddEventListener(SFSBuddyEvent.BUDDY_ADD, OnBuddyAdd);
            
            
    }

    /// <summary>
    /// ✅ **Handles incoming buddy messages**
    /// </summary>
    public void OnBuddyMessage(BaseEvent evt)
    {
        // ✅ Extract the BuddyChatMessage object from event params
        BuddyChatMessage buddyMessage = BuddyChatHistoryManager.AddMessage(evt.Params);

        // ✅ Track unread messages
        BuddyChatHistoryManager.IncreaseUnreadMessagesCount(buddyMessage.buddyName);

        // ✅ Show buddy message in chat UI
        chatTextArea.text += $"<color=#ffcc00><b>[Buddy] {buddyMessage.buddyName}:</b></color> {buddyMessage.message}\n";

        // ✅ Ensure UI updates correctly
        Canvas.ForceUpdateCanvases();
        // ForceUpdateCanvases runs first, so the layout includes the added text before the scroll
        // to the latest line.
        chatScrollView.verticalNormalizedPosition = 0f; // Auto-scroll to latest message
    }
    // ✅ **Remove event listeners when leaving the scene**
    protected override void RemoveSmartFoxListeners()
    {
        // Unlike AddSmartFoxListeners this is null-guarded, so it returns quietly when no client
        // was obtained.
        if (sfs != null)
        {
            sfs.RemoveEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.RemoveEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.RemoveEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.RemoveEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
            sfs.RemoveEventListener(SFSBuddyEvent.BUDDY_MESSAGE, OnBuddyMessage);
            sfs.RemoveEventListener(SFSBuddyEvent.BUDDY_ADD, OnBuddyAdd);
        }
    }

}
