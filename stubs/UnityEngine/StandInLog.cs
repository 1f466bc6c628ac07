// Stand-in helper (no vendor counterpart): the one line a stand-in prints for each thing it is handed or does, as a server's or a device's log would.
namespace StandIn
{
    public static class StandInLog
    {
        // "[tag] what" on the host's log (the Player's output), e.g. Say("audio", "muted").
        public static void Say(string tag, string what)
        {
            var log = EngineHost.Log;
            lock (log) log.WriteLine("[" + tag + "] " + what);
        }
    }
}
