/*
 * Plays CalculatorGame end to end through Player, the way the terminal host does. Load or Started
 * builds a game; each Player.Frame call feeds one frame's elapsed seconds, typed text and pressed
 * keys to Update; and the assertions read captions, colours, slider values and the speaker back
 * out of the game's fields. PlayerPrefs is reset to best score 0 with sound on before each load,
 * except where a test sets its own values. Answer reads the equation on screen, solves it with
 * RunStateTests.Solve and types the result, so no test needs to know which equation was drawn.
 */
using System.Collections.Generic;
using System.Linq;
using JuicyCalculator.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static JuicyCalculator.Example.Player;

namespace JuicyCalculator.Tests
{
    // The stand-in's Input, Time and PlayerPrefs are shared, so these tests stay in one class, which xunit
    // runs one test at a time.
    public sealed class PlayerTests
    {
        /// <summary>
        /// Frame is one 30 fps step. Feedback, 0.34 s, is the pause the tests give the feedback
        /// after an answer so that it ends: the scoring test shows it is still running after 0.2 s
        /// and over by 0.4 s.
        /// </summary>
        private const float Frame = 1 / 30f, Feedback = .34f;

        private static CalculatorGame Load()
        {
            // Writes the in-memory prefs, so a best score or mute saved by an earlier test does
            // not reach this game's title screen.
            PlayerPrefs.SetInt("JuicyCalculator.Best", 0);
            PlayerPrefs.SetInt("JuicyCalculator.Mute", 0);
            return Player.Load();
        }

        private static CalculatorGame Started()
        {
            CalculatorGame game = Load();
            // One frame with Enter down on the title screen starts a run.
            Player.Frame(game, Frame, "", KeyCode.Return);
            return game;
        }

        // Types the answer to the equation on screen, moved by offset, and Enter in one frame.
        private static void Answer(CalculatorGame game, int offset)
        {
            // Typing the number and pressing Enter in the same frame relies on Update taking the
            // typed text before it acts on Return.
            Player.Frame(game, Frame, (RunStateTests.Solve(Shown(game, "equation")) + offset).ToString(), KeyCode.Return);
        }

        [Fact]
        public void TitleScreenShowsRulesBestScoreAndSoundSetting()
        {
            PlayerPrefs.SetInt("JuicyCalculator.Best", 400);
            PlayerPrefs.SetInt("JuicyCalculator.Mute", 1);
            // Calls Player.Load directly, so the values set just above are kept.
            CalculatorGame game = Player.Load();
            Assert.True(Active(game, "overlay"));
            Assert.False(Active(game, "device"));
            Assert.StartsWith("Solve as many equations as you can in 60 seconds.", Shown(game, "overlayCopy"));
            Assert.EndsWith("BEST SCORE   400", Shown(game, "overlayCopy"));
            Assert.Equal(new[] { "Sound off", "READY?" }, new[] { Shown(game, "muteLabel"), Shown(game, "equation") });
        }

        [Fact]
        public void EnterStartsARun()
        {
            CalculatorGame game = Started();
            Assert.False(Active(game, "overlay"));
            Assert.True(Active(game, "device"));
            Assert.Matches(@"^\d+ [-+×] \d+ = \?$", Shown(game, "equation"));
            Assert.Equal(new[] { "-", "0", "×1", "3 / 3", "60 s" }, new[] { "entry", "score", "combo", "life", "seconds" }.Select(name => Shown(game, name)));
        }

