/*
 * Solves a sliding-tile board, held as a 9-element array, with a best-first search. Index 0 is the
 * centre cell and indices 1 to 8 form a ring around it. The constructor seeds the open list with
 * the start board and calls Loop repeatedly. Each Loop picks the lowest-scoring open board with
 * FindBest, finds its blank with FindOpen and builds its neighbours with the Shift methods, which
 * pass each new board to TryAdd. The lists active, distance, depth and nilsson are parallel, so
 * every add or removal must touch all four at the same index; closed holds the expanded boards.
 */
using System;
using System.Collections;

namespace AI
{
    class Alg
    {
        /// <summary>
        /// Stores unexplored nodes
        /// </summary>
        private System.Collections.ArrayList active;
        /// <summary>
        /// Stores explored nodes
        /// </summary>
        private System.Collections.ArrayList closed;
        /// <summary>
        /// Hueristic functions for each node
        /// </summary>
        private System.Collections.ArrayList distance;
        /// <summary>
        /// Path length of each open board: the start board has depth 1 and each child gets its
        /// parent's depth plus one.
        /// </summary>
        private System.Collections.ArrayList depth;
        /// <summary>
        /// Nil.Check score of each open board, weighted three times in FindBest.
        /// </summary>
        private System.Collections.ArrayList nilsson;

        private Dist dist;
        private Nil nil;

        /// <summary>
        /// The whole search runs inside the constructor and the report comes back through output;
        /// if the start board already has distance 0, the loop never runs and the report shows
        /// depth 1 with no explored nodes.
        /// </summary>
        public Alg(int[] initial, out string output)
        {
            active = new System.Collections.ArrayList();
            closed = new System.Collections.ArrayList();
            distance = new System.Collections.ArrayList();
            depth = new System.Collections.ArrayList();
            nilsson = new System.Collections.ArrayList();

            dist = new Dist();
            nil = new Nil();

            active.Add(initial);
            depth.Add(1);
            distance.Add(dist.Check(initial));
            nilsson.Add(nil.Check(initial));

            int calc = 1;
            // The goal test looks at every board added to the open list, not just the one being
            // expanded, so the search stops as soon as any board reaches distance 0; this
            // condition is the loop's only exit.
            while (!distance.Contains(0))
            {
                calc++;
                Loop();
            }

            output = ConstructOut();

        }

        private string ConstructOut()
        {
            // IndexOf returns the first zero-distance entry, and because the lists are parallel
            // the same index selects that board in active and its depth.
            int pos = distance.IndexOf(0);
            string temp = "Goal Found" + System.Environment.NewLine;

            temp += "Final depth: " + (int)depth[pos] + System.Environment.NewLine;
            temp += "Number of explored nodes: " + closed.Count + System.Environment.NewLine;
            temp += "Number of unexplored nodes: " + active.Count + System.Environment.NewLine;
            temp += "Total nodes: " + (closed.Count + active.Count) + System.Environment.NewLine;

            temp += "Final state: ";
            // Digits are joined without separators in index order, starting with the centre cell.
            foreach (int item in (int[])active[pos])
            {
                temp += item;
            }
            temp += System.Environment.NewLine;

            return temp;
        }

        /// <summary>
        /// Expands one board: the best open board moves to closed, its entries are removed from all
        /// four parallel lists at the same index so they stay aligned, and its children are created
        /// one level deeper.
        /// </summary>
        private void Loop()
        {
            int index = FindBest();
            int[] use = (int[])active[index];
            int newDepth = (int)depth[index];
            newDepth++;

            closed.Add(use);
            active.RemoveAt(index);
            distance.RemoveAt(index);
            depth.RemoveAt(index);
            nilsson.RemoveAt(index);

            int open = FindOpen(use);
            // A blank in the centre can swap with the four even cells, a blank on an odd cell only
            // with its two ring neighbours, and a blank on an even cell with its ring neighbours
            // and the centre.
            if (open == 0)
            {
                ShiftFour(use, newDepth);
            }
            else if (open % 2 == 1)
            {
                ShiftTwo(open, use, newDepth);
            }
            else
            {
                ShiftTwo(open, use, newDepth);
                ShiftThree(open, use, newDepth);
            }
        }

