using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Game.Boot();
        Console.WriteLine("Ready. Type a command (show, click NAME, drag I J ..., quit).");
        string line;
        while (!Application.quitting && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Console.Write(Game.Run(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }
}
