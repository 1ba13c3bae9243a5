/*
 * Counts the nonzero tiles not at their own index; the blank is ignored, so the goal board scores
 * 0.
 */
namespace AI
{
    class Mis
    {
        public int Check(int[] state)
        {
            int answer = 0;
            int expected = 0;
            foreach (int item in state)
            {
                if ((item != 0) && (item != expected))
                {
                    answer++;
                }
                expected++;

            }
            return answer;
        }
    }
}
