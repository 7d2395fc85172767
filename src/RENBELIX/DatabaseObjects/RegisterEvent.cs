namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// DSUtilLog types of the events the agent-service control writes: DSS_ERROR is an error
    /// (type 1), AgentService a normal log line (type 39).
    /// </summary>
    public static class RegisterEvent
    {
        public enum Evento
        {
            DSS_ERROR = 1,
            AgentService = 39
        }
    }
}
