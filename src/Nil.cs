/*
 * Adds 1 if the centre is not blank and 2 for each adjacent index pair not rising by exactly one;
 * the goal scores 0.
 */
namespace AI
{
    class Nil
    {
        public int Check(int[] state)
        {
            int score = 0;
            if (state[0] != 0)
            {
                score++;
            }

            for (int i = 1; i < 9; i++)
            {
                if (state[i] - state[i - 1] != 1)
                {
                    score += 2;
                }
            }

            return score;
        }
    }
}
