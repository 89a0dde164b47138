/*
 * Checks RunState on its own, without the game or frames. Submit takes an answer and reports,
 * through its result and out parameters, whether it was right, the points won and any time bonus;
 * Tick spends time; and NextEquation draws the next equation. Solve, which PlayerTests also uses,
 * turns an equation's text back into its answer.
 */
using System.Collections.Generic;
using Xunit;

namespace JuicyCalculator.Tests
{
    public sealed class RunStateTests
    {
        // Works the answer out from the equation's text, as a player does.
        internal static int Solve(string equation)
        {
            // Expects "a op b = ?" split on single spaces: parts 0 and 2 are the operands and part
            // 1 the operator. Any operator other than + or - counts as multiplication, so "7 × 3 =
            // ?" gives 21.
            string[] parts = equation.Split(' ');
            int first = int.Parse(parts[0]), second = int.Parse(parts[2]);
            return parts[1] == "+" ? first + second : parts[1] == "-" ? first - second : first * second;
        }

        private static int Right(RunState run, out float timeBonus)
        {
            int points;
            // Asserts that the run accepts its own Answer, so a rejected right answer fails the
            // test here.
            Assert.True(run.Submit(run.Answer, out points, out timeBonus));
            return points;
        }

        [Fact]
        public void WrongAnswerCostsALifeAndResetsTheStreak()
        {
            RunState run = new RunState(1);
            int points; float bonus;
            Right(run, out bonus); Right(run, out bonus);
            Assert.False(run.Submit(run.Answer + 1, out points, out bonus));
            // After two right answers a wrong one scores 0, takes a life and resets the streak,
            // while the longest streak stays 2 and the score 200.
            Assert.Equal(new[] { 0, 2, 0, 2, 200, 1 }, new[] { points, run.Lives, run.Streak, run.LongestStreak, run.Score, run.Multiplier });
        }

        [Fact]
        public void RightAnswersScoreByAMultiplierThatStepsEveryThreeInARowUpToFour()
        {
            RunState run = new RunState(1);
            List<int> points = new List<int>();
            float bonus;
            for (int i = 0; i < 12; i++) points.Add(Right(run, out bonus));
            // Each answer scores 100 times a multiplier that rises at the 3rd, 6th and 9th in a
            // row and stops at 4, for 3300 in all.
            Assert.Equal(new[] { 100, 100, 200, 200, 200, 300, 300, 300, 400, 400, 400, 400 }, points);
            Assert.Equal(new[] { 3300, 12, 12, 12, 3 }, new[] { run.Score, run.Streak, run.LongestStreak, run.Solved, run.Lives });
        }

        [Fact]
        public void EveryThirdRightAnswerAddsTimeUpToTheStartingTime()
        {
            RunState run = new RunState(1);
            List<float> bonuses = new List<float>();
            float bonus;
            for (int i = 0; i < 9; i++)
            {
                // Every third right answer gives up to 3 s, but never past the 60 s start: the 6th
                // returns only 1.5 after 1.5 s was spent, and the 9th the full 3 after 10 s more,
                // so 60 − 1.5 + 1.5 − 10 + 3 = 53.
                if (i == 3) run.Tick(1.5f);
                if (i == 6) run.Tick(10);
                Right(run, out bonus);
                bonuses.Add(bonus);
            }
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 1.5f, 0, 0, 3 }, bonuses);
            Assert.Equal(53, run.TimeLeft);
        }

        [Fact]
        public void RunFinishesAtZeroLivesOrTimeAndThenIgnoresAnswers()
        {
            RunState lives = new RunState(1), time = new RunState(1);
            int points; float bonus;
            for (int i = 0; i < 4; i++)
            {
                // Finished turns true only once the third wrong answer takes the last life; the
                // fourth Submit leaves everything at zero.
                Assert.Equal(i >= 3, lives.Finished);
                lives.Submit(lives.Answer + 1, out points, out bonus);
            }
            // 59.5 s leaves half a second, so the run goes on; one more second passes zero, and
            // TimeLeft stops at 0 rather than −0.5.
            time.Tick(59.5f);
            Assert.False(time.Finished);
            time.Tick(1);
            Assert.True(time.Finished);
            // Once the run is finished, even the right answer is refused.
            Assert.False(time.Submit(time.Answer, out points, out bonus));
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { lives.Lives, points, time.Score, time.Solved });
            Assert.Equal(0, time.TimeLeft);
        }

        [Fact]
        public void EquationsFitTheirAnswersStayInRangeAndNeverRepeat()
        {
            RunState run = new RunState(7);
            int largest = 0;
            float bonus;
            for (int i = 0; i < 2000; i++)
            {
                string previous = run.Equation;
                // A right answer on every 40th draw raises Solved, so the ranges checked below
                // widen over the loop.
                if (i % 40 == 0) Right(run, out bonus);
                run.NextEquation();
                Assert.NotEqual(previous, run.Equation);
                Assert.Equal(run.Answer, Solve(run.Equation));
                Assert.True(run.Answer >= 0);
                string[] parts = run.Equation.Split(' ');
                int first = int.Parse(parts[0]), second = int.Parse(parts[2]);
                bool times = parts[1] == "×";
                // Operands widen with each solved equation: sums and differences from 2–11 up to
                // 2–34, the first factor from 2–6 up to 2–12.
                int top = times ? System.Math.Min(12, 6 + run.Solved / 2) : System.Math.Min(34, 11 + run.Solved);
                Assert.InRange(first, 2, top);
                // The second factor of a product stays within 2–9 whatever Solved is.
                Assert.InRange(second, 2, times ? 9 : top);
                if (!times) largest = System.Math.Max(largest, first);
            }
            // Solved reaches 50 over the loop, past the 23 needed for a top of 34, so 34 must turn
            // up as a first operand of a sum or difference.
            Assert.Equal(34, largest);
        }
    }
}
