using UnityEngine;

/// <summary>
/// Point and Coin are kept only in PlayerPrefs. Each change reads the stored value and writes it
/// back, with no cached copy.
/// </summary>
public static class Player
{
    public static bool enableCheat = false;

    public static int Point { get { return PlayerPrefs.GetInt("Point", 0); } }
    public static int Coin { get { return PlayerPrefs.GetInt("Coin", 0); } }

    public static void AddPoint(int point)
    {
        PlayerPrefs.SetInt("Point", Point + point);
    }

    public static void AddCoin(int coin)
    {
        PlayerPrefs.SetInt("Coin", Coin + coin);
    }

    /// <summary>
    /// The balance is not checked here, so Coin goes negative if coin is more than Coin.
    /// </summary>
    public static void UseCoin(int coin)
    {
        PlayerPrefs.SetInt("Coin", Coin - coin);
    }
}
