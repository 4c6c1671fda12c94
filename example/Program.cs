using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Opens the shop as the game does, then reads one command a line until the input ends.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new ShopHost();
            host.Open(args.Length > 0 ? args[0] : null);
            Console.Write(Engine.Render(host.Canvas));
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + command);
                host.Command(command);
                Console.Write(Engine.Render(host.Canvas));
            }
        }
    }
}
