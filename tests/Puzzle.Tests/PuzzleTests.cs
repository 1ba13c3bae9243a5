/*
 * Drives an 8-puzzle Form1 and its search classes. FormTests shows a fresh form for each test,
 * reaches its private fields and methods by reflection, and reads the results from outBox; the
 * form is disposed after each test. Tiles are the LinkLabels position0 to position8, and clicks
 * are raised by invoking OnLinkClicked. HeuristicTests pass boards as nine ints in position order,
 * with 0012345678 as the goal layout, and check the Dist and Nil scores and the node counts Alg
 * reports.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AI;
using Xunit;

namespace Puzzle.Tests
{
    public class FormTests : IDisposable
    {
        private readonly Form1 form = new Form1();

        public FormTests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private T Field<T>(string name)
        {
            // If the name is wrong, GetField returns null and this line throws
            // NullReferenceException.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private void ClickTile(int position)
        {
            LinkLabel label = Field<LinkLabel>("position" + position);
            // Invoking the protected OnLinkClicked with the label's first link raises LinkClicked
            // as a real click would, with no input events.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(label, new object[] { new LinkLabelLinkClickedEventArgs(label.Links[0]) });
        }

        private string TileText(int position)
        {
            return Field<LinkLabel>("position" + position).Text;
        }

        private string Output()
        {
            return Field<TextBox>("outBox").Text;
        }

        [Fact]
        public void ClickingATileNextToTheBlankMovesItAndAnyOtherTileStays()
        {
            ClickTile(1);
            Assert.Equal("1", TileText(1));
            Assert.Equal("x", TileText(0));

            ClickTile(2);
            Assert.Equal("x", TileText(2));
            Assert.Equal("2", TileText(0));

            ClickTile(5);
            Assert.Equal("5", TileText(5));
            Assert.Equal("x", TileText(2));
        }

        [Fact]
        public void SolveReportsTheGoalAndTheInitialState()
        {
            ClickTile(2);
            ClickTile(3);
            // PerformClick runs the Solve handler synchronously, so outBox is filled when it
            // returns.
            Field<Button>("butSolve").PerformClick();

            string output = Output();
            Assert.StartsWith("Goal Found", output);
            Assert.Contains("Final depth: 3", output);
            Assert.Contains("Final state: 012345678", output);
            // The two clicks before solving leave the initial board 213045678.
            Assert.Contains("Initial State: 213045678", output);
        }

        [Fact]
        public void AssignmentRunSolvesAllEightBoards()
        {
            // AssSolve is private, so it is invoked by reflection; counting matches checks that
            // all eight boards reach the goal.
            typeof(Form1).GetMethod("AssSolve", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

            string output = Output();
            Assert.Equal(8, Regex.Matches(output, "Goal Found").Count);
            Assert.Equal(8, Regex.Matches(output, "Final state: 012345678").Count);
            Assert.Contains("Initial State: 286314705", output);
            Assert.Contains("Initial State: 076321458", output);
        }
    }

    public class HeuristicTests
    {
        [Fact]
        public void DistMeasuresATileOnTheCentreFromTheCentre()
        {
            Dist dist = new Dist();
            Assert.Equal(0, dist.Check(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }));
            // Swapping 0 and 5 scores 2 but swapping 0 and 2 scores 1, so the score depends on
            // where the tiles land, not on how many moved.
            Assert.Equal(2, dist.Check(new[] { 5, 1, 2, 3, 4, 0, 6, 7, 8 }));
            Assert.Equal(1, dist.Check(new[] { 2, 1, 0, 3, 4, 5, 6, 7, 8 }));
        }

        [Fact]
        public void NilScoresTheCentreAndEveryBrokenSequence()
        {
            Nil nil = new Nil();
            Assert.Equal(0, nil.Check(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }));
            // Centre taken (+1); pairs 2-1, 1-0 and 0-3 break the sequence (+2 each).
            Assert.Equal(7, nil.Check(new[] { 2, 1, 0, 3, 4, 5, 6, 7, 8 }));
        }

        [Fact]
        public void SearchCountsDepthAndNodesForOneMove()
        {
            string output;
            // Alg runs its search in the constructor and returns the report through the out
            // parameter.
            new Alg(new[] { 2, 1, 0, 3, 4, 5, 6, 7, 8 }, out output);

            Assert.Contains("Final depth: 2", output);
            Assert.Contains("Number of explored nodes: 1", output);
            Assert.Contains("Number of unexplored nodes: 3", output);
            // The total is explored plus unexplored: 1 + 3 = 4.
            Assert.Contains("Total nodes: 4", output);
            Assert.Contains("Final state: 012345678", output);
        }
    }
}
