/*
 * Plain data holder pairing a command string with its response, description and script.
 */
namespace CalnoRen.Simulated
{
    public class CommandResponse
    {
        public string Command { get; set; }

        public string Response { get; set; }

        public string Description { get; set; }

        public string Script { get; set; }
    }
}
