/*
 * A value type carrying only a version string for a connection.
 */
namespace VelreLia.Shared.Net.ModelAPI
{
    public struct ClientConnectionResult
    {
        public string Version { get; set; } 
    }
}
