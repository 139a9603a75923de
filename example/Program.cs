// The start: the engine's part for a desktop run. Usage: dotnet run --project example [-- seconds-to-run-on-after-the-menu]
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        float more = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 1f;
        Host.Boot();
        bool menu = Player.RunUntil(() => { Host.Watch(); return Host.MenuState != null; }, 60f);
        Debug.Log(menu ? "[Host] Menu reached: " + Host.MenuState.GetType().Name + " in room " + PhotonNetwork.room.Name : "[Host] Menu not reached in 60 s");
        Player.RunUntil(() => { Host.Watch(); return false; }, more);
        Debug.Log("[Host] Quit");
        Application.Quit();
        Host.Watch();
        return menu ? 0 : 1;
    }
}
