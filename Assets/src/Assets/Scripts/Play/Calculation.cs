using System;

public static class Calculation
{
    /// <summary>
    /// Levels that award coins: 9, 19, 29 and 39, then every level from 40 to 44.
    /// </summary>
    static int[] CoinLevels = { 9, 19, 29, 39, 40, 41, 42, 43, 44 };

    public static int CalculatePoint(int packIdx, int levelIdx)
    {
        // Points depend only on the pack: pack 0 gives 10, pack 2 gives 30.
        return 10 * (packIdx + 1);
    }

    public static bool IsCoinLevel(int levelIdx)
    {
        return Array.IndexOf(CoinLevels, levelIdx) != -1;
    }
}
