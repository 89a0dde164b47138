/*
 * A timed mental-arithmetic game in Unity, in which CalculatorGame drives the UI, input, sound and
 * animation while RunState holds the rules and scoring of one run. Each frame, Update feeds
 * unscaled time to Animate and RunState.Tick, then routes keyboard digits and commands through
 * PressKey to Act, which edits the typed answer or submits it. Submit has RunState grade the
 * answer and opens a feedback window during which Act ignores input. When Animate closes that
 * window it draws the next equation. Once the run is finished, Update waits for the window to
 * close and calls FinishRun, which saves the best score and shows the overlay again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JuicyCalculator
{
    public sealed class CalculatorGame : MonoBehaviour
    {
        /// <summary>
        /// Seconds the post-answer feedback lasts; while feedbackAge is below it, Act rejects input
        /// and FinishRun is held back.
        /// </summary>
        private const float FeedbackDuration = .34f;

        [SerializeField] private RectTransform stage;
        [SerializeField] private RectTransform device;
        [SerializeField] private RectTransform overlay;
        [SerializeField] private Image screen;
        [SerializeField] private Image flash;
        [SerializeField] private Slider clock;
        [SerializeField] private Slider health;
        [SerializeField] private Image clockFill;
        [SerializeField] private Image healthFill;
        [SerializeField] private Text equation;
        [SerializeField] private Text entry;
        [SerializeField] private Text score;
        [SerializeField] private Text combo;
        [SerializeField] private Text life;
        [SerializeField] private Text seconds;
        [SerializeField] private Text feedback;
        [SerializeField] private Text overlayTitle;
        [SerializeField] private Text overlayCopy;
        [SerializeField] private Text startLabel;
        [SerializeField] private Text muteLabel;
        /// <summary>
        /// Resting positions captured in Awake, so the shake and float offsets in Animate are added
        /// to a fixed base instead of accumulating frame over frame.
        /// </summary>
        private Vector2 deviceRest, feedbackRest;
        [SerializeField] private AudioSource speaker;
        private AudioClip tap, correctTone, wrongTone, startTone;
        [Header("Theme")]
        [SerializeField] private Color ink = Hex(0xfff4e1);
        [SerializeField] private Color mutedInk = Hex(0xdcc2ac);
        [SerializeField] private Color reward = Hex(0xf4b14a);
        [SerializeField] private Color miss = Hex(0xff9b8a);
        [SerializeField] private Color timerInk = Hex(0xffca80);
        [SerializeField] private Color background = Hex(0x30211a);
        [SerializeField] private Color panelColor = Hex(0x4a3023);
        [SerializeField] private Color keyColor = Hex(0x603925);
        [SerializeField] private Color displayColor = Hex(0x271912);
        [SerializeField] private Color keyAccent = Hex(0x794a2e);

        [SerializeField] private List<RectTransform> keys = new List<RectTransform>();
        /// <summary>
        /// Maps each key playing its press squash to the seconds since it was pressed; Animate
        /// removes the entry when the squash ends.
        /// </summary>
        private readonly Dictionary<RectTransform, float> pressed = new Dictionary<RectTransform, float>();
        private RunState run;
        [SerializeField] private Image[] sparks = new Image[24];
        /// <summary>
        /// Submit and Animate index this with sparks.Length, so the serialized sparks array must
        /// keep no more than 24 entries.
        /// </summary>
        private readonly Vector2[] velocities = new Vector2[24];
        private string input = "";
        /// <summary>
        /// correct holds the grade of the last submission and selects colours and motion in
        /// Animate; active is true from StartRun until FinishRun.
        /// </summary>
        private bool correct, active, muted;
        /// <summary>
        /// Starting at FeedbackDuration means no feedback window is open at launch.
        /// </summary>
        private float feedbackAge = FeedbackDuration;
        private int best;
        private float displayedHealth;

        /// <summary>
        /// Unpacks 0xRRGGBB into an opaque colour; the byte casts keep the low eight bits of each
        /// shift, so 0xf4b14a gives 244, 177, 74.
        /// </summary>
        private static Color Hex(int rgb) { return new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255); }

        private void Awake()
        {
            deviceRest = device.anchoredPosition;
            feedbackRest = feedback.rectTransform.anchoredPosition;
            tap = Tone("Key click", .055f, 420, 240);
            correctTone = Tone("Correct arpeggio", .28f, 523, 659, 784);
            wrongTone = Tone("Miss", .23f, 196, 147);
            startTone = Tone("Start", .22f, 392, 523, 659);
            muted = PlayerPrefs.GetInt("JuicyCalculator.Mute", 0) != 0;
            best = PlayerPrefs.GetInt("JuicyCalculator.Best", 0);
            overlay.gameObject.SetActive(true);
            muteLabel.text = muted ? "Sound off" : "Sound on";
            // A seed-0 run lets DrawHud and Animate read run before the first StartRun; its
            // equation is not shown because the text is set to READY?.
            run = new RunState(0);
            displayedHealth = 1;
            device.gameObject.SetActive(false);
            DrawHud();
            equation.text = "READY?";
            entry.text = "-";
            overlayCopy.text = string.Format("Solve as many equations as you can in 60 seconds.\nEvery third correct answer boosts your multiplier\nand adds up to 3 seconds. You have three lives.\n\nBEST SCORE   {0:N0}", best);
        }

        private void Update()
        {
            // Unscaled time keeps the timer and animations running whatever Time.timeScale is.
            float delta = Time.unscaledDeltaTime;
            Animate(delta);
            if (!active)
            {
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    StartRun();
                return;
            }
            // The clock keeps ticking during the feedback window, and Tick comes before DrawHud so
            // the shown time is current.
            run.Tick(delta);
            DrawHud();
            if (run.Finished)
            {
                // Lets the last hit or miss animation finish before the overlay covers it.
                if (feedbackAge >= FeedbackDuration)
                    FinishRun();
                return;
            }
            // inputString holds every character typed this frame; only digits pass, each processed
            // in order.
            string typed = Input.inputString;
            for (int i = 0; i < typed.Length; i++)
                if (typed[i] >= '0' && typed[i] <= '9')
                    KeyboardAct(typed[i].ToString());
            if (Input.GetKeyDown(KeyCode.Backspace)) KeyboardAct("DEL");
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Delete)) KeyboardAct("CLEAR");
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) KeyboardAct("=");
        }

        private void KeyboardAct(string value)
        {
            PressKey(value);
        }

        /// <summary>
        /// Public so UI buttons can call it; it restarts the squash on the key whose object is
        /// named "Key " plus the value, such as "Key 7" or "Key DEL", and still calls Act if no key
        /// matches.
        /// </summary>
        public void PressKey(string value)
        {
            foreach (RectTransform key in keys)
                if (key.name == "Key " + value)
                {
                    pressed[key] = 0;
                    break;
                }
            Act(value);
        }

        private void Act(string value)
        {
            if (!active || run.Finished || feedbackAge < FeedbackDuration) return;
            switch (value)
            {
                case "=":
                    int answer;
                    // Empty input fails TryParse and only shows a prompt, costing no life.
                    if (int.TryParse(input, out answer)) Submit(answer);
                    else { feedback.text = "ENTER AN ANSWER"; feedback.color = timerInk; Play(tap); }
                    return;
                case "DEL": if (input.Length > 0) input = input.Substring(0, input.Length - 1); break;
                case "CLEAR": input = ""; break;
                // At most three digits are kept; a lone 0 is replaced, so typing 0 then 5 gives 5
                // rather than 05.
                default: if (input.Length < 3) input = input == "0" ? value : input + value; break;
            }
            entry.text = input.Length == 0 ? "-" : input;
            feedback.text = "";
            Play(tap);
        }

        private void Submit(int answer)
        {
            // Kept for the miss message, which reports the expected answer.
            int expected = run.Answer;
            int points; float timeBonus;
            correct = run.Submit(answer, out points, out timeBonus);
            feedbackAge = 0;
            // Example: the third correct answer in a row makes the streak 3, so the multiplier is
            // 2 and the text reads "+200 POINTS   /   +3 SEC" when the full bonus fits.
            feedback.text = correct ? string.Format("+{0} POINTS", points) + (timeBonus > 0 ? string.Format("   /   +{0:0.#} SEC", timeBonus) : "") : string.Format("ANSWER WAS {0}", expected);
            feedback.color = correct ? reward : miss;
            for (int i = 0; i < sparks.Length; i++)
            {
                // Stepping by the golden angle spreads the sparks evenly around a circle, with a
                // little random jitter and speed.
                float angle = (i * 137.51f + Random.Range(-10f, 10f)) * Mathf.Deg2Rad;
                velocities[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(200f, 500f);
                // A miss shows only the first nine sparks.
                sparks[i].enabled = correct || i < 9;
            }
            Play(correct ? correctTone : wrongTone);
            DrawHud();
        }

        public void StartRun()
        {
            // TickCount gives each run a different seed and so a different equation sequence.
            run = new RunState(System.Environment.TickCount);
            input = "";
            displayedHealth = 1;
            active = true;
            overlay.gameObject.SetActive(false);
            device.gameObject.SetActive(true);
            equation.text = run.Equation + " = ?";
            entry.text = "-";
            feedback.text = "";
            DrawHud();
            Play(startTone);
        }

        private void FinishRun()
        {
            active = false;
            // Strictly greater, so tying the best score is not a new record.
            bool record = run.Score > best;
            if (record) { best = run.Score; PlayerPrefs.SetInt("JuicyCalculator.Best", best); PlayerPrefs.Save(); }
            overlayTitle.text = run.Lives == 0 ? "Out of lives" : "Time's up";
            overlayCopy.text = string.Format("{0:N0} POINTS    /    {1}\n\n", run.Score, record ? "NEW BEST" : string.Format("BEST {0:N0}", best))
                + string.Format("{0} solved  ·  Longest streak {1}\nPress Enter or tap the button to play again.", run.Solved, run.LongestStreak);
            startLabel.text = "Play again";
            device.gameObject.SetActive(false);
            overlay.gameObject.SetActive(true);
        }

        private void DrawHud()
        {
            score.text = run.Score.ToString("N0");
            combo.text = string.Format("×{0}", run.Multiplier);
            life.text = string.Format("{0} / {1}", run.Lives, RunState.MaxLives);
            // Rounding up shows "01 s" for any fraction of a second left, reaching "00 s" only at
            // zero.
            seconds.text = string.Format("{0:00} s", Mathf.CeilToInt(run.TimeLeft));
            clock.value = run.TimeLeft / RunState.StartingTime;
            // The timer turns to the miss colour for the last ten seconds.
            clockFill.color = run.TimeLeft <= 10 ? miss : timerInk;
            seconds.color = clockFill.color;
        }

        private void Animate(float delta)
        {
            // Eases the health bar at 1.9 units per second, so losing one life (1 to 0.667) takes
            // about 0.18 s.
            displayedHealth = Mathf.MoveTowards(displayedHealth, run.Lives / (float)RunState.MaxLives, delta * 1.9f);
            health.value = displayedHealth;
            healthFill.color = Color.Lerp(miss, reward, displayedHealth);
            foreach (RectTransform key in keys)
            {
                float age;
                if (!pressed.TryGetValue(key, out age)) continue;
                age += delta;
                // The squash lasts 0.17 s; the sine dips the scale to 0.91 halfway and back to 1.
                float amount = Mathf.Clamp01(age / .17f);
                key.localScale = Vector3.one * (1 - Mathf.Sin(amount * Mathf.PI) * .09f);
                // Safe to change the dictionary here because the loop walks the keys list, not the
                // dictionary.
                if (amount == 1) pressed.Remove(key); else pressed[key] = age;
            }
            // Everything below runs only while the feedback window is open.
            if (feedbackAge >= FeedbackDuration) return;
            // Clamping makes t reach exactly 1 on the closing frame, which the spark and
            // next-equation checks below rely on.
            feedbackAge = Mathf.Min(FeedbackDuration, feedbackAge + delta);
            float t = feedbackAge / FeedbackDuration, fade = 1 - t;
            Color tint = correct ? reward : miss;
            flash.color = new Color(tint.r, tint.g, tint.b, .10f * fade * fade);
            screen.color = Color.Lerp(displayColor, tint, .23f * fade);
            // One full damped sine cycle, used to squash and stretch the entry text and to wobble
            // the combo label.
            float wave = Mathf.Sin(t * Mathf.PI * 2) * fade;
            entry.rectTransform.localScale = new Vector3(1 + .16f * wave, 1 - .24f * wave, 1);
            score.rectTransform.localScale = Vector3.one * (correct ? 1 + .13f * fade : 1);
            feedback.rectTransform.anchoredPosition = feedbackRest + Vector2.up * (9 * (1 - fade * fade));
            combo.rectTransform.localEulerAngles = new Vector3(0, 0, correct ? 12 * wave : 0);
            // Only a miss shakes the device, sideways by up to 13 units, decaying with fade.
            device.anchoredPosition = deviceRest + Vector2.right * (correct ? 0 : Mathf.Sin(t * 38) * 13 * fade);
            for (int i = 0; i < sparks.Length; i++)
            {
                if (!sparks[i].enabled) continue;
                // Sparks burst from a fixed point, slowing as t grows and dropping 43 units by the
                // end.
                sparks[i].rectTransform.anchoredPosition = new Vector2(447, -158) + velocities[i] * (feedbackAge * (1 - .38f * t)) + Vector2.down * (43 * t * t);
                sparks[i].rectTransform.localScale = Vector3.one * fade;
                sparks[i].rectTransform.localEulerAngles = new Vector3(0, 0, i * 13 + 100 * t);
                sparks[i].color = new Color(tint.r, tint.g, tint.b, fade);
                if (t == 1) sparks[i].enabled = false;
            }
            // On the closing frame a new equation is drawn and the input cleared, unless the run
            // is finished; Update then calls FinishRun in this same frame.
            if (t < 1 || run.Finished) return;
            run.NextEquation();
            equation.text = run.Equation + " = ?";
            entry.text = "-";
            input = "";
        }

        public void ToggleMute()
        {
            muted = !muted;
            muteLabel.text = muted ? "Sound off" : "Sound on";
            PlayerPrefs.SetInt("JuicyCalculator.Mute", muted ? 1 : 0);
            PlayerPrefs.Save();
            // Unmuting plays a tap as audible confirmation.
            if (muted) speaker.Stop(); else Play(tap);
        }

        private void Play(AudioClip clip)
        {
            if (muted) return;
            // Stopping first means a new sound cuts off the previous one, so only one plays at a
            // time.
            speaker.Stop();
            speaker.clip = clip;
            speaker.Play();
        }

        private static AudioClip Tone(string title, float duration, params float[] notes)
        {
            // At 22050 Hz the 0.28 s correct arpeggio is 6174 frames, giving each of its three
            // notes 2058.
            int rate = 22050, frames = Mathf.RoundToInt(duration * rate);
            float[] data = new float[frames];
            int noteFrames = frames / notes.Length;
            for (int i = 0; i < frames; i++)
            {
                // The Min sends leftover frames, when frames do not divide evenly, into the last
                // note.
                int noteIndex = Mathf.Min(i / noteFrames, notes.Length - 1);
                float elapsed = (i - noteIndex * noteFrames) / (float)rate;
                float progress = Mathf.Clamp01((i - noteIndex * noteFrames) / (float)noteFrames);
                // Each note rises linearly over its first 5 percent, then decays towards zero at
                // its end.
                float envelope = Mathf.Min(progress * 20, 1) * Mathf.Pow(1 - progress, 1.6f);
                float phase = 2 * Mathf.PI * notes[noteIndex] * elapsed;
                // A fundamental plus a quieter second harmonic, scaled so the peak stays under
                // about 0.34.
                data[i] = (Mathf.Sin(phase) + .22f * Mathf.Sin(phase * 2)) * envelope * .28f;
            }
            AudioClip clip = AudioClip.Create(title, frames, 1, rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }

    /// <summary>
    /// Rules and scoring of a single run, using only System types; it is created fresh for each
    /// run.
    /// </summary>
    public sealed class RunState
    {
        public const float StartingTime = 60;
        public const int MaxLives = 3;
        private readonly System.Random random;
        public int Lives { get; private set; } = MaxLives;
        public float TimeLeft { get; private set; } = StartingTime;
        public int Score { get; private set; }
        public int Streak { get; private set; }
        public int LongestStreak { get; private set; }
        public int Solved { get; private set; }
        /// <summary>
        /// Rises by one every three answers in a streak, capped at 4: streak 0–2 gives 1, 3–5 gives
        /// 2, 9 or more gives 4.
        /// </summary>
        public int Multiplier { get { return System.Math.Min(4, 1 + Streak / 3); } }
        public bool Finished { get { return Lives == 0 || TimeLeft <= 0; } }
        public string Equation { get; private set; }
        public int Answer { get; private set; }

        public RunState(int seed)
        {
            random = new System.Random(seed);
            // Draws the first equation so Equation and Answer are set from construction.
            NextEquation();
        }

        /// <summary>
        /// Clamps at zero so TimeLeft never goes negative.
        /// </summary>
        public void Tick(float seconds) { TimeLeft = System.Math.Max(0, TimeLeft - seconds); }

        public bool Submit(int answer, out int points, out float timeBonus)
        {
            points = 0; timeBonus = 0;
            // After the run ends, a submission scores nothing and costs no life.
            if (Finished) return false;
            if (answer != Answer)
            {
                // Lives cannot pass below zero, since at zero Finished rejects further
                // submissions.
                Lives -= 1;
                Streak = 0;
                return false;
            }
            Solved += 1;
            Streak += 1;
            LongestStreak = System.Math.Max(LongestStreak, Streak);
            // The multiplier is read after the streak increment, so the answer completing a third
            // streak already earns the higher rate.
            points = 100 * Multiplier;
            Score += points;
            if (Streak % 3 == 0)
            {
                // Caps the bonus so TimeLeft never exceeds StartingTime; with 58.5 s left the
                // bonus is 1.5.
                timeBonus = System.Math.Min(3, StartingTime - TimeLeft);
                TimeLeft += timeBonus;
            }
            return true;
        }

        public void NextEquation()
        {
            // Redraws until the equation differs from the previous one.
            string previous = Equation;
            do
            {
                // Next's upper bound is exclusive, so with nothing solved the operands are 2 to
                // 11, widening with each solve up to 34; a sum is then at most 68.
                int bound = System.Math.Min(35, 12 + Solved), first = random.Next(2, bound), second = random.Next(2, bound);
                switch (random.Next(3))
                {
                    case 0: Equation = first + " + " + second; Answer = first + second; break;
                    case 1:
                        // Ordering the operands keeps differences non-negative; equal operands
                        // give 0.
                        int larger = System.Math.Max(first, second), smaller = System.Math.Min(first, second);
                        Equation = larger + " - " + smaller; Answer = larger - smaller;
                        break;
                    default:
                        // Multiplication uses smaller factors: the first runs from 2 to 6 at the
                        // start and grows to at most 12, the second is 2 to 9, so the largest
                        // product, 108, still fits the three-digit entry.
                        first = random.Next(2, System.Math.Min(13, 7 + Solved / 2)); second = random.Next(2, 10);
                        Equation = first + " × " + second; Answer = first * second;
                        break;
                }
            } while (Equation == previous);
        }
    }
}
