/*
 * Lets the user arrange the puzzle by clicking tiles, then runs Alg on that board or on eight
 * fixed boards. state mirrors the labels: its index is the grid cell, with 0 the centre, and its
 * value is the tile, with 0 for the blank shown as x. Each link handler passes its cell number and
 * text to TileShift, which checks adjacency to the blank and calls DoSwap to change the labels and
 * state together. The solve handlers pass a board to Alg and show its report with the starting
 * board appended.
 */
using System;
using System.Windows.Forms;

namespace AI
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// holds the state in the form [0 1 2 3 4 5 6 7 8]
        /// </summary>
        protected int[] state = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Solves the eight boards one after another, refreshing the output box with the
        /// accumulated report after each and sleeping 300 ms; all of this runs on the thread that
        /// handled the button click.
        /// </summary>
        private void AssSolve()
        {
            int[][] mass = new int[8][];
            mass[0] = new int[] { 2, 8, 6, 3, 1, 4, 7, 0, 5 };
            mass[1] = new int[] { 5, 8, 6, 3, 1, 2, 7, 0, 4 };
            mass[2] = new int[] { 8, 7, 6, 3, 2, 5, 1, 4, 0 };
            mass[3] = new int[] { 4, 6, 0, 3, 1, 2, 5, 7, 8 };
            mass[4] = new int[] { 0, 8, 7, 6, 5, 4, 3, 2, 1 };
            mass[5] = new int[] { 6, 5, 8, 3, 7, 1, 2, 4, 0 };
            mass[6] = new int[] { 2, 0, 8, 7, 6, 3, 1, 4, 5 };
            mass[7] = new int[] { 0, 7, 6, 3, 2, 1, 4, 5, 8 };
            String total = "";
            String output;
            foreach (int[] test in mass)
            {
                // Alg writes its report into output, and the initial board is appended after it.
                Alg temp = new Alg(test, out output);
                output += "Initial State: ";
                foreach (int item in test)
                {
                    output += item;
                }
                output += System.Environment.NewLine;
                output += System.Environment.NewLine;
                total += output;
                outBox.Text = total;
                System.Threading.Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Passes the current state to Alg; the starting layout is already the goal, so solving it
        /// untouched reports depth 1 and no explored nodes.
        /// </summary>
        private void butSolve_Click(object sender, EventArgs e)
        {
            string output;
            Alg test = new Alg(state, out output);
            output += "Initial State: ";
            foreach (int item in state)
            {
                output += item;
            }
            output += System.Environment.NewLine;
            outBox.Text = output;
        }

        /// <summary>
        /// pos is the blank's cell. The clicked label becomes x and the blank's label takes the
        /// tile text, and state changes the same way so it stays in step with the labels.
        /// </summary>
        private void DoSwap(int clicked, string label, int pos)
        {
            LinkLabel clickedLabel = FindLabel(clicked);
            LinkLabel swapLabel = FindLabel(pos);
            clickedLabel.Text = "x";
            swapLabel.Text = label;

            // The label text is the tile's number, and parsing turns it back into the value stored
            // at the blank's old cell.
            int.TryParse(label, out int res);
            state[clicked] = 0;
            state[pos] = res;
        }

        /// <summary>
        /// Retrives the linklabel that coresponds to the  grid.
        /// </summary>
        /// <param name="i">Grid id of the wanted link label</param>
        /// <returns>The LinkLabel</returns>
        private LinkLabel FindLabel(int i)
        {
            LinkLabel toReturn;
            switch (i)
            {
                case 0: toReturn = position0;
                    break;
                case 1: toReturn = position1;
                    break;
                case 2: toReturn = position2;
                    break;
                case 3: toReturn = position3;
                    break;
                case 4: toReturn = position4;
                    break;
                case 5: toReturn = position5;
                    break;
                case 6: toReturn = position6;
                    break;
                case 7: toReturn = position7;
                    break;
                case 8: toReturn = position8;
                    break;
                // Any id outside 0 to 8 falls back to the centre label.
                default: toReturn = position0;
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// If the position clicked is a valid move, changes the position, otherwise does nothing.
        /// </summary>
        /// <param name="clicked">The position of the linklabel that was clicked. Grid ID.</param>
        /// <param name="label">The current value of the label</param>
        private void TileShift(int clicked, string label)
        {
            // Clicking the blank itself does nothing.
            if (!label.Equals("x"))
            {

                int blank = 0;

                // The blank is found from state, not from the labels; the scan keeps the last 0 it
                // sees, and state holds a single 0.
                for (int i = 0; i < 9; i++)
                {
                    if (state[i] == 0)
                    {
                        blank = i;
                    }
                }

                // A centre blank accepts the four even cells; 0 would also pass that test but is
                // the blank itself and was rejected above.
                if (blank == 0)
                {
                    //is centre
                    if (clicked % 2 == 0)
                    {
                        DoSwap(clicked, label, blank);
                    }
                    return;
                }

                // Odd cells are corners, whose neighbours are the ring cells just before and
                // after, with cell 1 wrapping to 8.
                if (blank % 2 == 1)
                {
                    //is corner
                    if (blank == 1)
                    {
                        //top left
                        if (clicked == 2 || clicked == 8)
                        {
                            //valid move
                            DoSwap(clicked, label, blank);
                        }
                        return;

                    }

                    // Example: a blank at 5 accepts clicks on 4 and 6.
                    if (clicked == blank + 1 || clicked == blank - 1)
                    {
                        //valid move
                        DoSwap(clicked, label, blank);
                    }
                    return;
                }

                //otherwise edge
                if (blank == 8)
                {
                    //is the left edge

                    if (clicked == 1 || clicked == 7 || clicked == 0)
                    {
                        DoSwap(clicked, label, blank);
                    }
                    return;
                }

                // The remaining even cells 2, 4 and 6 accept their two ring neighbours and the
                // centre; cell 8 is handled above because its ring neighbour 1 wraps around.
                if (clicked == blank + 1 || clicked == blank - 1 || clicked == 0)
                {
                    DoSwap(clicked, label, blank);
                }
                return;

            }
        }

        /// <summary>
        /// Each handler passes its fixed cell id together with the label's current text.
        /// </summary>
        private void position1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(1, position1.Text);
        }

        private void position2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(2, position2.Text);
        }

        private void position3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(3, position3.Text);
        }

        private void position8_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(8, position8.Text);
        }

        private void position0_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(0, position0.Text);
        }

        private void position4_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(4, position4.Text);
        }

        private void position7_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(7, position7.Text);
        }

        private void position6_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(6, position6.Text);
        }

        private void position5_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TileShift(5, position5.Text);
        }

        private void assBut_Click(object sender, EventArgs e)
        {
            // Solving starts only if the user confirms with OK.
            if (MessageBox.Show("This will cause the application to solve eight combinations in a row. On slower PCs this can take a long time", "Warning", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                AssSolve();
            }
        }
    }
}
