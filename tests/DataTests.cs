/*
 * Tests the data classes without starting a game. They cover where a ship compartment lands on the
 * grid, how saved compartment state comes back, and how UserStats and Stats store and combine
 * per-commander numbers. UserStats keeps, for each commander id, an int array indexed by EUserStat
 * and answers -1 where there is no data. Stats holds one UserStats per game mode and combines
 * them. ShipAt has to run before a compartment is queried, because Resolve is what ties the
 * compartment to its ship.
 */
using Battleship.Data;
using Battleship.Data.Descriptor;
using Xunit;
using EUserStat = Battleship.Data.UserStats.EUserStat;

public class DataTests
{
    /// <summary>
    /// Resolve ties the compartment to the ship. The tests below show that grid position and saved
    /// state are only available after it.
    /// </summary>
    static Ship ShipAt(Coord location, Coord.Rotation rotation, ShipCompartment compartment)
    {
        var ship = new Ship { location = location, rotation = rotation };
        compartment.Resolve(ship);
        return ship;
    }

    /// <summary>
    /// Ship at (2,3) with compartment id (1,0): R0 adds (1,0) giving (3,3), R90 adds (0,1) giving
    /// (2,4), R180 adds (-1,0) giving (1,3), and R270 adds (0,-1) giving (2,2). Each step turns the
    /// offset a quarter turn from +x toward +y.
    /// </summary>
    [Theory]
    [InlineData(Coord.Rotation.R0, 3, 3)]
    [InlineData(Coord.Rotation.R90, 2, 4)]
    [InlineData(Coord.Rotation.R180, 1, 3)]
    [InlineData(Coord.Rotation.R270, 2, 2)]
    public void CompartmentSitsAtShipLocationPlusRotatedId(Coord.Rotation rotation, int x, int y)
    {
        var compartment = new ShipCompartment { id = new Coord(1, 0), descriptor = new ShipCompartmentDesc() };
        ShipAt(new Coord(2, 3), rotation, compartment);

        var at = compartment.GetGridCoord();

        Assert.Equal((x, y), (at.x, at.y));
    }

    [Fact]
    public void CompartmentWithoutShipThrows()
    {
        var compartment = new ShipCompartment { id = new Coord(1, 0) };
        // ThrowsAny accepts any exception type, so this only requires that a compartment with no
        // ship fails rather than returning a coordinate.
        Assert.ThrowsAny<System.Exception>(() => compartment.GetGridCoord());
    }