        /// <summary>
        /// Score is distance + depth + 3 × Nil score; for example distance 4, depth 2 and Nil 3
        /// give 4 + 2 + 9 = 15. The strict comparison keeps the earliest of equal scores, and since
        /// number starts at 5000, index 0 is returned when no entry scores below that.
        /// </summary>
        private int FindBest()
        {
            int best = 0;
            int number = 5000;

            for (int i = 0; i < active.Count; i++)
            {
                if ((int)distance[i] + (int)depth[i] + 3* (int)nilsson[i] < number)
                {
                    number = (int)distance[i] + (int)depth[i] + 3 * (int)nilsson[i];
                    best = i;
                }
            }

            return best;
        }

        /// <summary>
        /// Returns the index of the first 0, so the result is 0 both when the blank is in the
        /// centre and when no 0 is present.
        /// </summary>
        private int FindOpen(int[] use)
        {
            int open = 0;
            for (int i = 0; i < 9; i++)
            {
                if (use[i] == 0) { open = i; break; }
            }
            return open;
        }

        /// <summary>
        /// Adds the board only if no identical array is already in active or closed. k counts
        /// matching cells from the start and reaches 9 only on a full match, and once test is set
        /// the remaining entries are skipped. On success all four parallel lists get one entry,
        /// scored with Dist and Nil.
        /// </summary>
        private void TryAdd(int[] i, int inDepth)
        {
            bool test = false;
            for (int j = 0; j < active.Count; j++)
            {
                if (!test)
                {
                    int[] check = (int[])active[j];
                    int k = 0;
                    for (int l = 0; l < 9; l++)
                    {
                        if (i[l] != check[l])
                        {
                            break;
                        }
                        k++;
                        if (k == 9)
                        {
                            test = true;
                        }
                    }
                }
            }
            if (!test)
            {
                for (int j = 0; j < closed.Count; j++)
                {
                    if (!test)
                    {
                        int[] check = (int[])closed[j];
                        int k = 0;
                        for (int l = 0; l < 9; l++)
                        {
                            if (i[l] != check[l])
                            {
                                break;
                            }
                            k++;
                            if (k == 9)
                            {
                                test = true;
                            }
                        }
                    }
                }
            }

            if (!test)
            {
                active.Add(i);
                depth.Add(inDepth);
                distance.Add(dist.Check(i));
                nilsson.Add(nil.Check(i));
            }
        }

        /// <summary>
        /// Creates the two boards where the blank swaps with a ring neighbour. Cells 1 and 8 wrap
        /// to each other: a blank at 1 moves to 2 and 8, a blank at 8 moves to 1 and 7, and any
        /// other blank moves to open+1 and open-1. Each child starts as a clone, so the parent
        /// stored in closed is left as it was.
        /// </summary>
        private void ShiftTwo(int open, int[] use, int newDepth)
        {
            int[] shifted1 = (int[])use.Clone();
            int[] shifted2 = (int[])use.Clone();

            int shifter1, shifter2;

            switch (open)
            {
                case 1:
                    shifter1 = open + 1;
                    shifter2 = 8;
                    break;
                case 8:
                    shifter1 = 1;
                    shifter2 = open - 1;
                    break;
                default:
                    shifter1 = open + 1;
                    shifter2 = open - 1;
                    break;
            }

            shifted1[open] = shifted1[shifter1];
            shifted1[shifter1] = 0;
            TryAdd(shifted1, newDepth);

            shifted2[open] = shifted2[shifter2];
            shifted2[shifter2] = 0;
            TryAdd(shifted2, newDepth);
        }

        /// <summary>
        /// Swaps a blank on an even cell with the centre tile at index 0.
        /// </summary>
        private void ShiftThree(int open, int[] use, int newDepth)
        {
            int[] shifted = (int[])use.Clone();

            shifted[open] = shifted[0];
            shifted[0] = 0;
            TryAdd(shifted, newDepth);
        }

        /// <summary>
        /// With the blank in the centre, i*2 gives cells 2, 4, 6 and 8, and each produces one
        /// child.
        /// </summary>
        private void ShiftFour(int[] use, int newDepth)
        {
            for (int i = 1; i < 5; i++)
            {
                int[] shifted = (int[])use.Clone();

                shifted[0] = shifted[i * 2];
                shifted[i * 2] = 0;
                TryAdd(shifted, newDepth);
            }
        }
    }
}
