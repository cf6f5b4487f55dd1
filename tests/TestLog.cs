using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace EVDEVAN.Tests
{
    /// <summary>
    /// Sends the whole log to memory at the lowest level, so a test can read what was logged.
    /// </summary>
    static class TestLog
    {
        public static MemoryAppender Capture()
        {
            var appender = new MemoryAppender();
            var repository = (Hierarchy)log4net.LogManager.GetRepository(typeof(TestLog).Assembly);
            repository.ResetConfiguration();
            BasicConfigurator.Configure(repository, appender);
            repository.Root.Level = Level.All;
            return appender;
        }
    }
}
