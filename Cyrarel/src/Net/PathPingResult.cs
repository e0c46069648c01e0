/*
 * Pairs a pathping host with the command's raw output or an error message.
 */
namespace Cyrarel.Net
{
    public class PathPingResult
    {
        public string Host { get; }
        public string Value { get; }
        
        public PathPingResult(string host, string value)
        {
            this.Host = host;
            this.Value = value;
        }
    }
}
