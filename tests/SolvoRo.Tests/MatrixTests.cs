using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>Home: Matrix, its MATRIX and FIRMWARE tabs.</summary>
    public class MatrixTests
    {
        [Fact]
        public void MatrixListsTheCloudsConfigurationsAndFirmwareEachBoardsRevisions()
        {
            using var run = new AppRun();
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Matrix").WaitFor("*tab MATRIX");
            Assert.Contains("CR-450D | Cold room 450 L, two evaporators", run.Screen);
            Assert.Contains("BC-900 - Medium temperature | Blast chiller 900 L", run.Screen);

            run.Do("tap FIRMWARE").WaitFor("*tab FIRMWARE");
            // A row holds two revisions and the board's name.
            Assert.Contains("34 | 35 | Flex", run.Screen);
            Assert.Contains("27 | 27 | ECO6", run.Screen);
            run.Do("tap news").WaitFor("Flex display 35: faster Wi-Fi reconnection");
            Assert.Contains("Rev 35 Flex BOARD", run.Screen);
        }
    }
}
