/*
 * Tests that the title loads the nine best times from the save file, with slot 0 as the total
 * best, and shows zeros when no file exists.
 */
using Xunit;

namespace SimpleTouchPhone1.Tests
{
    public class TitleTests
    {
        [Fact]
        public void BestTimesAreReadFromTheSaveFileAndAreZeroWithoutOne()
        {
            using (SaveFile save = new SaveFile())
            {
                save.Delete();
                using (GameDriver game = new GameDriver())
                {
                    Assert.Equal(0, game.State);
                    Assert.Equal(0, game.Get<int>("highScore"));
                    Assert.Equal(new int[9], game.Get<int[]>("highScores"));
                }

                // The total comes first, then the eight splits, each written as four bytes.
                int[] times = { 48000, 5000, 6100, 7200, 4300, 5400, 6500, 7600, 5500 };
                save.Write(times);
                using (GameDriver game = new GameDriver())
                {
                    Assert.Equal(48000, game.Get<int>("highScore"));
                    Assert.Equal(times, game.Get<int[]>("highScores"));
                }
            }
        }
    }
}
