namespace Wellezo.Dravalin.Services.Log
{
    /// <summary>
    /// Picks a steady share of players whose logs are sent: a player is in the sample when a
    /// stable hash of their id falls below the sample rate (percent, 0 to 100).
    /// </summary>
    public class LogSampler
    {
        private readonly double sampleRate;

        public LogSampler(double sampleRate)
        {
            this.sampleRate = sampleRate;
        }

        public bool IsSampled(string playerId)
        {
            if (playerId == null)
            {
                return sampleRate >= 100;
            }
            // FNV-1a, so a player stays in or out of the sample across runs.
            uint hash = 2166136261;
            foreach (char c in playerId)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash % 10000 < sampleRate * 100;
        }
    }
}
