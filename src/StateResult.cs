/*
 * Pairs a yes/no outcome with the text reason behind it.
 */
using Newtonsoft.Json;

namespace ws.velbeto.com.models
{
    public class StateResult
    {
		public bool State { get; set; }
		public string Reason { get; set; }
    }
}
