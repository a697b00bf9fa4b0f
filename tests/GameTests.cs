/*
 * Exercises the game scene end to end: each test enters a game as alice, often with a second
 * connected client named bob, and drives the scene through server console commands, room variables
 * and simulated clicks, typing and keys. It then waits for, or asserts on, the shown texts and the
 * room variables either client sees. Clock moves the server's round clock and waits until alice's
 * client has the new value before running a frame, so the checks after it read the display for
 * that exact second. BobAnswered builds the shared start of the voting tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameTests : GameTest
{
    /// <summary>
    /// Reads a room variable as alice's client holds it, in the room it joined last; the
    /// null-conditional gives null when the variable is absent, which lets tests wait for a
    /// variable to appear or be cleared.
    /// </summary>
    static string Mine(string name) => GlobalManager.Instance.GetSfsClient().LastJoinedRoom.GetVariable(name)?.GetStringValue();

    /// <summary>Sets the round clock from the server's console and runs the frame that shows it.</summary>
    void Clock(int seconds)
    {
        Server.Command("set TheClock " + seconds);
        // The command reaches the server first, so waiting here makes the next frame render the
        // new second rather than the previous one.
        Until(() => Mine("TheClock") == seconds.ToString());
        Player.Frames(0);
    }

    /// <summary>
    /// Both variables go in one request, named from the slot number: slot 2 sets V2Owner and
    /// Variable2.
    /// </summary>
    static void Answer(SmartFox player, int slot, string owner, string answer) =>
        player.Send(new SetRoomVariablesRequest(new List<RoomVariable> { new SFSRoomVariable($"V{slot}Owner", owner), new SFSRoomVariable($"Variable{slot}", answer) }));

    /// <summary>bob has answered in slot 1, and the voting round (shown at 22) is on for alice.</summary>
    (GameSceneController, SmartFox) BobAnswered()
    {
        var bob = OtherPlayer("bob");
        var game = EnterGame("alice");
        Answer(bob, 1, "bob", "Big Red Dogs Eat");
        // Waits until alice sees bob's answer before moving the clock, so the round enters voting
        // with slot 1 filled.
        Until(() => game.output.text == "Big Red Dogs Eat");
        Clock(22);
        Clock(20);
        return (game, bob);
    }

    [Fact]
    public void TheRoundClockDrivesTheDisplay()
    {
        var game = EnterGame("alice");
        Clock(88);
        Assert.Equal("Create 4 words", game.TimerDisplay.text);
        Assert.True(game.BringItBack.activeSelf);
        Clock(87);
        Assert.Equal("with random letters", game.TimerDisplay.text);
        Clock(86);
        Assert.Equal("GO!", game.TimerDisplay.text);
        Assert.True(game.LCDDisplay.activeSelf);
        Clock(85);
        // At 85 the main display shows the round's letters, read from the rage room variable.
        Assert.Equal(Mine("rage"), game.MainGameAcro.text);
        Clock(50);
        // The test expects 26 at a clock of 50, so the writing countdown reads 24 less than the
        // round clock.
        Assert.Equal("Time: 26s", game.TimerDisplay.text);
        Clock(23);
        Assert.Equal("Time to vote!", game.TimerDisplay.text);
        Clock(22);
        Assert.True(game.votingRound.activeSelf);
        Assert.False(game.Waiting4Players.activeSelf);
        Clock(10);
        // During voting the display shows the round clock itself.
        Assert.Equal("10s", game.TimerDisplay.text);
        Server.Command("set HighScore 40");
        Until(() => game.HighScoreBetter.text == "HIGH SCORE: 40");
    }

    [Fact]
    public void AnAnswerTakesTheFirstFreeSlotAndShowsOnEveryPlayersButtons()
    {
        var bob = OtherPlayer("bob");
        var game = EnterGame("alice");
        Clock(88);
        // Clicking with nothing typed must publish nothing; after 0.2 seconds bob still sees slot
        // 1 empty.
        Run("click SaveRoomVariables");
        Player.Frames(0.2);
        Assert.Null(Variable(bob, "Variable1"));

        Run("type userName Big Red Dogs Eat");
        Run("click SaveRoomVariables");
        Assert.Equal("", game.userName.text);
        // Waits that read bob's view pass bob to Until, as they do throughout these tests.
        Until(() => Variable(bob, "Variable1") == "Big Red Dogs Eat", bob);
        Assert.Equal("alice", Variable(bob, "V1Owner"));

        // With slot 1 taken, bob answers in slot 2; only the button groups of filled slots are
        // shown, so slot 3 stays hidden.
        Answer(bob, 2, "bob", "Bring Raw Dough Early");
        Until(() => game.Acronym2.text == "Bring Raw Dough Early");
        Assert.True(game.Acronym2.transform.parent.gameObject.activeSelf);
        Assert.False(game.Acronym3.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void AVoteStoresTheAuthorAndRefusesAWaitingSlot()
    {
        var (game, _) = BobAnswered();
        // Slot 2 holds no answer, so this vote is refused and no VOTED_alice variable appears.
        Run("click SubmitVote 2");
        Player.Frames(0.2);
        Assert.Null(Mine("VOTED_alice"));

        Run("click SubmitVote 1");
        // The vote stores the author of slot 1, not the answer text, and closes the voting panel.
        Until(() => Mine("VOTED_alice") == "bob");
        Assert.False(game.votingRound.activeSelf);
    }

    [Fact]
    public void AwardPointStoresTheVoteAndTalliesTheRoomsVotes()
    {
        var (game, bob) = BobAnswered();
        // Bob's vote goes straight into the room under Voted_bob, so the tally has one vote in
        // place before alice acts.
        bob.Send(new SetRoomVariablesRequest(new List<RoomVariable> { new SFSRoomVariable("Voted_bob", "bob") }));
        Until(() => Mine("Voted_bob") != null);
        Run("click AwardPoint 1");
        // The list is checked right after the click and already holds one vote for bob, so it is
        // built from votes in the room, before alice's own vote comes back.
        Assert.Equal("🗳️ Votes:\nbob: 1 votes\n", game.VotedList.text);
        Until(() => Mine("Voted_alice") == "bob");
    }

    [Fact]
    public void APointGoesToTheAuthorAndTheScoreboardShowsIt()
    {
        var (game, _) = BobAnswered();
        Run("click Vote Button1");
        // The point lands in PNTZ_bob as a string, and the scoreboard lists points before the
        // name, one player per line.
        Until(() => Mine("PNTZ_bob") == "1" && game.AcroPoints.text == "1 bob\n");
        Assert.Equal("Players: 2", game.PointsTracker.text);
    }

    [Fact]
    public void TheNextRoundClearsTheAnswers()
    {
        var (game, bob) = BobAnswered();
        // A clock of 1 ends the round: the display says time is up, the answer area resets, and
        // the server removes slot 1's variables.
        Clock(1);
        Assert.Equal("Time's Up!", game.TimerDisplay.text);
        Assert.Equal("Waiting for answer...", game.output.text);
        Until(() => Variable(bob, "Variable1") == null && Variable(bob, "V1Owner") == null, bob);
    }

    [Fact]
    public void ChatGoesToEveryPlayerByButtonEnterAndMethod()
    {
        var bob = OtherPlayer("bob");
        var heard = new List<string>();
        bob.AddEventListener(SFSEvent.PUBLIC_MESSAGE, evt => heard.Add((string)evt.Params["message"]));
        var game = EnterGame("alice");
        // Sent with an empty field, so bob should hear only the three later messages.
        Run("click sendButton");
        Run("type NewChat hello all");
        Run("click sendButton");
        Run("type NewChat by enter");
        Run("key Return");
        Run("type NewChat by method");
        Run("click OnSendButtonClick");
        Until(() => heard.Count == 3, bob);
        Assert.Equal(new[] { "hello all", "by enter", "by method" }, heard);
        Until(() => game.chatTextArea.text.Contains("<b>alice:</b></color> by method"));
        // Alice's own line comes first, coloured and bold, which also shows the empty send added
        // nothing.
        Assert.StartsWith("<color=#ffcc00><b>alice:</b></color> hello all\n", game.chatTextArea.text);
    }

    [Fact]
    public void ABuddyMessageShowsInTheChat()
    {
        var game = EnterGame("alice");
        Assert.Equal("sent to alice", Server.Command("buddy carol alice hi there"));
        Until(() => game.chatTextArea.text.Contains("<b>[Buddy] carol:</b></color> hi there"));
    }

    [Fact]
    public void OthersSeeAPlayerJoinAndLeave()
    {
        var game = EnterGame("alice");
        var bob = new TcpClient("127.0.0.1", Server.GamePort);
        // Bob joins by writing one JSON login line straight to the game port, with no client
        // library; closing the socket is what makes him leave.
        new StreamWriter(bob.GetStream()) { AutoFlush = true }.WriteLine($"{{\"t\":\"login\",\"zone\":\"{Zone}\",\"user\":\"bob\"}}");
        Until(() => game.chatTextArea.text.Contains("bob joined the game."));
        bob.Close();
        Until(() => game.chatTextArea.text.Contains("bob left the game."));
    }

    [Fact]
    public void TheLeavePanelHidesOnEscapeAndItsConfirmGoesToTheLobby()
    {
        EnterGame("alice");
        Run("click Show");
        Assert.True(Shown("leavePanel"));
        // Escape hides the panel without leaving; only the confirm click goes to the lobby.
        Run("key Escape");
        Assert.False(Shown("leavePanel"));
        Run("click OnLeaveGameConfirmClick");
        Until(() => SceneManager.CurrentScene == "Lobby");
    }

    [Fact]
    public void TheLinksOpenTheirAddressesAndQuitEndsTheProgram()
    {
        EnterGame("alice");
        var printed = new StringWriter();
        var console = Console.Out;
        // Output is captured just around the two clicks and restored before asserting, since
        // opening an address shows here as a printed line.
        Console.SetOut(printed);
        Run("click OpenDiscord");
        Run("click OpenWebsite");
        Console.SetOut(console);
        Assert.Equal("Open URL: https://discord.gg/EXAMPLE\nOpen URL: https://wordgame.example\n", printed.ToString());
        bool quit = false;
        Application.quitting += () => quit = true;
        Run("click QuitApp");
        Assert.True(quit);
    }
}