    [Fact]
    public void SavedStateComesBackThroughResolve()
    {
        // The engine's deserializer fills the serialized string field only.
        var loaded = new ShipCompartment();
        typeof(ShipCompartment).GetField("m_State", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(loaded, "HIT");

        // Setting the string alone leaves IsHit false; it turns true only after Resolve, so a
        // loaded compartment must be resolved before its state is read.
        Assert.False(loaded.IsHit());
        ShipAt(new Coord(0, 0), Coord.Rotation.R0, loaded);
        Assert.True(loaded.IsHit());
    }

    [Fact]
    public void UserStatsSetIncrementAndCompare()
    {
        var stats = new UserStats();
        // A commander with no entry reads as -1.
        Assert.Equal(-1, stats.GetStat("ENG", EUserStat.GamesPlayed));

        // Increment on a missing commander creates an entry starting at 0, so two calls give 2,
        // not the 1 that counting up from -1 would give.
        stats.Increment("ENG", EUserStat.GamesPlayed);
        stats.Increment("ENG", EUserStat.GamesPlayed);
        // SetIfHigher keeps 500 over 300; SetIfLower lowers USA's 90 to 60 and ignores 80.
        stats.SetIfHigher("ENG", EUserStat.BestScore, 500);
        stats.SetIfHigher("ENG", EUserStat.BestScore, 300);
        stats.SetStat("USA", EUserStat.FastestGame, 90);
        stats.SetIfLower("USA", EUserStat.FastestGame, 60);
        stats.SetIfLower("USA", EUserStat.FastestGame, 80);
        stats.SetStat("USA", EUserStat.GamesPlayed, 5);

        Assert.Equal(2, stats.GetStat("ENG", EUserStat.GamesPlayed));
        Assert.Equal(500, stats.GetStat("ENG", EUserStat.BestScore));
        Assert.Equal(60, stats.GetStat("USA", EUserStat.FastestGame));
        // Across commanders, the highest GamesPlayed is USA's 5, the lowest is ENG's 2, and the
        // total is 5 + 2 = 7.
        Assert.Equal(5, stats.GetHighest(EUserStat.GamesPlayed));
        Assert.Equal(2, stats.GetLowest(EUserStat.GamesPlayed));
        Assert.Equal(7, stats.GetTotal(EUserStat.GamesPlayed));

        // A zero-filled entry and an unknown commander have no fastest game yet.
        stats.SetIfLower("ENG", EUserStat.FastestGame, 70);
        stats.SetIfLower("JPN", EUserStat.FastestGame, 50);
        Assert.Equal((70, 50), (stats.GetStat("ENG", EUserStat.FastestGame), stats.GetStat("JPN", EUserStat.FastestGame)));
    }

    [Fact]
    public void ShortOldStatsArrayGrowsKeepingValues()
    {
        var stats = new UserStats();
        // Two values for ENG, as an older save might hold.
        stats.m_Stats["ENG"] = new[] { 4, 2 };
        // Aggregates over a stat past the end of that short array give 0, not the -1 used for a
        // missing commander.
        Assert.Equal((0, 0, 0), (stats.GetHighest(EUserStat.MissionsCompleted), stats.GetLowest(EUserStat.MissionsCompleted), stats.GetTotal(EUserStat.MissionsCompleted)));

        // GetStat grows the array to NumUserStats entries, keeping 4 and 2 in place and filling
        // the rest with 0, as this line and the next two check.
        Assert.Equal(0, stats.GetStat("ENG", EUserStat.MissionsCompleted));
        Assert.Equal(4, stats.GetStat("ENG", EUserStat.GamesPlayed));
        Assert.Equal((int)EUserStat.NumUserStats, stats.m_Stats["ENG"].Length);
    }

    /// <summary>
    /// A negative count leaves that mode with no ENG entry at all; index 0 is filled as classic and
    /// index 1 as commanders.
    /// </summary>
    static Stats TwoModes(int classic, int commanders)
    {
        var stats = new Stats();
        stats[0] = new UserStats();
        stats[1] = new UserStats();
        if (classic >= 0) stats[0].SetStat("ENG", EUserStat.GamesPlayed, classic);
        if (commanders >= 0) stats[1].SetStat("ENG", EUserStat.GamesPlayed, commanders);
        return stats;
    }

    /// <summary>
    /// The mode with no entry is skipped rather than counted as -1, so the lowest is 5 whichever
    /// mode holds it.
    /// </summary>
    [Theory]
    [InlineData(5, -1)]
    [InlineData(-1, 5)]
    public void LowestAcrossModesSkipsModeWithoutData(int classic, int commanders)
    {
        var stats = TwoModes(classic, commanders);

        Assert.Equal(5, stats.GetLowest(EUserStat.GamesPlayed));
        Assert.Equal(5, stats.GetLowest("ENG", EUserStat.GamesPlayed));
    }

    [Fact]
    public void HighestAndTotalAcrossModes()
    {
        var stats = TwoModes(3, 4);

        Assert.Equal(4, stats.GetHighest(EUserStat.GamesPlayed));
        Assert.Equal(4, stats.GetHighest("ENG", EUserStat.GamesPlayed));
        Assert.Equal(3, stats.GetLowest(EUserStat.GamesPlayed));
        Assert.Equal(7, stats.GetTotal(EUserStat.GamesPlayed));
        Assert.Equal(7, stats.GetTotal("ENG", EUserStat.GamesPlayed));
        // With no data in either mode, the total is -1, not 0 and not the -2 that adding two -1s
        // would give.
        Assert.Equal(-1, TwoModes(-1, -1).GetTotal(EUserStat.GamesPlayed));
    }
}
