namespace Cyrarel.Diagnostics
{
    public class Ping
    {
        public float? Latency { get; }
        public string ErrorMessage { get; }
        public string FormattedLatency
        {
            get
            {
                // A failed ping shows its error text in place of a latency.
                if(this.Latency != null)
                    return $"{this.Latency.ToString()} ms";
                return this.ErrorMessage;
            }
        }
        public bool WasSuccessful
        {
            get
            {
                return this.Latency != null;
            }
        }

        public Ping(float? latency, string errorMessage = "")
        {
            this.Latency = latency;
            this.ErrorMessage = errorMessage;
        }
    }
}