        [Fact]
        public void TypingEditsTheEntryAndBouncesTheKey()
        {
            CalculatorGame game = Started();
            List<string> entries = new List<string>();
            // Expected entries: "1234" keeps only "123"; Backspace drops one digit; Escape clears
            // the entry, which then shows "-"; the leading zero of "07" is dropped; Delete also
            // clears; PressKey("5") types like a click.
            Player.Frame(game, Frame, "1234"); entries.Add(Shown(game, "entry"));
            Player.Frame(game, Frame, "", KeyCode.Backspace); entries.Add(Shown(game, "entry"));
            Player.Frame(game, Frame, "", KeyCode.Escape); entries.Add(Shown(game, "entry"));
            Player.Frame(game, Frame, "07"); entries.Add(Shown(game, "entry"));
            Player.Frame(game, Frame, "", KeyCode.Delete); entries.Add(Shown(game, "entry"));
            game.PressKey("5"); entries.Add(Shown(game, "entry"));
            Assert.Equal(new[] { "123", "12", "-", "7", "-", "5" }, entries);
            RectTransform key = Player.Part<List<RectTransform>>(game, "keys").Single(each => each.name == "Key 5");
            // One 1/30 s frame after the press the key is still squashed below scale 1, and a 0.2
            // s frame brings it back to exactly 1.
            Player.Frame(game, Frame, "");
            Assert.True(key.localScale.x < 1);
            Player.Frame(game, .2f, "");
            Assert.Equal(1, key.localScale.x);
        }

        [Fact]
        public void RightAnswersScoreIgnorePressesDuringFeedbackAndBringTheNextEquation()
        {
            CalculatorGame game = Started();
            // Spends 10 s first, so the third answer's +3 SEC is not capped at the 60 s starting
            // time.
            Player.Frame(game, 10, "");
            List<string> feedback = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                string shown = Shown(game, "equation");
                Answer(game, 0);
                feedback.Add(Shown(game, "feedback"));
                string entry = Shown(game, "entry");
                // While the feedback is running, typed digits and Escape change neither the
                // equation nor the entry; the second 0.2 s frame ends it, bringing a new equation
                // and an empty entry.
                Player.Frame(game, .2f, "9", KeyCode.Escape);
                Assert.Equal(new[] { shown, entry }, new[] { Shown(game, "equation"), Shown(game, "entry") });
                Player.Frame(game, .2f, "");
                Assert.NotEqual(shown, Shown(game, "equation"));
                Assert.Equal("-", Shown(game, "entry"));
            }
            // 100, 100, then 200 as the third right answer in a row raises the multiplier, for 400
            // with ×2 showing.
            Assert.Equal(new[] { "+100 POINTS", "+100 POINTS", "+200 POINTS   /   +3 SEC" }, feedback);
            Assert.Equal(new[] { "400", "×2" }, new[] { Shown(game, "score"), Shown(game, "combo") });
        }

        [Fact]
        public void WrongAnswerCostsALifeAndEmptyOneCostsNothing()
        {
            CalculatorGame game = Started();
            // Enter with nothing typed only prompts, and no life is lost.
            Player.Frame(game, Frame, "", KeyCode.Return);
            Assert.Equal(new[] { "ENTER AN ANSWER", "3 / 3" }, new[] { Shown(game, "feedback"), Shown(game, "life") });
            int answer = RunStateTests.Solve(Shown(game, "equation"));
            // One more than the answer is wrong: the feedback reveals the answer, a life is lost
            // and the score stays 0.
            Answer(game, 1);
            Assert.Equal(new[] { "ANSWER WAS " + answer, "2 / 3", "0" }, new[] { Shown(game, "feedback"), Shown(game, "life"), Shown(game, "score") });
        }

        [Fact]
        public void ClockTurnsTheMissColourAtTenSecondsAndHealthEasesToLives()
        {
            CalculatorGame game = Started();
            Text seconds = Player.Part<Text>(game, "seconds");
            // With 49.5 s spent, 10.5 s remain and "11 s" shows in the normal ink; 0.5 s more
            // reaches exactly 10 s, where the text and clock fill turn the miss colour and the
            // slider holds 10/60.
            Player.Frame(game, 49.5f, "");
            Assert.Equal("11 s", seconds.text);
            Assert.Equal(Player.Part<Color>(game, "timerInk"), seconds.color);
            Player.Frame(game, .5f, "");
            Assert.Equal("10 s", seconds.text);
            Assert.Equal(Player.Part<Color>(game, "miss"), seconds.color);
            Assert.Equal(Player.Part<Color>(game, "miss"), Player.Part<Image>(game, "clockFill").color);
            Assert.Equal(10 / 60f, Player.Part<Slider>(game, "clock").value, 4);
            Slider health = Player.Part<Slider>(game, "health");
            // After a wrong answer the health slider eases from 1 toward 2/3: 0.1 s later it is
            // between 0.7 and 0.9, and a 1 s frame brings it to 2/3 exactly.
            Answer(game, 1);
            Player.Frame(game, .1f, "");
            Assert.InRange(health.value, .7f, .9f);
            Player.Frame(game, 1, "");
            Assert.Equal(2 / 3f, health.value);
        }

