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
                // A failed ping shows its error text in place of a latency. The negative marker
                // turns back into "<", so -1 displays as "<1 ms", as Hop does.
                if(this.Latency != null)
                    return $"{this.Latency.ToString().Replace("-", "<")} ms";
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
