/*
 * Scores a board by adding up, for each tile, the row and column distance between where it is and
 * where it belongs on a 3×3 grid, with index 0 as the centre. The blank is not counted, so a
 * result of 0 means every tile is at its own index and the blank is in the centre.
 */
using System;

namespace AI
{
    class Dist
    {
        public int Check(int[] state)
        {
            int answer = 0;
            int expected = 0;
            int ex, a;
            int ey, ay;
            foreach (int item in state)
            {
                // expected is the index being visited, so a tile already at its own index adds
                // nothing.
                if ((item != 0) && (item != expected))
                {
                    // Maps the tile to grid coordinates: 1 to 3 go on row 1 at column equal to the
                    // tile, 5 to 7 go on row 3 with column 8 - item (so 5 is column 3 and 7 is
                    // column 1), and 4 and 8 go on row 2 at columns 3 and 1.
                    if(item <= 3)
                    {
                        ay = 1;
                        a = item;
                    }
                    else
                        if (item <= 7 && item >= 5)
                        {
                            ay = 3;
                            a = 8 - item;
                        }
                        else
                        {
                            ay = 2;
                            switch (item)
                            {
                                    
                                case 0: a = 2;
                                    break;
                                case 4: a = 3;
                                    break;
                                case 8: a = 1;
                                    break;
                                default: a = 0;
                                    break;
                            }
                        }

                    
                    // The current index is mapped the same way, and index 0 falls through to row 2
                    // at column 2.
                    if (expected <= 3 && expected > 0)
                        {
                            ey = 1;
                            ex = expected;
                        }
                        else
                            if (expected <= 7 && expected >= 5)
                            {
                                ey = 3;
                                ex = 8 - expected;
                            }
                            else
                            {
                                ey = 2;
                                switch (expected)
                                {
                                    
                                    case 0: ex = 2;
                                        break;
                                    case 4: ex = 3;
                                        break;
                                    case 8: ex = 1;
                                        break;
                                    default: ex = 0;
                                        break;
                                }
                            }
                    // Example: tile 5 at index 1 sits at row 1 column 1 but belongs at row 3
                    // column 3, which adds 2 + 2 = 4.
                    answer += Math.Max(ey - ay, ay - ey);
                    answer += Math.Max(ex - a, a - ex);
                }
                expected++;   

            }
            return answer;
        }
    }
}