        [Fact]
        public void RunEndsAtZeroLivesOrTimeSavesTheBestAndPlaysAgain()
        {
            CalculatorGame game = Started();
            // Three wrong answers, each followed by the feedback pause, end the run with no lives
            // left.
            for (int i = 0; i < 3; i++) { Answer(game, 1); Player.Frame(game, Feedback, ""); }
            Assert.True(Active(game, "overlay"));
            Assert.False(Active(game, "device"));
            Assert.Equal("Out of lives", Shown(game, "overlayTitle"));
            Assert.StartsWith("0 POINTS    /    BEST 0\n\n0 solved  ·  Longest streak 0", Shown(game, "overlayCopy"));
            Assert.Equal("Play again", Shown(game, "startLabel"));
            // Enter on the end overlay starts a fresh run with full lives and a score of zero.
            Player.Frame(game, Frame, "", KeyCode.Return);
            Assert.Equal(new[] { "3 / 3", "0" }, new[] { Shown(game, "life"), Shown(game, "score") });
            Answer(game, 0);
            // A 61 s frame runs the clock out in one step; 100 beats the stored best of 0, so the
            // copy says NEW BEST, and a newly loaded game reads 100 back from PlayerPrefs.
            Player.Frame(game, 61, "");
            Assert.Equal("Time's up", Shown(game, "overlayTitle"));
            Assert.StartsWith("100 POINTS    /    NEW BEST\n\n1 solved  ·  Longest streak 1", Shown(game, "overlayCopy"));
            Assert.EndsWith("BEST SCORE   100", Shown(Player.Load(), "overlayCopy"));
        }

        [Fact]
        public void SoundButtonSwitchesTheSoundAndKeepsTheSetting()
        {
            CalculatorGame game = Started();
            AudioSource speaker = Player.Part<AudioSource>(game, "speaker");
            // While muted, a typed key leaves the speaker silent, and a newly loaded game also
            // starts muted.
            game.ToggleMute();
            Assert.Equal("Sound off", Shown(game, "muteLabel"));
            Player.Frame(game, Frame, "5");
            Assert.False(speaker.isPlaying);
            Assert.Equal("Sound off", Shown(Player.Load(), "muteLabel"));
            game.ToggleMute();
            Assert.Equal("Sound on", Shown(game, "muteLabel"));
            Assert.True(speaker.isPlaying);
            Assert.Equal("Sound on", Shown(Player.Load(), "muteLabel"));
        }

        [Fact]
        public void TonesPlayForStartKeysAndAnswers()
        {
            CalculatorGame game = Load();
            AudioSource speaker = Player.Part<AudioSource>(game, "speaker");
            List<string> heard = new List<string>();
            // Checks that a clip is playing with at least one sample larger than 0.1 in size, then
            // records the clip's name.
            System.Action hear = () =>
            {
                Assert.True(speaker.isPlaying);
                float[] samples = new float[speaker.clip.samples];
                speaker.clip.GetData(samples, 0);
                Assert.True(samples.Max(sample => System.Math.Abs(sample)) > .1f);
                heard.Add(speaker.clip.name);
            };
            // In order: Enter starts the run, Escape counts as a key press, then a right answer
            // and, after the feedback pause, a wrong one.
            Player.Frame(game, Frame, "", KeyCode.Return); hear();
            Player.Frame(game, Frame, "", KeyCode.Escape); hear();
            Answer(game, 0); hear();
            Player.Frame(game, Feedback, "");
            Answer(game, 1); hear();
            Assert.Equal(new[] { "Start", "Key click", "Correct arpeggio", "Miss" }, heard);
        }
    }
}
