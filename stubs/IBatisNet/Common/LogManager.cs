/*
 * STAND-IN for the iBATIS.NET DataMapper (no registry serves it here). BrivaNexDaoUtility asks for
 * a logger by name and writes nothing through it, so a logger here is only its name.
 */
namespace IBatisNet.Common.Logging
{
    public interface ILog
    {
        string Name { get; }
    }

    public static class LogManager
    {
        private sealed class NamedLog : ILog
        {
            public string Name { get; set; }
        }

        public static ILog GetLogger(string name)
        {
            return new NamedLog { Name = name };
        }
    }
}
